using TMPro;
using UnityEngine;

public static class UiFont
{
    private const string FontPath = "Fonts/UiFont";

    private static TMP_FontAsset font;

    /// <summary>Puts the project's UI font on the text; without the asset the text keeps TMP's default.</summary>
    public static void Apply(TMP_Text text)
    {
        // Not cached while missing, so an asset that turns up later is still found.
        if (font == null) font = Resources.Load<TMP_FontAsset>(FontPath);
        if (font != null) text.font = font;
    }
}
