// Stand-in for the Unity engine's immediate-mode GUI entry points (GUI, GUIContent, Event and the
// IMGUI enums): no renderer; drawing calls go to the screen record (see IMGUIState.cs).
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown,
        Repaint,
        Layout,
        Used,
    }

    public enum TextAnchor
    {
        MiddleLeft,
        MiddleCenter,
    }

    public enum FontStyle
    {
        Normal,
        Bold,
    }

    public enum TextClipping
    {
        Clip,
    }

    public sealed class Event
    {
        internal readonly Vector2 screenMouse;

        internal Event(EventType type, Vector2 screenMouse)
        {
            this.type = type;
            this.screenMouse = screenMouse;
        }

        // The event being handled.
        public static Event current { get; internal set; }

        public EventType type { get; private set; }

        // The host only clicks the left button.
        public int button => 0;

        // Read each time, so it follows GUI.matrix and the window or scroll view being laid out.
        public Vector2 mousePosition => GUIState.ToLocal(screenMouse);

        public void Use()
        {
            type = EventType.Used;
        }
    }

    public sealed class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        // Kept for the caller to read back; nothing is tinted without a renderer.
        public static Color color { get; set; }
        public static Color backgroundColor { get; set; }
        public static bool enabled { get; set; } = true;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; set; }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            GUIState.Record("Label", GUIState.Shown(text, style), position);
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            GUIState.Record("Texture", null, position);
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend)
        {
            GUIState.Record("Texture", null, position);
        }

        // Nothing drags the window here; a mouse-down on the strip is taken, as a drag start is.
        public static void DragWindow(Rect position)
        {
            if (GUIState.Hit(position))
            {
                Event.current.Use();
            }
        }
    }
}
