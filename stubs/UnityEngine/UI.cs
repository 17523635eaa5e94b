// Stands in for Unity's UI (UnityEngine.UI, Canvas, UnityEngine.Events): the components hold what
// the scripts set; a Button's onClick runs its listeners when the host taps it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; !(t is null); t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        // Rects are worked out whenever they are read, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasRenderer : Component
    {
        private float alpha = 1f;

        public float GetAlpha() => alpha;
        public void SetAlpha(float value) => alpha = value;
    }

    public static class RectTransformUtility
    {
        /// <summary>With no camera (an overlay canvas) a UI world position is a screen pixel.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        private Material assignedMaterial;

        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;

        public virtual Material material
        {
            get => assignedMaterial;
            set => assignedMaterial = value;
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                // Unity keeps a CanvasRenderer beside every graphic.
                var r = GetComponent<CanvasRenderer>();
                return r ?? gameObject.AddComponent<CanvasRenderer>();
            }
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }

    public class Slider : Selectable
    {
    }

    public class Toggle : Selectable
    {
    }

    /// <summary>Sizes its rect to the aspect every frame, as Unity's layout pass keeps it.</summary>
    public class AspectRatioFitter : MonoBehaviour
    {
        public enum AspectMode
        {
            None,
            EnvelopeParent
        }

        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;

        private void Update()
        {
            var rect = (RectTransform)transform;
            if (aspectMode != AspectMode.EnvelopeParent || !(rect.parent is RectTransform parent)) return;
            // The smallest size of this aspect that covers the whole parent.
            Vector2 p = parent.rect.size;
            Vector2 size = p.x / p.y < aspectRatio ? new Vector2(p.y * aspectRatio, p.y) : new Vector2(p.x, p.x / aspectRatio);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = size;
        }
    }

    public struct ColorBlock
    {
    }

    public struct SpriteState
    {
    }

    public class Selectable : Behaviour
    {
        public enum Transition
        {
            None,
            ColorTint
        }

        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; }
        public SpriteState spriteState { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public enum TextAlignmentOptions
    {
        Center,
        MidlineLeft
    }

    public enum TextWrappingModes
    {
        Normal,
        NoWrap
    }

    [System.Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    /// <summary>A font asset; Resources.Load makes one from a .asset file, whose content isn't read.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = string.Empty;
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public Vector4 margin { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
    }
}
