using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Serializer
{
    // Saves and loads the [Serializable] settings objects with the framework's BinaryFormatter.
    public class Serializer
    {
        /// <summary>
        /// Returns the object saved at path, or null when the file can't be read as one.
        /// </summary>
        public object DeSerializeObject(string path, object obj)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return new BinaryFormatter().Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes obj as the file's one content; the folder must exist.
        /// </summary>
        public void SerializeObjectOnNewSingleObject(string path, object obj)
        {
            using (var stream = File.Create(path))
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }
    }
}
