// Stand-in for the game's menu objects (RoR2.UI.MPEventSystem, CursorIndicatorController,
// PauseScreenController, CharacterSelectController): plain objects. A pause screen or the
// character select holds the cursor open while it exists, as the game's screens do.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2.UI
{
    public class MPEventSystem : MonoBehaviour
    {
        private static readonly List<MPEventSystem> instances = new List<MPEventSystem>();
        public static readonly ReadOnlyCollection<MPEventSystem> readOnlyInstancesList = instances.AsReadOnly();

        // How many screens want the cursor shown.
        public int cursorOpenerCount;

        public bool isCursorVisible => cursorOpenerCount > 0;

        private void Awake()
        {
            instances.Add(this);
        }

        private void OnDestroy()
        {
            instances.Remove(this);
        }

        internal static void OpenCursor(int change)
        {
            foreach (MPEventSystem system in instances)
            {
                system.cursorOpenerCount += change;
            }
        }
    }

    public class CursorIndicatorController : MonoBehaviour
    {
        // The cursor image, kept at the mouse with its top-left corner on the hotspot.
        internal RectTransform pointer;

        private void Update()
        {
            pointer.anchoredPosition = new Vector2(StubEngine.MousePosition.x, Screen.height - StubEngine.MousePosition.y);
        }
    }

    public class PauseScreenController : MonoBehaviour
    {
        public static readonly List<PauseScreenController> instancesList = new List<PauseScreenController>();

        private void Awake()
        {
            instancesList.Add(this);
            MPEventSystem.OpenCursor(1);
        }

        private void OnDestroy()
        {
            instancesList.Remove(this);
            MPEventSystem.OpenCursor(-1);
        }
    }

    public class CharacterSelectController : MonoBehaviour
    {
        private void Awake()
        {
            MPEventSystem.OpenCursor(1);
        }

        private void OnDestroy()
        {
            MPEventSystem.OpenCursor(-1);
        }
    }
}
