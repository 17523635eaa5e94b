using System;
using System.Collections.Generic;

namespace BradaRo.Okey
{
    /// <summary>How a seat has opened.</summary>
    public enum Okey101Open
    {
        None,
        Melds,
        Pairs
    }

    /// <summary>What a move answers: None, or the rule that refuses it.</summary>
    public enum Okey101Error
    {
        None,
        AlreadyDrawn,
        NotDrawn,
        PileEmpty,
        NotInHand,
        InvalidMeld,
        BelowOpening,
        OpenedOtherWay,
        NotOpened,
        DoesNotFit,
        NoOkey,
        MustKeepTile
    }

    /// <summary>A 101 Okey table: the pile, four hands, the melds laid and whose turn it is.</summary>
    public sealed class Okey101Game
    {
        public const int Seats = 4;

        public readonly List<int>[] Hands = new List<int>[Seats];
        public readonly Okey101Open[] Opened = new Okey101Open[Seats];
        public readonly List<OkeyTableMeld> Melds = new List<OkeyTableMeld>();
        public readonly int Indicator;
        public readonly int OkeyKind;

        private readonly List<int> pile = new List<int>();
        private int discard = -1;
        // The starting seat holds its 22nd tile already, so its first turn begins drawn.
        private bool drawn = true;

        /// <summary>Shuffles the tiles with the seed, turns up the indicator and deals from seat 0.</summary>
        public Okey101Game(int seed)
        {
            var random = new Random(seed);
            for (int tile = 0; tile < OkeyTiles.Count; tile++)
            {
                pile.Insert(random.Next(pile.Count + 1), tile);
            }
            // A false joker cannot name the okey, so the first other tile is the indicator.
            Indicator = pile.Find(tile => tile < OkeyTiles.FalseJoker);
            pile.Remove(Indicator);
            OkeyKind = OkeyTiles.MakeKind(OkeyTiles.Colour(Indicator % 52), OkeyTiles.Number(Indicator % 52) % 13 + 1);
            for (int seat = 0; seat < Seats; seat++)
            {
                int count = seat == 0 ? 22 : 21;
                Hands[seat] = pile.GetRange(0, count);
                pile.RemoveRange(0, count);
            }
        }

        /// <summary>The seat to play.</summary>
        public int Current { get; private set; }

        /// <summary>The discard taken this turn, -1 when none; the bot spends it on melds first.</summary>
        public int TakenDiscard { get; private set; } = -1;

        private List<int> Hand => Hands[Current];

        /// <summary>The previous seat's last discard while the seat to play has not drawn; -1 otherwise.</summary>
        public int AvailableDiscard() => drawn ? -1 : discard;

        public Okey101Error Draw()
        {
            if (drawn)
            {
                return Okey101Error.AlreadyDrawn;
            }
            if (pile.Count == 0)
            {
                return Okey101Error.PileEmpty;
            }
            Hand.Add(pile[pile.Count - 1]);
            pile.RemoveAt(pile.Count - 1);
            drawn = true;
            return Okey101Error.None;
        }

        public Okey101Error TakeDiscard()
        {
            if (drawn)
            {
                return Okey101Error.AlreadyDrawn;
            }
            Hand.Add(discard);
            TakenDiscard = discard;
            drawn = true;
            return Okey101Error.None;
        }

        /// <summary>Lays runs and sets, or with <paramref name="pairs"/> pairs; the first lay is the opening.</summary>
        public Okey101Error LayMelds(List<List<int>> groups, bool pairs)
        {
            if (!drawn)
            {
                return Okey101Error.NotDrawn;
            }
            var rest = new List<int>(Hand);
            var melds = new List<OkeyTableMeld>();
            int points = 0;
            foreach (List<int> group in groups)
            {
                foreach (int tile in group)
                {
                    if (!rest.Remove(tile))
                    {
                        return Okey101Error.NotInHand;
                    }
                }
                OkeyTableMeld meld = OkeyMeldRules.TryMakeMeld(group, OkeyKind, pairs);
                if (meld == null)
                {
                    return Okey101Error.InvalidMeld;
                }
                melds.Add(meld);
                points += meld.Points;
            }
            Okey101Open way = pairs ? Okey101Open.Pairs : Okey101Open.Melds;
            Okey101Open opened = Opened[Current];
            if (opened != Okey101Open.None && opened != way)
            {
                return Okey101Error.OpenedOtherWay;
            }
            if (opened == Okey101Open.None && (pairs ? melds.Count < 5 : points < 101))
            {
                return Okey101Error.BelowOpening;
            }
            if (rest.Count == 0)
            {
                return Okey101Error.MustKeepTile;
            }
            Hand.Clear();
            Hand.AddRange(rest);
            Melds.AddRange(melds);
            Opened[Current] = way;
            return Okey101Error.None;
        }

