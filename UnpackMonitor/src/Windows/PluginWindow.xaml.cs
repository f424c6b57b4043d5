/*
 * Lists the plug-ins that ApiHandler reports and compares each with the loaded ones by extension
 * to show whether it is installed or can be upgraded. Installing downloads the plug-in file into a
 * new folder under the factory's plug-in path. Removing writes a marker file beside the loaded
 * assembly, and an upgrade does both.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using APIHandler;
using Decompresser;
using Plugin;

namespace UnpackMonitor.Windows
{
    /// <summary>
    /// Interaction logic for PluginWindow.xaml: the plug-ins the server offers, to install, upgrade or remove.
    /// </summary>
    public partial class PluginWindow : Window
    {
        public PluginWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is materialized once, so the flags set below stay on the same objects that
            // the view is bound to.
            var plugins = ApiHandler.GetPlugins().ToList();
            foreach (var plugin in plugins)
            {
                var installed = Installed(plugin);
                plugin.IsInstalled = installed != null;
                // Any version text that differs counts as upgradable, whether older or newer; e.g.
                // "1.0" loaded and "1.1" offered.
                plugin.CanBeUpgraded = installed != null && installed.Version != plugin.Version;
            }

            PluginView.DataContext = plugins;
        }

        private static Decompressor Installed(DecompressorDto plugin)
        {
            // Matches on extension, ignoring case; null means no plug-in for that extension is
            // loaded.
            return DecompressorFactory.Instance.Decompressors.FirstOrDefault(d => string.Equals(d.Extension, plugin.Extension, StringComparison.InvariantCultureIgnoreCase));
        }

        private void Install_Click(object sender, RoutedEventArgs e)
        {
            var plugin = (DecompressorDto)PluginView.SelectedItem;
            if (plugin != null && !plugin.IsInstalled)
                Install(plugin);
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            var plugin = (DecompressorDto)PluginView.SelectedItem;
            if (plugin != null && plugin.CanBeUpgraded)
            {
                // The old folder is marked before the download. Because the new folder name holds
                // the version, e.g. "Zip 1.1", the new file does not land in the marked folder.
                MarkForRemoval(Installed(plugin));
                Install(plugin);
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            var plugin = (DecompressorDto)PluginView.SelectedItem;
            if (plugin != null && plugin.IsInstalled)
            {
                MarkForRemoval(Installed(plugin));
                MessageBox.Show("The plugin is removed when Unpack Monitor starts again.", "Plugins");
            }
        }

        /// <summary>
        /// Downloads the plug-in into a folder of its own; the factory loads it at its next scan.
        /// </summary>
        private void Install(DecompressorDto plugin)
        {
            try
            {
                var folder = DecompressorFactory.Instance.PluginPath + "\\" + plugin.PluginName + " " + plugin.Version;
                Directory.CreateDirectory(folder);
                using (var client = new WebClient())
                {
                    // The file keeps the last segment of the URL's path, e.g. a URL ending in
                    // /zip.dll is saved as zip.dll.
                    client.DownloadFile(plugin.PluginUrl, folder + "\\" + Path.GetFileName(new Uri(plugin.PluginUrl).LocalPath));
                }

                MessageBox.Show(plugin.PluginName + " is installed.", "Plugins");
            }
            catch (Exception ex)
            {
                MessageBox.Show("The plugin could not be installed: " + ex.Message, "Plugins");
            }
        }

        /// <summary>
        /// A loaded plug-in stays locked, so its folder is only marked; the factory deletes it at the next start.
        /// </summary>
        private static void MarkForRemoval(Decompressor installed)
        {
            // The marker is an empty file placed in the folder of the plug-in's assembly.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(installed.GetType().Assembly.Location), "removeplugin.txt"), "");
        }
    }
}
