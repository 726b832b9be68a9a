// Stand-in for BepInEx's plug-in attribute: names the plug-in (GUID, Name) for the loader.
using System;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        internal string GUID { get; }
        internal string Name { get; }
    }
}
