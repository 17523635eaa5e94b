/*
 * Decides a computer player's 101 Okey turns from the game's state. WantsDiscard judges the
 * offered discard by whether it would extend a table meld, join a meld or pair, or lift an
 * unopened hand to 101 points. PlanMeld picks one meld-phase move and MeldStep sends it to the
 * game, returning false when there is no move or the game rejects it. ChooseDiscard removes each
 * candidate from the hand in turn, scores the best arrangement of what is left, and puts the tile
 * back. KeepOneTile trims planned groups so that at least one tile stays in hand, and the discard
 * taken this turn is kept out of okey swaps and discards.
 */
using System.Collections.Generic;

namespace BradaRo.Okey
{
    /// <summary>
    /// Computer player for 101 Okey: taking discards, opening with melds or
    /// pairs, laying off, freeing okeys and choosing discards.
    /// </summary>
    public static class Okey101Bot
    {
        /// <summary>Whether the player wants to take the available discard.</summary>
        public static bool WantsDiscard(Okey101Game game, int player)
        {
            // A negative value is treated as no discard being on offer.
            int tile = game.AvailableDiscard();
            if (tile < 0)
            {
                return false;
            }
            List<int> hand = game.Hands[player];
            int okeyKind = game.OkeyKind;
            Okey101Open opened = game.Opened[player];
            // Once the player has opened, any discard that extends any table meld is wanted,
            // whichever way they opened.
            if (opened != Okey101Open.None)
            {
                foreach (OkeyTableMeld meld in game.Melds)
                {
                    if (OkeyMeldRules.CanLayOff(meld, tile, okeyKind, out _))
                    {
                        return true;
                    }
                }
            }
            // The tile is tried on a copy, so the player's hand is not changed.
            List<int> extended = new List<int>(hand) { tile };
            if (opened == Okey101Open.Melds)
            {
                OkeyArrangement arr = OkeyHandSolver.BestArrangement(extended, okeyKind, false, false);
                // The tile must land in a meld of the best arrangement, and at least one tile must
                // stay loose.
                return InMelds(arr, tile) && arr.Loose.Count >= 1;
            }
            if (opened == Okey101Open.Pairs)
            {
                // This depends on how FindPairs splits groups. With three equal tiles where the
                // discard comes last, the pair is the first two tiles, so the discard is refused.
                foreach (List<int> pair in FindPairs(extended, okeyKind))
                {
                    if (pair.Contains(tile))
                    {
                        return true;
                    }
                }
                return false;
            }

            // Not opened yet: take only a tile that lifts the hand to an opening.
            if (OkeyHandSolver.BestArrangement(hand, okeyKind, false, true).Points >= 101)
            {
                // A hand that already reaches 101 points without the tile has no reason to take
                // it.
                return false;
            }
            OkeyArrangement full = OkeyHandSolver.BestArrangement(extended, okeyKind, false, true);
            return full.Points >= 101 && InMelds(full, tile) && full.Loose.Count >= 1;
        }