        public Okey101Error LayOff(int tile, int meldIndex)
        {
            Okey101Error error = CheckTableMove(tile);
            if (error != Okey101Error.None)
            {
                return error;
            }
            if (meldIndex < 0 || meldIndex >= Melds.Count || !OkeyMeldRules.CanLayOff(Melds[meldIndex], tile, OkeyKind, out bool direct))
            {
                return Okey101Error.DoesNotFit;
            }
            if (Hand.Count < 2)
            {
                return Okey101Error.MustKeepTile;
            }
            OkeyTableMeld meld = Melds[meldIndex];
            // A run grows downward when the tile belongs below it, or when a wild has no room on top.
            if (meld.IsRun && (direct ? OkeyTiles.Number(OkeyTiles.EffectiveKind(tile, OkeyKind)) == meld.Low - 1 : meld.High == 14))
            {
                meld.Tiles.Insert(0, tile);
                meld.Low--;
            }
            else
            {
                meld.Tiles.Add(tile);
            }
            Hand.Remove(tile);
            return Okey101Error.None;
        }

        /// <summary>Gives the real tile a table okey stands for and takes that okey into the hand.</summary>
        public Okey101Error TakeOkey(int tile, int meldIndex)
        {
            Okey101Error error = CheckTableMove(tile);
            if (error != Okey101Error.None)
            {
                return error;
            }
            List<int> tiles = OkeySwapTiles(Current, tile, meldIndex, out List<int> swapped);
            if (tiles == null)
            {
                return Okey101Error.NoOkey;
            }
            Melds[meldIndex].Tiles = tiles;
            Hand.Remove(tile);
            Hand.AddRange(swapped);
            return Okey101Error.None;
        }

        public Okey101Error Discard(int tile)
        {
            Okey101Error error = CheckHeld(tile);
            if (error != Okey101Error.None)
            {
                return error;
            }
            Hand.Remove(tile);
            discard = tile;
            TakenDiscard = -1;
            drawn = false;
            Current = (Current + 1) % Seats;
            return Okey101Error.None;
        }

        /// <summary>
        /// The meld's tiles once the tile takes the place of an okey in it, null when it can take
        /// none; <paramref name="swapped"/> gets the freed okey. Only an opened seat may swap.
        /// </summary>
        public List<int> OkeySwapTiles(int player, int tile, int meldIndex, out List<int> swapped)
        {
            swapped = new List<int>();
            if (Opened[player] == Okey101Open.None || meldIndex < 0 || meldIndex >= Melds.Count || OkeyTiles.IsWild(tile, OkeyKind))
            {
                return null;
            }
            OkeyTableMeld meld = Melds[meldIndex];
            for (int i = 0; i < meld.Tiles.Count; i++)
            {
                if (!OkeyTiles.IsWild(meld.Tiles[i], OkeyKind))
                {
                    continue;
                }
                // The tile must read the meld the same way (same run window, set number or pair),
                // so it stands exactly where an okey stood.
                OkeyTableMeld swap = OkeyMeldRules.TryMakeMeld(new List<int>(meld.Tiles) { [i] = tile }, OkeyKind, meld.IsPair);
                if (swap != null && swap.IsRun == meld.IsRun && swap.Low == meld.Low && swap.Colour == meld.Colour)
                {
                    swapped.Add(meld.Tiles[i]);
                    return swap.Tiles;
                }
            }
            return null;
        }

        /// <summary>
        /// 0, or the penalty the discard brings: 1 for an okey, 2 for a tile that could be laid off
        /// on a table meld. The rule is the same for every seat.
        /// </summary>
        public int DiscardPenaltyKind(int player, int tile)
        {
            if (OkeyTiles.IsWild(tile, OkeyKind))
            {
                return 1;
            }
            foreach (OkeyTableMeld meld in Melds)
            {
                if (OkeyMeldRules.CanLayOff(meld, tile, OkeyKind, out bool direct))
                {
                    return 2;
                }
            }
            return 0;
        }

        private Okey101Error CheckTableMove(int tile)
        {
            Okey101Error error = CheckHeld(tile);
            if (error != Okey101Error.None)
            {
                return error;
            }
            return Opened[Current] == Okey101Open.None ? Okey101Error.NotOpened : Okey101Error.None;
        }

        /// <summary>None when the seat to play has drawn and holds the tile.</summary>
        private Okey101Error CheckHeld(int tile)
        {
            if (!drawn)
            {
                return Okey101Error.NotDrawn;
            }
            return Hand.Contains(tile) ? Okey101Error.None : Okey101Error.NotInHand;
        }
    }
}
