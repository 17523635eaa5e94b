using UnityEngine;

namespace BradaRo.King
{
    /// <summary>
    /// The card art of the current look. Sprites keep their file names, "{suit}_{rank}" and
    /// "back", which is how the table and King3DView tell cards apart.
    /// </summary>
    public static class KingCardVisuals
    {
        private const string DefaultFolder = "KingCards";

        public static Sprite GetFace(int suit, int rank)
        {
            return Load(suit + "_" + rank);
        }

        public static Sprite GetBack()
        {
            return Load("back");
        }

        private static Sprite Load(string spriteName)
        {
            string folder = GameLooks.CurrentKing.folder;
            return Resources.Load<Sprite>((string.IsNullOrEmpty(folder) ? DefaultFolder : folder) + "/" + spriteName);
        }
    }
}
