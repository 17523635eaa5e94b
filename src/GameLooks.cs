using UnityEngine;

/// <summary>
/// The games' looks. Which one is current is the player's choice, kept in PlayerPrefs; look 0 is
/// the default.
/// </summary>
public static class GameLooks
{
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

    /// <summary>A stored choice that the list doesn't have falls back to the default.</summary>
    public static KingLook CurrentKing
    {
        get
        {
            int chosen = PlayerPrefs.GetInt(KingChoiceKey, 0);
            return KingLooks[chosen >= 0 && chosen < KingLooks.Length ? chosen : 0];
        }
    }
}
