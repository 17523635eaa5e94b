using System;
using System.Collections.Generic;

namespace BradaRo.Okey
{
    /// <summary>The plain Okey player; here only what the 101 player borrows.</summary>
    public static class OkeyBot
    {
        /// <summary>
        /// How many other tiles the tile at <paramref name="index"/> could still meld with: its
        /// colour within two numbers (12-13-1 counts as close), its number in another colour, or a
        /// wild; a wild itself melds with everything.
        /// </summary>
        public static int Potential(List<int> hand, int index, int okeyKind)
        {
            if (OkeyTiles.IsWild(hand[index], okeyKind))
            {
                return hand.Count - 1;
            }
            int kind = OkeyTiles.EffectiveKind(hand[index], okeyKind);
            int a = OkeyTiles.Number(kind);
            int potential = 0;
            for (int i = 0; i < hand.Count; i++)
            {
                if (i == index)
                {
                    continue;
                }
                int other = OkeyTiles.EffectiveKind(hand[i], okeyKind);
                int b = OkeyTiles.Number(other);
                int gap = Math.Min(Math.Abs(a - b), Math.Abs((a == 1 ? 14 : a) - (b == 1 ? 14 : b)));
                bool close = OkeyTiles.Colour(other) == OkeyTiles.Colour(kind) ? gap >= 1 && gap <= 2 : gap == 0;
                if (close || OkeyTiles.IsWild(hand[i], okeyKind))
                {
                    potential++;
                }
            }
            return potential;
        }
    }
}