        private static bool InMelds(OkeyArrangement arrangement, int tile)
        {
            foreach (OkeyMeld meld in arrangement.Melds)
            {
                // The comparison is by value, so an equal tile anywhere in a meld also counts.
                if (meld.Tiles.Contains(tile))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same-number pairs from one hand, taken two at a time from each
        /// group of equal tiles; wild tiles are left out.
        /// </summary>
        public static List<List<int>> FindPairs(List<int> hand, int okeyKind)
        {
            var groups = new Dictionary<int, List<int>>();
            foreach (int tile in hand)
            {
                // Wild tiles are skipped, so they never appear in a pair.
                if (OkeyTiles.IsWild(tile, okeyKind))
                {
                    continue;
                }
                int kind = OkeyTiles.EffectiveKind(tile, okeyKind);
                if (!groups.TryGetValue(kind, out List<int> tiles))
                {
                    groups[kind] = tiles = new List<int>();
                }
                tiles.Add(tile);
            }
            var pairs = new List<List<int>>();
            foreach (List<int> tiles in groups.Values)
            {
                // Tiles pair in hand order within each kind, and an odd tile is left over. For
                // example, three tiles of one kind give one pair.
                for (int i = 0; i + 1 < tiles.Count; i += 2)
                {
                    pairs.Add(new List<int> { tiles[i], tiles[i + 1] });
                }
            }
            return pairs;
        }
        /// <summary>
        /// PlanMeld sets Action to "melds", "pairs", "takeokey" or "layoff". Tile and MeldIndex are
        /// set only for "takeokey" and "layoff", and Groups only for "melds" and "pairs".
        /// </summary>
        public sealed class Move
        {
            public string Action;
            public int Tile = -1;
            public int MeldIndex = -1;
            public List<List<int>> Groups;
        }

        /// <summary>Plays one meld-phase move: open, take an okey, or lay a tile off.</summary>
        public static bool MeldStep(Okey101Game game, int player)
        {
            Move move = PlanMeld(game, player);
            if (move == null)
            {
                return false;
            }
            if (move.Action == "takeokey")
            {
                return game.TakeOkey(move.Tile, move.MeldIndex) == Okey101Error.None;
            }
            if (move.Action == "layoff")
            {
                return game.LayOff(move.Tile, move.MeldIndex) == Okey101Error.None;
            }
            // Any other action lays groups, and the flag is true only for a pairs move.
            return game.LayMelds(move.Groups, move.Action == "pairs") == Okey101Error.None;
        }

        /// <summary>The meld-phase move the player would play now; null when there is none.</summary>
        public static Move PlanMeld(Okey101Game game, int player)
        {
            List<int> hand = game.Hands[player];
            int okeyKind = game.OkeyKind;
            // With one tile or none there is nothing to play, because the last tile is needed for
            // the discard.
            if (hand.Count <= 1)
            {
                return null;
            }
            Okey101Open opened = game.Opened[player];
            if (opened == Okey101Open.None)
            {
                // Open with melds worth at least 101 points, or with five pairs
                // when the melds are weak.
                OkeyArrangement arr = OkeyHandSolver.BestArrangement(hand, okeyKind, false, true);
                if (arr.Points >= 101)
                {
                    List<List<int>> groups = ToGroups(arr);
                    KeepOneTile(groups, hand.Count, game.TakenDiscard);
                    // Trimming by KeepOneTile can drop the total below 101, so the trimmed groups
                    // are counted again before opening.
                    if (Points(groups, okeyKind) < 101)
                    {
                        return null;
                    }
                    return new Move { Action = "melds", Groups = groups };
                }
                List<List<int>> pairs = FindPairs(hand, okeyKind);
                // Pairs are used only when there are at least five and the best meld arrangement
                // scores under 75.
                if (pairs.Count >= 5 && arr.Points < 75)
                {
                    return new Move { Action = "pairs", Groups = pairs };
                }
                return null;
            }
            // Okey swaps are tried only while more than three tiles remain, and never with the
            // discard taken this turn.
            if (hand.Count > 3)
            {
                foreach (int tile in hand)
                {
                    int okeyMeld = OkeyFreeingMeld(game, player, tile);
                    if (okeyMeld >= 0 && tile != game.TakenDiscard)
                    {
                        return new Move { Action = "takeokey", Tile = tile, MeldIndex = okeyMeld };
                    }
                }
            }
            if (opened == Okey101Open.Melds)
            {
                // After opening with melds, any meld in the best arrangement is laid, with no
                // points minimum.
                OkeyArrangement arr = OkeyHandSolver.BestArrangement(hand, okeyKind, false, false);
                if (arr.Melds.Count > 0)
                {
                    List<List<int>> groups = ToGroups(arr);
                    KeepOneTile(groups, hand.Count, game.TakenDiscard);
                    if (groups.Count > 0)
                    {
                        return new Move { Action = "melds", Groups = groups };
                    }
                }
            }
            else
            {
                // A player who opened with pairs can only lay more pairs.
                List<List<int>> pairs = FindPairs(hand, okeyKind);
                KeepOneTile(pairs, hand.Count, game.TakenDiscard);
                if (pairs.Count > 0)
                {
                    return new Move { Action = "pairs", Groups = pairs };
                }
            }
            if (hand.Count >= 2)
            {
                int bestTile = -1;
                int bestMeld = -1;
                int bestScore = -1;
                foreach (int tile in hand)
                {
                    bool wild = OkeyTiles.IsWild(tile, okeyKind);
                    if (wild && hand.Count > 3)
                    {
                        continue;
                    }
                    // The taken discard scores highest, then wild tiles, then tiles by their
                    // value. Wild tiles are only laid off once three or fewer tiles remain.
                    int score = tile == game.TakenDiscard ? 1000
                        : wild ? 500
                        : OkeyMeldRules.TileValue(tile, okeyKind);
                    // A tile that cannot beat the current best is not checked against the melds.
                    // Ties keep the earlier tile.
                    if (score <= bestScore)
                    {
                        continue;
                    }
                    for (int i = 0; i < game.Melds.Count; i++)
                    {
                        // Only the first table meld that accepts the tile is kept.
                        if (OkeyMeldRules.CanLayOff(game.Melds[i], tile, okeyKind, out _))
                        {
                            bestTile = tile;
                            bestMeld = i;
                            bestScore = score;
                            break;
                        }
                    }
                }
                if (bestTile >= 0)
                {
                    return new Move { Action = "layoff", Tile = bestTile, MeldIndex = bestMeld };
                }
            }
            return null;
        }

        private static int Points(List<List<int>> groups, int okeyKind)
        {
            int total = 0;
            foreach (List<int> tiles in groups)
            {
                // Groups that TryMakeMeld rejects add no points.
                OkeyTableMeld meld = OkeyMeldRules.TryMakeMeld(tiles, okeyKind, false);
                if (meld != null)
                {
                    total += meld.Points;
                }
            }
            return total;
        }

        private static List<List<int>> ToGroups(OkeyArrangement arrangement)
        {
            var groups = new List<List<int>>();
            foreach (OkeyMeld meld in arrangement.Melds)
            {
                // The tile lists are copied, so KeepOneTile can shorten them without changing the
                // arrangement.
                groups.Add(new List<int>(meld.Tiles));
            }
            return groups;
        }

        /// <summary>Keeps at least one tile in hand: never play the whole hand away.</summary>
        private static void KeepOneTile(List<List<int>> groups, int handCount, int protectedTile)
        {
            int played = 0;
            foreach (List<int> group in groups)
            {
                played += group.Count;
            }
            // For example, a hand of 7 with groups of 3 and 4 plays all 7 tiles. The 4-tile group
            // loses its last tile, unless that tile is protected, and 6 are played.
            if (played <= handCount - 1 || groups.Count == 0)
            {
                return;
            }
            foreach (List<int> group in groups)
            {
                // Groups of four or more stay valid after losing one tile, so they are shortened
                // before a whole group is held back.
                if (group.Count >= 4 && group[group.Count - 1] != protectedTile)
                {
                    group.RemoveAt(group.Count - 1);
                    return;
                }
            }
            // No group can be shortened: hold back the last group that does not
            // hold the protected tile.
            for (int i = groups.Count - 1; i >= 0; i--)
            {
                // Only one change is made per call. If every group holds the protected tile, the
                // groups are left as they are.
                if (!groups[i].Contains(protectedTile))
                {
                    groups.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>Index of the table meld whose okey the tile can replace; -1 when there is none.</summary>
        public static int OkeyFreeingMeld(Okey101Game game, int player, int tile)
        {
            if (OkeyTiles.IsWild(tile, game.OkeyKind))
            {
                return -1;
            }
            for (int i = 0; i < game.Melds.Count; i++)
            {
                // The first meld where OkeySwapTiles gives a non-null result with a non-empty swap
                // list is returned.
                if (game.OkeySwapTiles(player, tile, i, out List<int> swapped) != null && swapped.Count > 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Chooses the discard whose removal leaves the best arrangement; the
        /// isolation score and the tile value break near-ties.
        /// </summary>
        public static int ChooseDiscard(Okey101Game game, int player)
        {
            List<int> hand = game.Hands[player];
            int okeyKind = game.OkeyKind;
            if (hand.Count == 1)
            {
                // A single tile has to be discarded, whatever it is.
                return hand[0];
            }
            var candidates = new List<int>();
            foreach (int tile in hand)
            {
                // The preferred candidates exclude the taken discard, any tile with a discard
                // penalty, and any tile that could free a table okey.
                if (tile != game.TakenDiscard
                    && game.DiscardPenaltyKind(player, tile) == 0
                    && OkeyFreeingMeld(game, player, tile) < 0)
                {
                    candidates.Add(tile);
                }
            }
            if (candidates.Count == 0)
            {
                // When no tile passes, the fallback drops the penalty and okey checks but still
                // keeps back wild tiles and the taken discard.
                foreach (int tile in hand)
                {
                    if (tile != game.TakenDiscard && !OkeyTiles.IsWild(tile, okeyKind))
                    {
                        candidates.Add(tile);
                    }
                }
            }
            if (candidates.Count == 0)
            {
                // As a last resort every tile is a candidate.
                candidates.AddRange(hand);
            }

            bool opened = game.Opened[player] != Okey101Open.None;
            int best = candidates[0];
            long bestScore = long.MinValue;
            var considered = new HashSet<int>();
            foreach (int tile in candidates)
            {
                // Only one tile of each kind is tried. Each distinct wild tile gets its own key.
                int group = OkeyTiles.IsWild(tile, okeyKind) ? 100 + tile : OkeyTiles.EffectiveKind(tile, okeyKind);
                if (!considered.Add(group))
                {
                    continue;
                }
                int index = hand.IndexOf(tile);
                int tileValue = OkeyTiles.IsWild(tile, okeyKind) ? 0 : OkeyMeldRules.TileValue(tile, okeyKind);
                int isolation = OkeyBot.Potential(hand, index, okeyKind);
                // The tile is removed and put back at the same index, so the hand's order is
                // restored after each trial.
                hand.RemoveAt(index);
                OkeyArrangement arr = OkeyHandSolver.BestArrangement(hand, okeyKind, false, !opened);
                hand.Insert(index, tile);
                // The arrangement term is multiplied by 1000, so it outweighs the rest. An opened
                // player counts covered tiles, and an unopened one counts points. For example, two
                // tiles that both leave 60 points, with Potential 2 and 5 and value 7, score 59987
                // and 59957, so the first is discarded.
                long value = opened
                    ? arr.CoveredCount * 1000L - isolation * 10L + tileValue
                    : arr.Points * 1000L - isolation * 10L + tileValue;
                // Strict comparison keeps the first tile on a tie.
                if (value > bestScore)
                {
                    bestScore = value;
                    best = tile;
                }
            }
            return best;
        }
    }
}
