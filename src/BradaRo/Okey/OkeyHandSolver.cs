using System.Collections.Generic;

namespace BradaRo.Okey
{
    /// <summary>A hand split into disjoint melds and the loose tiles left over.</summary>
    public sealed class OkeyArrangement
    {
        public List<OkeyMeld> Melds = new List<OkeyMeld>();
        public List<int> Loose = new List<int>();
        public int Points;
        public int CoveredCount;
    }

    /// <summary>Finds the best split of a hand into melds by a full search.</summary>
    public static class OkeyHandSolver
    {
        private sealed class Candidate
        {
            public List<int> Kinds;
            public int Wilds;
            public int Points;
        }

        /// <summary>
        /// The best disjoint melds (with <paramref name="pairs"/>, pairs of equal tiles): most
        /// points first when <paramref name="byPoints"/>, else most tiles covered, the other
        /// measure breaking ties.
        /// </summary>
        public static OkeyArrangement BestArrangement(List<int> hand, int okeyKind, bool pairs, bool byPoints)
        {
            // Tiles of one kind are interchangeable and so are wilds, so the search runs on counts
            // and real tiles are handed out once the best choice is known.
            var byKind = new List<int>[52];
            var wilds = new List<int>();
            for (int kind = 0; kind < 52; kind++)
            {
                byKind[kind] = new List<int>();
            }
            foreach (int tile in hand)
            {
                (OkeyTiles.IsWild(tile, okeyKind) ? wilds : byKind[OkeyTiles.EffectiveKind(tile, okeyKind)]).Add(tile);
            }
            var search = new Search { ByPoints = byPoints, Count = new int[52], WildsLeft = wilds.Count };
            for (int kind = 0; kind < 52; kind++)
            {
                search.Count[kind] = byKind[kind].Count;
                search.Starting[kind] = new List<Candidate>();
            }
            foreach (Candidate candidate in Candidates(byKind, wilds, okeyKind, pairs))
            {
                search.Starting[candidate.Kinds[0]].Add(candidate);
            }
            search.Run(0, 0);

            var result = new OkeyArrangement();
            foreach (Candidate candidate in search.Best)
            {
                var tiles = new List<int>();
                foreach (int kind in candidate.Kinds)
                {
                    tiles.Add(byKind[kind][0]);
                    byKind[kind].RemoveAt(0);
                }
                tiles.AddRange(wilds.GetRange(0, candidate.Wilds));
                wilds.RemoveRange(0, candidate.Wilds);
                OkeyTableMeld meld = OkeyMeldRules.TryMakeMeld(tiles, okeyKind, pairs);
                result.Melds.Add(meld);
                result.Points += meld.Points;
                result.CoveredCount += tiles.Count;
            }
            foreach (List<int> tiles in byKind)
            {
                result.Loose.AddRange(tiles);
            }
            result.Loose.AddRange(wilds);
            return result;
        }

