/*
 * Plays 101 Okey with Okey101Bot making every choice and prints one line per turn. Each turn takes
 * the offered discard when the bot wants it and the take succeeds, and otherwise draws. Next it
 * lays melds for as long as MeldStep succeeds, and last it discards. After the loop it prints each
 * seat's opened state and remaining tiles, then every meld with its points.
 */
using System;
using System.Collections.Generic;
using BradaRo.Okey;

/// <summary>
/// Four computer players play a 101 Okey game dealt from a seed (args[1], default 1) until a hand
/// is empty or the pile runs out, printing every move.
/// </summary>
public static class OkeyJob
{
    /// <summary>
    /// Kept in a field so that Name can star okey tiles wherever it is called from.
    /// </summary>
    private static int okeyKind;

    public static int Run(string[] args)
    {
        var game = new Okey101Game(args.Length > 1 ? int.Parse(args[1]) : 1);
        okeyKind = game.OkeyKind;
        Console.WriteLine($"indicator {Name(game.Indicator)}, okey {Name(game.OkeyKind)}");
        for (int turn = 1; ; turn++)
        {
            int seat = game.Current;
            string line = $"{turn,3} P{seat}:";
            // Read before the take, so the line names the tile that was offered.
            int offered = game.AvailableDiscard();
            if (Okey101Bot.WantsDiscard(game, seat) && game.TakeDiscard() == Okey101Error.None)
            {
                line += " takes " + Name(offered);
            }
            else
            {
                Okey101Error drawn = game.Draw();
                if (drawn == Okey101Error.PileEmpty)
                {
                    Console.WriteLine(line + " the pile is empty");
                    break;
                }
                if (drawn == Okey101Error.None)
                {
                    // The drawn tile is read as the last tile in the hand.
                    line += " draws " + Name(game.Hands[seat][game.Hands[seat].Count - 1]);
                }
            }
            // PlanMeld is read before each MeldStep, so move describes the step that MeldStep then
            // makes; the loop ends on the first MeldStep that returns false.
            for (Okey101Bot.Move move = Okey101Bot.PlanMeld(game, seat); Okey101Bot.MeldStep(game, seat); move = Okey101Bot.PlanMeld(game, seat))
            {
                line += move.Action == "layoff" ? $" | lays off {Name(move.Tile)} on #{move.MeldIndex}"
                    : move.Action == "takeokey" ? $" | gives {Name(move.Tile)} for the okey of #{move.MeldIndex}"
                    : $" | lays {move.Action} {Groups(move.Groups)}";
            }
            int tile = Okey101Bot.ChooseDiscard(game, seat);
            // The penalty is asked for before Discard changes the hand.
            int penalty = game.DiscardPenaltyKind(seat, tile);
            Okey101Error error = game.Discard(tile);
            // A refused discard is printed with its error and then ends the game below.
            Console.WriteLine(line + $" | discards {Name(tile)}" + (penalty > 0 ? $" (penalty {penalty})" : "")
                + (error != Okey101Error.None ? $" refused: {error}" : ""));
            if (game.Hands[seat].Count == 0)
            {
                Console.WriteLine($"P{seat} has played every tile");
            }
            if (error != Okey101Error.None || game.Hands[seat].Count == 0)
            {
                break;
            }
        }
        for (int seat = 0; seat < Okey101Game.Seats; seat++)
        {
            Console.WriteLine($"P{seat} {game.Opened[seat]}: {Tiles(game.Hands[seat])}");
        }
        for (int i = 0; i < game.Melds.Count; i++)
        {
            Console.WriteLine($"#{i} {Tiles(game.Melds[i].Tiles)} = {game.Melds[i].Points}");
        }
        return 0;
    }

    /// <summary>Colour letter (Red, Yellow, Blue, blacK) and number; J a false joker, * marks an okey.</summary>
    private static string Name(int tile)
    {
        // Every value from OkeyTiles.FalseJoker upward prints as J.
        if (tile >= OkeyTiles.FalseJoker)
        {
            return "J";
        }
        // tile % 52 maps a tile to its kind, so tiles 52 apart print the same and both get the
        // okey star.
        int kind = tile % 52;
        return "RYBK"[OkeyTiles.Colour(kind)] + OkeyTiles.Number(kind).ToString() + (kind == okeyKind ? "*" : "");
    }

    private static string Tiles(List<int> tiles) => string.Join(" ", tiles.ConvertAll(Name));

    private static string Groups(List<List<int>> groups) => string.Join(" ", groups.ConvertAll(g => "[" + Tiles(g) + "]"));
}
