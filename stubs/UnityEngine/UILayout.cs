// Stands in for Unity's UI layout and effect components (ScrollRect, Mask, VerticalLayoutGroup,
// ContentSizeFitter, LayoutElement, Outline), RectOffset and GUIUtility's clipboard. They hold what the
// scripts set; only the vertical layout group acts, so that stacked rows print where Unity draws them.
using UnityEngine.UI;

namespace UnityEngine
{
    public class RectOffset
    {
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public static class GUIUtility
    {
        /// <summary>The system clipboard; here only a string the host can read back.</summary>
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }
}

namespace UnityEngine.UI
{
    public class ScrollRect : Behaviour
    {
        public RectTransform viewport { get; set; }
        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
    }

    public class Mask : Behaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public class LayoutElement : Behaviour
    {
        public float preferredHeight { get; set; } = -1f;
    }

    public class Outline : Behaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode
        {
            Unconstrained,
            PreferredSize
        }

        public FitMode verticalFit { get; set; }
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing { get; set; }
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;

        // Unity lays out when the canvas is rebuilt before drawing; after the scripts' LateUpdate is
        // as close as the frame gets. Controlled children get the full inner width and their
        // LayoutElement's preferred height, stacked from the top.
        private void LateUpdate()
        {
            var rect = (RectTransform)transform;
            float width = rect.rect.width - padding.left - padding.right;
            float y = padding.top;
            foreach (Transform t in transform)
            {
                if (!t.gameObject.activeSelf || !(t is RectTransform child)) continue;
                var element = child.GetComponent<LayoutElement>();
                float height = childControlHeight && element != null && element.preferredHeight >= 0f ? element.preferredHeight : child.rect.height;
                child.anchorMin = child.anchorMax = new Vector2(0f, 1f);
                child.sizeDelta = new Vector2(childControlWidth ? width : child.sizeDelta.x, height);
                child.anchoredPosition = new Vector2(padding.left + child.sizeDelta.x * child.pivot.x, -y - height * (1f - child.pivot.y));
                y += height + spacing;
            }
            // The fitter sizes the group to its preferred height, which only the group knows.
            var fitter = GetComponent<ContentSizeFitter>();
            if (fitter != null && fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y - (y > padding.top ? spacing : 0f) + padding.bottom);
        }
    }
}
