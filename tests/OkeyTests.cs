/*
 * These tests check the rules of a 101 Okey game, its bot and its meld maker on plain data, with
 * no scene involved. Hands are written as tile names and turned into tile ids by H. NewGame tries
 * seeds until the dealt okey is black 1, then overwrites seat 0's hand, its opened state and the
 * table melds, leaving the rest of the deal as dealt. Offer builds on NewGame: seat 0 discards a
 * chosen tile, so the turn passes to seat 1, whose hand and opened state the test sets. Errors
 * come back as Okey101Error values rather than exceptions, so one game can be probed for many
 * rules in a row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BradaRo.Okey;
using Xunit;

namespace Game.Tests
{
    public class OkeyTests
    {
        // The okey is black 1 in every test, so "K1" is only written as "*".
        private static readonly int Okey = OkeyTiles.MakeKind(3, 1);

        /// <summary>Colour letter (R, Y, B, K) and number, * an okey, J a false joker; a name given twice is the second copy.</summary>
        private static List<int> H(string names)
        {
            var tiles = new List<int>();
            foreach (string name in names.Split(' '))
            {
                // The name's first letter picks the colour by its index in RYBK, and the rest is
                // parsed as the number, so "R12" becomes MakeKind(0, 12).
                int tile = name == "J" ? OkeyTiles.FalseJoker : name == "*" ? Okey
                    : OkeyTiles.MakeKind("RYBK".IndexOf(name[0]), int.Parse(name.Substring(1)));
                // A repeated name becomes the other copy: tile + 52, or tile + 1 for J. For
                // example, "R5 R5" yields MakeKind(0, 5) followed by that id + 52.
                tiles.Add(tiles.Contains(tile) ? tile + (name == "J" ? 1 : 52) : tile);
            }
            return tiles;
        }

        private static int T(string name) => H(name)[0];

        private static OkeyTableMeld Meld(string names) => OkeyMeldRules.TryMakeMeld(H(names), Okey, false);

        /// <summary>A dealt game whose okey is black 1; seat 0 is to play and has its tiles.</summary>
        private static Okey101Game NewGame(string hand, Okey101Open opened = Okey101Open.None, params string[] table)
        {
            // The loop has no upper bound and stops at the first seed whose okey kind is black 1.
            for (int seed = 0; ; seed++)
            {
                var game = new Okey101Game(seed);
                if (game.OkeyKind == Okey)
                {
                    game.Hands[0] = H(hand);
                    game.Opened[0] = opened;
                    foreach (string meld in table)
                    {
                        game.Melds.Add(Meld(meld));
                    }
                    return game;
                }
            }
        }

        /// <summary>Seat 0 discards the second copy of the tile (never one of seat 1's), seat 1 is to play.</summary>
        private static Okey101Game Offer(string tile, string hand, Okey101Open opened, params string[] table)
        {
            Okey101Game game = NewGame("Y1", Okey101Open.None, table);
            // The discarded tile is the + 52 copy, which H yields only for a name written twice.
            // So the tile seat 1 may take is a different id from the first copy its hand may hold.
            game.Hands[0].Add(T(tile) + 52);
            game.Discard(T(tile) + 52);
            game.Hands[1] = H(hand);
            game.Opened[1] = opened;
            return game;
        }

        [Fact]
        public void OkeyJobPlaysAGameThrough()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Output is redirected so the game's log can be searched, and the finally block
                // puts the console back even if Run throws.
                Assert.Equal(0, OkeyJob.Run(new[] { "okey", "2" }));
            }
            finally
            {
                Console.SetOut(console);
            }
            string text = output.ToString();
            // Per the log's first line, an indicator of K8 makes K9 the okey.
            Assert.StartsWith("indicator K8, okey K9*", text);
            Assert.Contains("P3: takes Y8 | lays melds", text);
            Assert.Contains("P2 has played every tile", text);
            // No move in the whole game may be turned down by the rules.
            Assert.DoesNotContain("refused", text);
        }

        [Theory]
        [InlineData("R5 R6 R7 R8", true)] // 26 + 39 + 36 = 101
        [InlineData("R3 R4 R5 R6 R7", false)] // 25 + 39 + 36 = 100
        public void OpensWithMeldsFrom101Points(string run, bool opens)
        {
            // The two sets score 39 and 36, while Y5 and B8 join nothing, so the run alone decides
            // whether the hand crosses 101. When it opens, all three melds are laid.
            Okey101Game game = NewGame(run + " Y13 B13 K13 Y12 B12 K12 Y5 B8");
            Assert.Equal(opens, Okey101Bot.MeldStep(game, 0));
            Assert.Equal(opens ? Okey101Open.Melds : Okey101Open.None, game.Opened[0]);
            Assert.Equal(opens ? 3 : 0, game.Melds.Count);
        }

        [Theory]
        [InlineData("Y1 Y2 Y3", Okey101Open.Pairs)] // melds worth 10
        [InlineData("Y11 Y12 Y13 B11 B12 B13 K7 K9", Okey101Open.None)] // melds worth 96
        public void OpensWithFivePairsOnlyWhileMeldsAreWeak(string melds, Okey101Open expected)
        {
            // The five pairs are fixed in both cases; only the meld tiles decide between them.
            // With melds worth 96, neither the melds nor the pairs are laid.
            Okey101Game game = NewGame("R2 R2 Y4 Y4 B6 B6 K8 K8 R10 R10 " + melds);
            Okey101Bot.MeldStep(game, 0);
            Assert.Equal(expected, game.Opened[0]);
            Assert.Equal(expected == Okey101Open.Pairs ? 5 : 0, game.Melds.Count);
        }

        [Fact]
        public void TakenDiscardIsSpentFirst()
        {
            // Seat 1 has opened with melds, and the offered R8 extends the R5 R6 R7 run on the
            // table.
            Okey101Game game = Offer("R8", "R13 Y2 B4 K6", Okey101Open.Melds, "R5 R6 R7", "Y13 B13 K13");
            int taken = T("R8") + 52;
            Assert.True(Okey101Bot.WantsDiscard(game, 1));
            Assert.Equal(Okey101Error.None, game.TakeDiscard());
            Assert.True(Okey101Bot.MeldStep(game, 1));
            Assert.DoesNotContain(taken, game.Hands[1]);
            // After the step, R13 is still in hand, even though it could join Y13 B13 K13; only
            // the taken copy has been spent.
            Assert.Contains(T("R13"), game.Hands[1]);
            Assert.Equal(Okey101Error.None, game.Discard(Okey101Bot.ChooseDiscard(game, 1)));
        }

        [Theory]
        [InlineData("R1 R2 R3 R4 Y9 Y10 Y11", Okey101Open.Melds, 1)] // the four-run gives up its end
        [InlineData("R1 R2 R3 Y9 Y10 Y11", Okey101Open.Melds, 3)] // a whole meld stays
        [InlineData("R3 R4 R5 R6 Y6 B6 K9", Okey101Open.Melds, 1)] // R6 serves the set, not the run
        [InlineData("R11 R12 R13 Y11 Y12 Y13 B11 B12 B13", Okey101Open.None, 9)] // 108 all told, 72 once one meld stays
        public void OneTileAlwaysStaysInHand(string hand, Okey101Open opened, int left)
        {
            Okey101Game game = NewGame(hand, opened);
            // MeldStep is repeated until it reports that it made no move.
            while (Okey101Bot.MeldStep(game, 0))
            {
            }
            Assert.Equal(left, game.Hands[0].Count);
        }

        [Fact]
        public void FreesATableOkeyAndKeepsIt()
        {
            // On the table the okey stands for R6, and seat 0, already opened, holds the real R6.
            Okey101Game game = NewGame("R6 Y2 B4 K9", Okey101Open.Melds, "R5 * R7");
            Assert.True(Okey101Bot.MeldStep(game, 0));
            // After the step the meld holds the real tiles, and the okey has moved to seat 0's
            // hand.
            Assert.Equal(H("R5 R6 R7"), game.Melds[0].Tiles);
            Assert.Contains(Okey, game.Hands[0]);
            Assert.NotEqual(Okey, Okey101Bot.ChooseDiscard(game, 0));
        }

        [Fact]
        public void DiscardAvoidsPenaltiesTheTakenTileAndWilds()
        {
            Okey101Game game = Offer("Y12", "* R8 R4 K3", Okey101Open.Melds, "R5 R6 R7");
            game.TakeDiscard();
            // The penalty kinds are okey 1, R8 2 and K3 0. R8 fits the table run, while K3 fits
            // nothing.
            Assert.Equal(new[] { 1, 2, 0 }, new[] { game.DiscardPenaltyKind(1, Okey), game.DiscardPenaltyKind(1, T("R8")), game.DiscardPenaltyKind(1, T("K3")) });
            // K3 alone has penalty kind 0, so it is the tile chosen.
            Assert.Equal(T("K3"), Okey101Bot.ChooseDiscard(game, 1));
            // With only penalty tiles besides the taken one and the okey, a penalty tile goes.
            game.Hands[1].Remove(T("K3"));
            // Both R8 and R4 fit the run, so either one may be chosen; the okey and the taken Y12
            // are never chosen here.
            Assert.Contains(Okey101Bot.ChooseDiscard(game, 1), H("R8 R4"));
        }

        [Theory]
        [InlineData("B13", "R11 R12 R13 Y11 Y12 Y13 B11 B12 Y2 K5", Okey101Open.None, true)] // 72 + 36 opens
        [InlineData("K9", "R11 R12 R13 Y11 Y12 Y13 B11 B12 Y2 K5", Okey101Open.None, false)]
        [InlineData("R8", "Y6 Y7 K2", Okey101Open.Melds, true)] // lays off
        [InlineData("Y8", "Y6 Y7 K2", Okey101Open.Melds, true)] // completes a meld
        [InlineData("K11", "Y6 Y7 K2", Okey101Open.Melds, false)]
        [InlineData("K2", "K2 Y9", Okey101Open.Pairs, true)]
        [InlineData("B9", "K2 Y9", Okey101Open.Pairs, false)]
        public void WantsDiscardOnlyWhenItServes(string tile, string hand, Okey101Open opened, bool wants)
        {
            // Every case has R5 R6 R7 on the table, which R8 lays off onto. With pairs opened,
            // only a tile that pairs one in hand is wanted, such as K2 with K2.
            Assert.Equal(wants, Okey101Bot.WantsDiscard(Offer(tile, hand, opened, "R5 R6 R7"), 1));
        }

        [Theory]
        [InlineData("R5 R6 R7", false, 18)]
        [InlineData("R7 * R5", false, 18)]
        [InlineData("R5 R6 *", false, 18)]
        [InlineData("R1 R2 R3", false, 6)]
        [InlineData("R12 R13 R1", false, 26)]
        [InlineData("R12 * R1", false, 26)]
        [InlineData("R13 R1 R2", false, -1)]
        [InlineData("R5 Y5 B5 K5", false, 20)]
        [InlineData("R5 Y5 *", false, 15)]
        [InlineData("J K2 K3", false, 6)] // a false joker is black 1
        [InlineData("R5 R5 Y5", false, -1)]
        [InlineData("R5 Y6 B7", false, -1)]
        [InlineData("R5 R6", false, -1)]
        [InlineData("R5 R5", true, 10)]
        [InlineData("R5 *", true, 10)]
        [InlineData("R5 Y5", true, -1)]
        public void MeldsAndPairs(string tiles, bool pairs, int points)
        {
            OkeyTableMeld meld = OkeyMeldRules.TryMakeMeld(H(tiles), Okey, pairs);
            // Minus 1 stands for no meld. Counted from the cases: an ace after 13 counts as 1 (R12
            // R13 R1 = 26), the okey counts as the tile it replaces, a run cannot wrap from 13 to
            // 2, a set may not repeat a colour, and a pair scores both tiles (5 + 5).
            Assert.Equal(points, meld == null ? -1 : meld.Points);
        }

        [Theory]
        [InlineData("R5 R6 R7", "R4", "R4 R5 R6 R7")]
        [InlineData("R11 R12 R13", "R1", "R11 R12 R13 R1")]
        [InlineData("R5 R6 R7", "*", "R5 R6 R7 *")]
        [InlineData("R5 Y5 B5", "K5", "R5 Y5 B5 K5")]
        [InlineData("R5 R6 R7", "R9", null)]
        [InlineData("R5 R6 R7", "Y8", null)]
        [InlineData("R5 Y5 B5", "R5", null)]
        [InlineData("R5 Y5 B5 K5", "*", null)]
        public void LaysOffAtTheEndsOnly(string meld, string tile, string after)
        {
            // Y1 is added so a tile is still left in hand after laying off.
            Okey101Game game = NewGame(tile + " Y1", Okey101Open.Melds, meld);
            Assert.Equal(after == null ? Okey101Error.DoesNotFit : Okey101Error.None, game.LayOff(T(tile), 0));
            // A rejected lay-off leaves the meld's tiles unchanged, and an accepted one adds the
            // tile at the matching end.
            Assert.Equal(H(after ?? meld), game.Melds[0].Tiles);
        }

        [Theory]
        [InlineData("R5 * R7", "R6", Okey101Open.Melds, true)]
        [InlineData("R5 * R7", "R8", Okey101Open.Melds, false)]
        [InlineData("R5 R6 *", "R7", Okey101Open.Melds, true)]
        [InlineData("R5 R6 *", "R4", Okey101Open.Melds, false)] // the okey stands for R7
        [InlineData("R5 Y5 *", "B5", Okey101Open.Melds, true)]
        [InlineData("R5 Y5 *", "R5", Okey101Open.Melds, false)]
        [InlineData("R5 * R7", "R6", Okey101Open.None, false)]
        public void OkeySwap(string meld, string tile, Okey101Open opened, bool frees)
        {
            Okey101Game game = NewGame(tile, opened, meld);
            List<int> tiles = game.OkeySwapTiles(0, T(tile), 0, out List<int> swapped);
            Assert.Equal(frees, tiles != null);
            // swapped holds the freed okey only when the tile takes its place. Without an opening,
            // even a fitting R6 frees nothing.
            Assert.Equal(frees ? new List<int> { Okey } : new List<int>(), swapped);
        }

        [Fact]
        public void MovesAnswerTheRuleTheyBreak()
        {
            // Seat 0 has already drawn, so Draw is refused before any other rule is tested.
            Okey101Game game = NewGame("R3 R4 R5 R6 R7 Y13 B13 K13 Y12 B12 K12 Y5 Y6 Y7 B2 B2 K4 K4 Y9 Y9 R10", Okey101Open.None, "B5 B6 B7");
            var opening = new List<List<int>> { H("R3 R4 R5 R6 R7"), H("Y13 B13 K13"), H("Y12 B12 K12") };
            var pairs = new List<List<int>> { H("B2 B2"), H("K4 K4"), H("Y9 Y9"), H("R3 R4") };
            Assert.Equal(Okey101Error.AlreadyDrawn, game.Draw());
            // The run scores 25 and the sets 39 and 36, a total of 100, which is one short of
            // opening.
            Assert.Equal(Okey101Error.BelowOpening, game.LayMelds(opening, false));
            // R3 R4 is no pair, so that list fails as a meld before its total is checked.
            Assert.Equal(Okey101Error.InvalidMeld, game.LayMelds(pairs, true));
            pairs.RemoveAt(3);
            // Three pairs fall short of the five that a pairs opening needs.
            Assert.Equal(Okey101Error.BelowOpening, game.LayMelds(pairs, true));
            Assert.Equal(Okey101Error.NotInHand, game.LayMelds(new List<List<int>> { H("R1 R2 R3") }, false));
            Assert.Equal(Okey101Error.NotOpened, game.LayOff(T("K4"), 0));
            opening.Add(H("Y5 Y6 Y7"));
            // Adding Y5 Y6 Y7 (18) brings the total to 118, and seat 0 opens with melds.
            Assert.Equal(Okey101Error.None, game.LayMelds(opening, false));
            // A seat that has opened with melds cannot also lay pairs.
            Assert.Equal(Okey101Error.OpenedOtherWay, game.LayMelds(pairs, true));
            // R10 extends neither B5 B6 B7 nor any of the melds just laid.
            Assert.Equal(Okey101Error.DoesNotFit, game.LayOff(T("R10"), 0));
            // No table meld holds an okey, so there is none to take.
            Assert.Equal(Okey101Error.NoOkey, game.TakeOkey(T("R10"), 1));
            Assert.Equal(Okey101Error.NotInHand, game.Discard(T("R1")));
            // The valid discard ends seat 0's turn, and seat 1, which has not drawn, cannot
            // discard.
            Assert.Equal(Okey101Error.None, game.Discard(T("R10")));
            Assert.Equal(Okey101Error.NotDrawn, game.Discard(game.Hands[1][0]));
            Okey101Error drawn;
            // Each seat in turn draws and then discards its first tile until the pile runs out.
            while ((drawn = game.Draw()) == Okey101Error.None)
            {
                game.Discard(game.Hands[game.Current][0]);
            }
            Assert.Equal(Okey101Error.PileEmpty, drawn);
            // Laying R5 R6 R7 from a hand of exactly those tiles would leave the hand empty, so it
            // is refused.
            Assert.Equal(Okey101Error.MustKeepTile, NewGame("R5 R6 R7", Okey101Open.Melds).LayMelds(new List<List<int>> { H("R5 R6 R7") }, false));
        }
    }
}
