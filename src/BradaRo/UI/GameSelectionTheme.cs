using UnityEngine;

namespace BradaRo.UI
{
    /// <summary>Colours of the game-selection screen's gray theme.</summary>
    public static class GameSelectionTheme
    {
        /// <summary>A warm tint over the gray button art, so the game buttons read as one set.</summary>
        public static readonly Color ButtonTint = new Color(0.93f, 0.88f, 0.80f, 1f);
    }
}
