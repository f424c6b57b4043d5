// Stand-in for the NorleTec tray-icon library, which can't be had here: a NotifyIcon with the
// program's text and icon and a menu of Pause all, Resume all and Exit.
using System.Drawing;
using System.Windows.Forms;

namespace NorleTec
{
    public class SysTrayApp
    {
        public delegate void TrayEvent();

        public static event TrayEvent TrayDoubleClick;
        public static event TrayEvent TrayExit;
        public static event TrayEvent PauseAllDirectories;
        public static event TrayEvent ResumeAllPausedDirectories;

        private NotifyIcon _notifyIcon;

        public void run(string text, string iconPath)
        {
            TrayDispose(true);

            var menu = new ContextMenuStrip();
            menu.Items.Add("Pause all", null, (sender, e) => Raise(PauseAllDirectories));
            menu.Items.Add("Resume all", null, (sender, e) => Raise(ResumeAllPausedDirectories));
            menu.Items.Add("Exit", null, (sender, e) => Raise(TrayExit));

            _notifyIcon = new NotifyIcon { Text = text, Icon = new Icon(iconPath), ContextMenuStrip = menu, Visible = true };
            _notifyIcon.DoubleClick += (sender, e) => Raise(TrayDoubleClick);
        }

        public void TrayDispose(bool disposing)
        {
            if (disposing && _notifyIcon != null)
            {
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }
        }

        private static void Raise(TrayEvent trayEvent)
        {
            if (trayEvent != null)
                trayEvent();
        }
    }
}
