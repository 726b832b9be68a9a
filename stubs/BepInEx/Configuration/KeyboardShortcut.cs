// Stand-in for BepInEx's key binding: one main key, down in the frame the engine's input says so.
using UnityEngine;

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut
    {
        private readonly KeyCode mainKey;

        public KeyboardShortcut(KeyCode mainKey)
        {
            this.mainKey = mainKey;
        }

        public bool IsDown()
        {
            return Input.GetKeyDown(mainKey);
        }

        // The config file stores the key by name, e.g. "F6".
        public override string ToString()
        {
            return mainKey.ToString();
        }
    }
}