        /// <summary>
        /// Every distinct meld the hand could lay, as real kinds (lowest first) plus a wild count.
        /// Only two okeys exist, so a meld holds two wilds at most.
        /// </summary>
        private static List<Candidate> Candidates(List<int>[] byKind, List<int> wilds, int okeyKind, bool pairs)
        {
            var found = new List<Candidate>();
            var seen = new HashSet<string>();
            void Add(List<int> kinds, int wildCount)
            {
                kinds.Sort();
                if (wildCount > wilds.Count || !seen.Add(string.Join(",", kinds) + "+" + wildCount))
                {
                    return;
                }
                var tiles = new List<int>();
                for (int i = 0; i < kinds.Count; i++)
                {
                    // A pair names its kind twice: the second time stands for the second copy.
                    tiles.Add(byKind[kinds[i]][i > 0 && kinds[i - 1] == kinds[i] ? 1 : 0]);
                }
                tiles.AddRange(wilds.GetRange(0, wildCount));
                OkeyTableMeld meld = OkeyMeldRules.TryMakeMeld(tiles, okeyKind, pairs);
                if (meld != null)
                {
                    found.Add(new Candidate { Kinds = kinds, Wilds = wildCount, Points = meld.Points });
                }
            }

            if (pairs)
            {
                for (int kind = 0; kind < 52; kind++)
                {
                    if (byKind[kind].Count >= 2)
                    {
                        Add(new List<int> { kind, kind }, 0);
                    }
                }
                return found;
            }
            // Sets: each choice of present colours of one number, topped up with wilds.
            for (int number = 1; number <= 13; number++)
            {
                for (int mask = 1; mask < 16; mask++)
                {
                    var kinds = new List<int>();
                    for (int colour = 0; colour < 4; colour++)
                    {
                        if ((mask >> colour & 1) == 1)
                        {
                            kinds.Add(OkeyTiles.MakeKind(colour, number));
                        }
                    }
                    if (kinds.TrueForAll(k => byKind[k].Count > 0))
                    {
                        for (int wildCount = System.Math.Max(0, 3 - kinds.Count); wildCount <= 2 && kinds.Count + wildCount <= 4; wildCount++)
                        {
                            Add(new List<int>(kinds), wildCount);
                        }
                    }
                }
            }
            // Runs: each window of places (13 at most, as no number repeats), with up to two of its
            // places left to wilds (even present ones, whose tile may serve better elsewhere).
            for (int colour = 0; colour < 4; colour++)
            {
                for (int low = 1; low <= 12; low++)
                {
                    for (int high = low + 2; high <= 14 && high - low < 13; high++)
                    {
                        for (int w1 = low - 1; w1 <= high; w1++)
                        {
                            for (int w2 = w1 == low - 1 ? low - 1 : w1 + 1; w2 <= high; w2++)
                            {
                                var kinds = new List<int>();
                                bool present = true;
                                for (int place = low; place <= high && present; place++)
                                {
                                    int kind = OkeyTiles.MakeKind(colour, place == 14 ? 1 : place);
                                    if (place != w1 && place != w2)
                                    {
                                        kinds.Add(kind);
                                        present = byKind[kind].Count > 0;
                                    }
                                }
                                if (present)
                                {
                                    Add(kinds, (w1 >= low ? 1 : 0) + (w2 >= low ? 1 : 0));
                                }
                            }
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>Depth-first search over the kinds in order, keeping the best choice seen.</summary>
        private sealed class Search
        {
            public bool ByPoints;
            public int[] Count;
            public int WildsLeft;
            public List<Candidate>[] Starting = new List<Candidate>[52];
            public List<Candidate> Best = new List<Candidate>();
            private readonly List<Candidate> chosen = new List<Candidate>();
            private int points;
            private int covered;
            private long bestScore = -1;

            private long Score(int p, int c) => ByPoints ? p * 1000L + c : c * 1000L + p;

            /// <summary>
            /// Settles the lowest kind still held from <paramref name="kind"/> on: melds that start
            /// at it (in list order from <paramref name="from"/>, so no choice repeats), then the
            /// rest of that kind stays loose.
            /// </summary>
            public void Run(int kind, int from)
            {
                while (kind < 52 && Count[kind] == 0)
                {
                    kind++;
                    from = 0;
                }
                if (kind == 52)
                {
                    if (Score(points, covered) > bestScore)
                    {
                        bestScore = Score(points, covered);
                        Best = new List<Candidate>(chosen);
                    }
                    return;
                }
                // Bound: even if every tile left joined a meld, the best would not be beaten.
                int restPoints = WildsLeft * 13;
                int restTiles = WildsLeft;
                for (int k = kind; k < 52; k++)
                {
                    restPoints += Count[k] * OkeyTiles.Number(k);
                    restTiles += Count[k];
                }
                if (Score(points + restPoints, covered + restTiles) <= bestScore)
                {
                    return;
                }
                List<Candidate> starting = Starting[kind];
                for (int i = from; i < starting.Count; i++)
                {
                    Candidate candidate = starting[i];
                    if (Take(candidate, -1))
                    {
                        chosen.Add(candidate);
                        Run(kind, i);
                        chosen.RemoveAt(chosen.Count - 1);
                    }
                    Take(candidate, 1);
                }
                int held = Count[kind];
                Count[kind] = 0;
                Run(kind + 1, 0);
                Count[kind] = held;
            }

            /// <summary>Moves a meld's tiles out of (-1) or back into (+1) the counts; true when none ran short.</summary>
            private bool Take(Candidate candidate, int sign)
            {
                bool enough = (WildsLeft += sign * candidate.Wilds) >= 0;
                foreach (int kind in candidate.Kinds)
                {
                    enough &= (Count[kind] += sign) >= 0;
                }
                points -= sign * candidate.Points;
                covered -= sign * (candidate.Kinds.Count + candidate.Wilds);
                return enough;
            }
        }
    }
}
