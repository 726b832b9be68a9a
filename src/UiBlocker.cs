/*
 * Places nearly invisible raycast targets over screen rectangles on a top-most overlay canvas, so
 * uGUI raycasts hit them rather than the UI underneath. Each frame the caller runs Begin, then Add
 * once per rectangle, then End. Add reuses a growing pool of areas, and End hides the ones left
 * unused that frame. Destroy removes the canvas together with every area.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FakeFriend
{
    /// <summary>
    /// Keeps uGUI event systems from driving the game while the mouse is over our panel.
    /// </summary>
    internal sealed class UiBlocker
    {
        GameObject root;
        readonly List<RectTransform> areas = new List<RectTransform>();
        /// <summary>
        /// Number of areas handed out since Begin, which is also the index of the next one to
        /// reuse.
        /// </summary>
        int used;

        public void Begin()
        {
            used = 0;
        }

        public void Add(Rect screenRect)
        {
            // Built on the first Add, or again once the root has been destroyed. Clearing the list
            // drops references to children that went away with the old root.
            if (!root)
            {
                root = new GameObject("FakeFriendInputBlocker");
                Object.DontDestroyOnLoad(root);
                var canvas = root.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // The highest sorting order, so this canvas sorts above other overlay canvases.
                canvas.sortingOrder = short.MaxValue;
                root.AddComponent<GraphicRaycaster>();
                areas.Clear();
            }

            if (used == areas.Count)
            {
                var go = new GameObject("Area", typeof(RectTransform));
                go.transform.SetParent(root.transform, false);
                var rt = (RectTransform)go.transform;
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.zero;
                rt.pivot = Vector2.zero;
                var image = go.AddComponent<Image>();
                image.color = new Color(0, 0, 0, 0.004f);
                image.raycastTarget = true;
                areas.Add(rt);
            }

            var area = areas[used++];
            area.gameObject.SetActive(true);
            // Rect y counts down from the top of the screen, while anchoredPosition here counts up
            // from the bottom-left. On a 1080 px screen, a rect at y 100 with height 200 gets its
            // bottom at 1080 - 300 = 780.
            area.anchoredPosition = new Vector2(screenRect.x, Screen.height - screenRect.yMax);
            area.sizeDelta = screenRect.size;
        }

        public void End()
        {
            for (int i = used; i < areas.Count; i++)
            {
                if (areas[i] && areas[i].gameObject.activeSelf)
                    areas[i].gameObject.SetActive(false);
            }
        }

        public void Destroy()
        {
            if (root) Object.Destroy(root);
        }
    }
}
