// Stand-in for BepInEx's well-known folders: only the config folder, which the host chooses.
namespace BepInEx
{
    public static class Paths
    {
        // Host: set (and created) before the plug-in is created; its config file goes into this folder.
        public static string ConfigPath { get; set; }
    }
}
