// Stand-in for the Unity engine's uGUI pieces (Canvas, Camera, RectTransformUtility,
// UnityEngine.UI.Image and GraphicRaycaster): plain components holding their fields, no renderer.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
    }

    public class Camera : Behaviour
    {
    }

    public static class RectTransformUtility
    {
        // Without a renderer every canvas maps world units to screen pixels one to one.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; }
        public bool raycastTarget { get; set; }
        public Sprite sprite { get; set; }
        public Canvas canvas => GetComponentInParent<Canvas>();
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class GraphicRaycaster : Behaviour
    {
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        // Host: whether this game runs the server.
        public static bool active { get; set; }
    }

    public static class NetworkClient
    {
        // Host: whether this game is a client of a server.
        public static bool active { get; set; }
    }
}
