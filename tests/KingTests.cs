/*
 * These tests feed a KingGameController the states of a Table model and check the 3D cards it
 * animates along with the flat UI slots behind them. The Table is the single source of states:
 * Send pushes its current state through ApplyState. Settled runs one second and then requires
 * every card to have landed, so it can be called after any state change. Seats in the model are
 * absolute, while cards and slots are numbered relative to the local player, who is 0, through
 * Relative.
 */
using System.Collections.Generic;
using System.Linq;
using BradaRo.King;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static KingJob;

public class KingTests : WorldTest
{
    private readonly Table table = new Table(Seed, 1);
    private readonly KingGameController controller;

    public KingTests()
    {
        controller = Load(table);
    }

    private static string Name(KingTableCardDto c) => c.suit + "_" + c.rank;
    /// <summary>
    /// Adding 4 keeps the value non-negative, because C# % keeps the sign of the left operand. For
    /// example, with LocalSeat 2, seat 1 gives (1 - 2 + 4) % 4 = 3.
    /// </summary>
    private static int Relative(int seat) => (seat - LocalSeat + 4) % 4;
    private void Send() => controller.ApplyState(table.State());
    /// <summary>
    /// Hand buttons are named suit_rank under LocalHand, the same form Name builds.
    /// </summary>
    private void Tap(KingTableCardDto c) => Host.Tap(controller.transform.Find("LocalHand/" + Name(c)).GetComponent<Button>());

    private static List<Card3D> Settled()
    {
        Host.RunSeconds(1f);
        List<Card3D> cards = Cards();
        // A card counts as landed when it is not flying and sits within 1 unit of its flat
        // position; the message lists face, role and offset for any card that fails.
        Assert.All(cards, c => Assert.True(!c.Flying && c.OffFlat < 1f, $"{c.Face} {c.Role} {c.OffFlat}"));
        return cards;
    }

    /// <summary>The local player leads the first trick and the next two seats follow.</summary>
    private void PlayThree()
    {
        table.Play(table.Hand(LocalSeat)[0]);
        table.PlayNext();
        table.PlayNext();
        Send();
    }

    [Fact]
    public void HandSlotsAndPilesRestWhereTheFlatCardsAreAndFansLoseTheCardsPlayed()
    {
        Assert.Equal(13, Settled().Count(c => c.Role == "hand"));
        // Hand cards appear as the "hand" role, so the local fan count is 0 and the three
        // opponents each hold 13.
        Assert.Equal(new[] { 0, 13, 13, 13 }, Fans());

        PlayThree();
        // A single frame leaves the three played cards still in flight.
        Host.RunFrames(1);
        // The opponents' cards set off from their fans, face down.
        Assert.All(Cards().Where(c => c.Role == "slot" && c.Seat != 0), c => Assert.True(c.Flying && c.Flip > 0.5f));
        // Seats 1 and 2 have each played one card. Seat 3 has not played yet, so its fan still
        // holds 13.
        Assert.Equal(new[] { 0, 12, 12, 13 }, Fans());
        Assert.Equal(new[] { 0, 1, 2 }, Settled().Where(c => c.Role == "slot").Select(c => c.Seat).OrderBy(s => s));

        table.PlayNext();
        table.PlayNext();
        Send();
        // The fourth card ends the trick, and the winner's pile appears at the winner's relative
        // seat.
        Assert.Contains(Settled(), c => c.Role == "pile" && c.Seat == Relative(table.Winner));
    }

    [Fact]
    public void TappedCardWaitsInTheBottomSlotUntilAStateShowsItPlayed()
    {
        KingTableCardDto first = table.Hand(LocalSeat)[0];
        Tap(first);
        // The second tap comes while the first card is still pending. Only one pending card and 12
        // hand cards remain, so that tap has no visible effect.
        Tap(table.Hand(LocalSeat)[1]);
        Send();

        Card3D pending = Settled().Single(c => c.Role == "pending");
        Assert.Equal(Name(first), pending.Face);
        Assert.Equal(12, Cards().Count(c => c.Role == "hand"));

        table.Play(first);
        Send();
        // The pending card clears only once a state from the table shows it played.
        Assert.False(controller.TryGetPendingLocalCard(out _, out _));
        Assert.Equal(Name(first), controller.transform.Find("CardTable/BottomCard").GetComponent<Image>().sprite.name);
        Assert.Contains(Settled(), c => c.Face == Name(first) && c.Role == "slot" && c.Seat == 0);
    }

