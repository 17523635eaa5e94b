using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BradaRo.King
{
    /// <summary>The King screens' burgundy look, from the table cloth's colour.</summary>
    public static class KingBurgundyTheme
    {
        private static readonly Color32 Panel = new Color32(38, 3, 16, 235);
        private static readonly Color32 Button = new Color32(92, 14, 38, 255);
        private static readonly Color32 Label = new Color32(244, 226, 190, 255);

        /// <summary>
        /// Clears the scroll view's own background and its viewport's, so the scene's background
        /// shows behind the group rows.
        /// </summary>
        public static void MakeContentTransparent(Transform scrollView)
        {
            foreach (Transform part in new[] { scrollView, scrollView.Find("Viewport") })
            {
                Image image = part != null ? part.GetComponent<Image>() : null;
                if (image == null) continue;
                image.sprite = null;
                image.color = Color.clear;
            }
        }

        public static void StylePanel(Image image)
        {
            image.sprite = null;
            image.color = Panel;
        }

        public static void StyleButton(Button button)
        {
            if (button.targetGraphic is Image face)
            {
                face.sprite = null;
                face.color = Button;
            }
            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null) label.color = Label;
        }
    }
}
