// Stand-in for BepInEx's plug-in attribute: names the plug-in (GUID, Name, Version) for the loader.
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        internal string GUID { get; }
        internal string Name { get; }
        internal string Version { get; }
    }
}
