/*
 * Scales and centers a content rect to fit the device safe area, leaving room for margins and an
 * optional banner at the top, and redoes this whenever the resolution or safe area changes.
 * ApplyLayout turns the safe area into normalized anchors, pins the banner to the top of it, and
 * works out the safe bounds relative to the parent's center. It then shrinks the content to fit
 * those bounds and places it in the middle.
 */
using UnityEngine;

namespace BradaRo.UI
{
    /// <summary>Sahnenin tamamını önizleme alanının çözünürlüğüne sığdırır.</summary>
    public sealed class ResponsiveSceneLayout : MonoBehaviour
    {
        [SerializeField]
        private RectTransform content;

        [SerializeField]
        private RectTransform bannerArea;

        [SerializeField]
        private float bannerHeight = 100f;

        [SerializeField]
        private float horizontalMargin = 30f;

        [SerializeField]
        private float verticalMargin = 20f;

        /// <summary>
        /// Cached together with lastResolution so that Update reruns the layout only when one of
        /// them changes.
        /// </summary>
        private Rect lastSafeArea;
        private Vector2Int lastResolution;

        private void Start()
        {
            ApplyLayout();
        }

        private void Update()
        {
            var resolution = new Vector2Int(Screen.width, Screen.height);
            if (resolution != lastResolution || Screen.safeArea != lastSafeArea)
                ApplyLayout();
        }

        public void SetBannerHeight(float height)
        {
            // Negative heights are clamped to zero.
            bannerHeight = Mathf.Max(0f, height);
            ApplyLayout();
        }

        public void ApplyLayout()
        {
            // Stops when there is no content or the screen size is zero, since the anchors below
            // are divided by the screen size.
            if (content == null || Screen.width <= 0 || Screen.height <= 0) return;
            Canvas.ForceUpdateCanvases();

            var parent = transform as RectTransform;
            if (parent == null) return;

            var safeArea = Screen.safeArea;
            lastSafeArea = safeArea;
            lastResolution = new Vector2Int(Screen.width, Screen.height);

            Vector2 anchorMin = safeArea.position;
            Vector2 anchorMax = safeArea.position + safeArea.size;
            anchorMin.x /= Screen.width;
            anchorMin.y /= Screen.height;
            anchorMax.x /= Screen.width;
            anchorMax.y /= Screen.height;

            // The banner takes up space only while it is active in the hierarchy.
            var bannerPixels = bannerArea != null && bannerArea.gameObject.activeInHierarchy ? bannerHeight : 0f;
            if (bannerArea != null)
            {
                bannerArea.anchorMin = new Vector2(anchorMin.x, anchorMax.y);
                bannerArea.anchorMax = new Vector2(anchorMax.x, anchorMax.y);
                bannerArea.pivot = new Vector2(0.5f, 1f);
                bannerArea.anchoredPosition = Vector2.zero;
                bannerArea.sizeDelta = new Vector2(0f, bannerPixels);
            }

            var parentWidth = parent.rect.width;
            var parentHeight = parent.rect.height;
            // These are offsets from the parent's center: with a full-screen safe area and a
            // parent 1080 wide, the left and right edges are -540 and 540.
            var safeLeft = (anchorMin.x - 0.5f) * parentWidth;
            var safeRight = (anchorMax.x - 0.5f) * parentWidth;
            var safeBottom = (anchorMin.y - 0.5f) * parentHeight;
            var safeTop = (anchorMax.y - 0.5f) * parentHeight - bannerPixels;

            var availableWidth = Mathf.Max(1f, safeRight - safeLeft - horizontalMargin * 2f);
            var availableHeight = Mathf.Max(1f, safeTop - safeBottom - verticalMargin * 2f);
            // The scale is capped at 1, so content only ever shrinks; if 1000 units are available
            // for content 1200 wide, the scale becomes about 0.833.
            var scale = Mathf.Min(1f, availableWidth / content.sizeDelta.x, availableHeight / content.sizeDelta.y);
            content.localScale = new Vector3(scale, scale, 1f);

            content.anchorMin = content.anchorMax = new Vector2(0.5f, 0.5f);
            content.pivot = new Vector2(0.5f, 0.5f);
            // Centers the content in the safe region left below the banner, measured from the
            // parent's center.
            content.anchoredPosition = new Vector2((safeLeft + safeRight) * 0.5f, (safeBottom + safeTop) * 0.5f);
        }
    }
}
