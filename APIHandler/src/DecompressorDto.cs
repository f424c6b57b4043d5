/*
 * Holds one plugin entry read by GetPlugins from the server's Plugins list. Its text fields are
 * null when absent, and GetPlugins leaves both flags false.
 */
using System;

namespace APIHandler
{
    public class DecompressorDto
    {
        public string PluginName { get; set; }
        public string DeveloperName { get; set; }
        public string DeveloperUrl { get; set; }
        public string Extension { get; set; }
        public string PluginUrl { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public bool IsInstalled { get; set; }
        public bool CanBeUpgraded { get; set; }
    }
}
