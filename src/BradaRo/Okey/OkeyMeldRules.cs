using System.Collections.Generic;

namespace BradaRo.Okey
{
    /// <summary>A group of tiles that forms a meld.</summary>
    public class OkeyMeld
    {
        public List<int> Tiles;
    }

    /// <summary>A meld on the table, with the reading its wilds were laid under.</summary>
    public sealed class OkeyTableMeld : OkeyMeld
    {
        public bool IsRun;
        public bool IsPair;
        /// <summary>The colour of a run or pair; -1 for a set.</summary>
        public int Colour;
        /// <summary>A run: the place of Tiles[0] (place 14 is a 1 after 13); a set or pair: its number.</summary>
        public int Low;

        public int High => Low + Tiles.Count - 1;

        public int Points
        {
            get
            {
                if (!IsRun)
                {
                    return Low * Tiles.Count;
                }
                int points = 0;
                for (int place = Low; place <= High; place++)
                {
                    points += place == 14 ? 1 : place;
                }
                return points;
            }
        }
    }

    /// <summary>
    /// Meld rules. Where house rules differ this follows the common table: a 1 may follow 13
    /// (12-13-1) but a run never wraps (13-1-2), every tile counts its face (the 1 after 13 counts
    /// 1), a wild counts the tile it stands for, and any opened seat may lay off on any table meld.
    /// </summary>
    public static class OkeyMeldRules
    {
        public static int TileValue(int tile, int okeyKind) => OkeyTiles.Number(OkeyTiles.EffectiveKind(tile, okeyKind));

        /// <summary>
        /// The table meld the tiles form (a run or set; with <paramref name="pairs"/> a pair of
        /// equal tiles), read for the most points; null when they form none.
        /// </summary>
        public static OkeyTableMeld TryMakeMeld(List<int> tiles, int okeyKind, bool pairs)
        {
            var real = new List<int>();
            var wild = new List<int>();
            foreach (int tile in tiles)
            {
                (OkeyTiles.IsWild(tile, okeyKind) ? wild : real).Add(tile);
            }
            if (pairs)
            {
                int pairKind = real.Count > 0 ? OkeyTiles.EffectiveKind(real[0], okeyKind) : okeyKind;
                if (tiles.Count != 2 || real.Count == 2 && OkeyTiles.EffectiveKind(real[1], okeyKind) != pairKind)
                {
                    return null;
                }
                return new OkeyTableMeld { Tiles = new List<int>(tiles), IsPair = true, Colour = OkeyTiles.Colour(pairKind), Low = OkeyTiles.Number(pairKind) };
            }
            if (tiles.Count < 3 || real.Count == 0)
            {
                return null;
            }
            OkeyTableMeld best = null;
            int first = OkeyTiles.EffectiveKind(real[0], okeyKind);
            if (tiles.Count <= 4)
            {
                var colours = new HashSet<int>();
                bool set = true;
                foreach (int tile in real)
                {
                    int kind = OkeyTiles.EffectiveKind(tile, okeyKind);
                    set &= OkeyTiles.Number(kind) == OkeyTiles.Number(first) && colours.Add(OkeyTiles.Colour(kind));
                }
                if (set)
                {
                    best = new OkeyTableMeld { Tiles = new List<int>(real), Colour = -1, Low = OkeyTiles.Number(first) };
                    best.Tiles.AddRange(wild);
                }
            }
            // Every window a run of this length could fill is tried; the wilds fill its gaps.
            for (int low = 1; low + tiles.Count - 1 <= 14; low++)
            {
                var places = new int[tiles.Count];
                System.Array.Fill(places, -1);
                bool fits = true;
                foreach (int tile in real)
                {
                    int kind = OkeyTiles.EffectiveKind(tile, okeyKind);
                    int place = OkeyTiles.Number(kind) == 1 && low > 1 ? 14 : OkeyTiles.Number(kind);
                    fits &= OkeyTiles.Colour(kind) == OkeyTiles.Colour(first) && place >= low
                        && place - low < places.Length && places[place - low] < 0;
                    if (!fits)
                    {
                        break;
                    }
                    places[place - low] = tile;
                }
                if (!fits)
                {
                    continue;
                }
                var run = new OkeyTableMeld { Tiles = new List<int>(), IsRun = true, Colour = OkeyTiles.Colour(first), Low = low };
                int nextWild = 0;
                foreach (int place in places)
                {
                    run.Tiles.Add(place >= 0 ? place : wild[nextWild++]);
                }
                if (best == null || run.Points > best.Points)
                {
                    best = run;
                }
            }
            return best;
        }

        /// <summary>
        /// Whether the tile can be laid off on the meld; <paramref name="direct"/> tells whether it
        /// goes on as itself rather than as a wild.
        /// </summary>
        public static bool CanLayOff(OkeyTableMeld meld, int tile, int okeyKind, out bool direct)
        {
            direct = !OkeyTiles.IsWild(tile, okeyKind);
            if (meld.IsPair)
            {
                return false;
            }
            if (!direct)
            {
                return meld.Tiles.Count < (meld.IsRun ? 14 : 4);
            }
            int kind = OkeyTiles.EffectiveKind(tile, okeyKind);
            int number = OkeyTiles.Number(kind);
            if (meld.IsRun)
            {
                return OkeyTiles.Colour(kind) == meld.Colour
                    && (number == meld.Low - 1 || (number == 1 ? 14 : number) == meld.High + 1);
            }
            if (meld.Tiles.Count >= 4 || number != meld.Low)
            {
                return false;
            }
            foreach (int other in meld.Tiles)
            {
                if (!OkeyTiles.IsWild(other, okeyKind) && OkeyTiles.Colour(OkeyTiles.EffectiveKind(other, okeyKind)) == OkeyTiles.Colour(kind))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
