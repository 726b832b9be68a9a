// Stand-in for BepInEx's well-known folders: only the config folder, which the host chooses.
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        // Host: set before the plug-in is created; its config file goes into this folder.
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}
