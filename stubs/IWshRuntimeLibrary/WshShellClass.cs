// Stand-in for the Windows Script Host COM library, which can't be had here: it has only what the
// start-up shortcut needs, and writes the shortcut's values as a plain text file at its path.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        string RelativePath { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(pathLink);
        }

        private class Shortcut : IWshShortcut
        {
            private readonly string _path;

            public Shortcut(string path)
            {
                _path = path;
            }

            public string TargetPath { get; set; }
            public string Description { get; set; }
            public string WorkingDirectory { get; set; }
            public string RelativePath { get; set; }
            public string IconLocation { get; set; }

            public void Save()
            {
                File.WriteAllLines(_path, new[]
                {
                    "[Shortcut]",
                    "TargetPath=" + TargetPath,
                    "Description=" + Description,
                    "WorkingDirectory=" + WorkingDirectory,
                    "RelativePath=" + RelativePath,
                    "IconLocation=" + IconLocation
                });
            }
        }
    }
}
