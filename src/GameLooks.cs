using UnityEngine;

/// <summary>
/// The games' looks. Which one is current is the player's choice, kept in PlayerPrefs; look 0,
/// the default, has no textures of its own.
/// </summary>
public static class GameLooks
{
    public const string ChoiceKey = "GameLook";

    // A stored choice that a look list doesn't have falls back to the default.
    private static T Pick<T>(string key, T[] looks)
    {
        int chosen = PlayerPrefs.GetInt(key, 0);
        return looks[chosen >= 0 && chosen < looks.Length ? chosen : 0];
    }

    public sealed class TavlaLook
    {
        /// <summary>Resources folder of the look's textures; null when the look has none.</summary>
        public string folder;
        public Color darkCheckerSide;
        /// <summary>Alpha 0 means the brand marks keep their own colour.</summary>
        public Color32 brandTint;
    }

    private static readonly TavlaLook[] TavlaLooks =
    {
        new TavlaLook { darkCheckerSide = new Color(0.12f, 0.12f, 0.12f) },
        new TavlaLook
        {
            folder = "Looks/Tavla/Ceviz",
            darkCheckerSide = new Color(0.3f, 0.18f, 0.1f),
            brandTint = new Color32(230, 190, 120, 255)
        }
    };

    public static TavlaLook CurrentTavla => Pick(ChoiceKey, TavlaLooks);

    /// <summary>"board", "checker_dark" or "brand" of the current look, or null.</summary>
    public static Texture2D TavlaTexture(string name)
    {
        string folder = CurrentTavla.folder;
        return folder == null ? null : Resources.Load<Texture2D>(folder + "/" + name);
    }

    public const string KingChoiceKey = "KingLook";

    public sealed class KingLook
    {
        public Color cloth;
        /// <summary>Resources path of the cloth's texture; empty when the cloth colour stands alone.</summary>
        public string tableTexture;
        /// <summary>Resources folder of the look's card art; empty for the default art.</summary>
        public string folder;
        public Color cardEdge;
    }

    private static readonly KingLook[] KingLooks =
    {
        new KingLook
        {
            cloth = new Color32(38, 3, 16, 255),
            tableTexture = string.Empty,
            folder = string.Empty,
            cardEdge = new Color32(236, 230, 214, 255)
        },
        new KingLook
        {
            cloth = new Color32(14, 72, 44, 255),
            tableTexture = "Looks/King/Yesil/table",
            folder = "Looks/King/Yesil",
            cardEdge = new Color32(214, 178, 92, 255)
        }
    };

    public static KingLook CurrentKing => Pick(KingChoiceKey, KingLooks);
}
