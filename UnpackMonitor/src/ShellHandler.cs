using Microsoft.Win32;

namespace ShellHandler
{
    // Adds and removes an entry in the Explorer context menu of a file type, such as "Folder".
    public class ShellHandler
    {
        public static void Register(string fileType, string shellKeyName, string menuText, string menuCommand, string iconPath)
        {
            using (var key = Registry.ClassesRoot.CreateSubKey(fileType + "\\shell\\" + shellKeyName))
            {
                key.SetValue(null, menuText);
                key.SetValue("Icon", iconPath);
                using (var command = key.CreateSubKey("command"))
                {
                    command.SetValue(null, menuCommand);
                }
            }
        }

        public static void Unregister(string fileType, string shellKeyName)
        {
            Registry.ClassesRoot.DeleteSubKeyTree(fileType + "\\shell\\" + shellKeyName, false);
        }
    }
}