    [Fact]
    public void CompletedTrickFliesToItsWinnerAndOnlyItsPenaltyCardsStay()
    {
        PlayThree();
        table.PlayNext();
        Send();
        Assert.Equal(4, Settled().Count(c => c.Role == "slot"));

        table.PlayNext();
        Send();
        // After 24 frames the trick cards are partway to the winner, which is where their screen
        // positions are checked.
        Host.RunFrames(24);
        Camera camera = Object.FindAnyObjectByType<Camera>();
        Transform cards = Object.FindAnyObjectByType<King3DView>().transform.Find("King3D Cards");
        string[] panels = { "PlayerBottom", "PlayerRight", "PlayerTop", "PlayerLeft" };
        // Panels are listed in relative seat order, so the index from Relative picks the winner's
        // panel. The last transform named after that fan is used as the target.
        Vector2 fanEnd = camera.WorldToScreenPoint(cards.Cast<Transform>().Last(t => t.name == "Fan " + panels[Relative(table.Winner)]).position);
        List<Card3D> leaving = Cards().Where(c => c.Role == "leaving").ToList();
        // Three of the four trick cards leave toward the winner's fan; the assertion below expects
        // exactly one pile card to stay at the winner's seat.
        Assert.Equal(3, leaving.Count);
        Assert.All(leaving, c => Assert.True(Vector2.Distance(c.Screen, fanEnd) < 60f, $"{c.Screen} {fanEnd}"));

        List<Card3D> after = Settled();
        Assert.DoesNotContain(after, c => c.Role == "leaving");
        Assert.Single(after, c => c.Role == "pile" && c.Seat == Relative(table.Winner));
    }

    [Fact]
    public void NewDealForgetsTheWinnersAndClearsTheTableAtOnce()
    {
        PlayThree();
        table.PlayNext();
        Send();
        Settled();

        // A table with a different seed and number stands in as the next deal. One frame later, no
        // trick, slot or pile card may remain.
        controller.ApplyState(new Table(Seed + 1, 2).State());
        Host.RunFrames(1);
        Assert.DoesNotContain(Cards(), c => c.Role == "leaving" || c.Role == "slot" || c.Role == "pile");
    }

    [Theory]
    [InlineData(0)]
    [InlineData(3)]
    public void TrickTakesTheSlotsOfItsSeatsRelativeToThePlayerWithTheGlowAtTheLead(int seat)
    {
        // Cards are created relative to the player's seat, so the expected slots are the same
        // whether the player sits at 0 or at 3.
        KingTableCardDto Card(int suit, int rank, int by) => new KingTableCardDto { suit = suit, rank = rank, seatIndex = (seat + by) % 4 };
        Transform tableRect = controller.transform.Find("CardTable");
        var glow = (RectTransform)tableRect.Find("LeadCardGlow");
        string[] Shown() => Slots.Select(s => tableRect.Find(s).GetComponent<Image>().sprite?.name).ToArray();
        Vector2 SlotAt(string slot) => ((RectTransform)tableRect.Find(slot)).anchoredPosition;
        var state = new KingInitialStateDto
        {
            playerSeat = seat,
            currentTrick = new[] { Card(1, 12, 1), Card(1, 2, 2) },
            penaltyCards = new[] { Card(2, 13, 2) }
        };

        controller.ApplyState(state);
        // Slot images show the cards by relative seat. The trick was led by seat + 1, so the glow
        // marks RightCard.
        Assert.Equal(new[] { null, "1_12", "1_2", null }, Shown());
        Assert.Equal(SlotAt("RightCard"), glow.anchoredPosition);
        Assert.Equal("2_13", controller.transform.Find("PenaltyTop").GetChild(0).name);

        // A completed trick stays until the first card of the next one.
        state.currentTrick = new KingTableCardDto[0];
        state.completedTrick = new[] { Card(0, 5, 3), Card(0, 9, 0), Card(0, 3, 1), Card(0, 4, 2) };
        controller.ApplyState(state);
        // The completed trick was played by relative seats 3, 0, 1 and 2. Laid out in slot order,
        // that gives 0_9, 0_3, 0_4, 0_5, and the glow sits at LeftCard, where seat 3 led.
        Assert.Equal(new[] { "0_9", "0_3", "0_4", "0_5" }, Shown());
        Assert.Equal(SlotAt("LeftCard"), glow.anchoredPosition);

        state.currentTrick = new[] { Card(3, 7, 0) };
        controller.ApplyState(state);
        // The first card of a new trick replaces the whole completed trick.
        Assert.Equal(new[] { "3_7", null, null, null }, Shown());
        Assert.Equal(SlotAt("BottomCard"), glow.anchoredPosition);

        state.currentTrick = state.completedTrick = null;
        controller.ApplyState(state);
        // With neither trick set, every slot is empty and the glow is hidden.
        Assert.All(Shown(), Assert.Null);
        Assert.False(glow.gameObject.activeSelf);
    }
}
