/*
 * These tests build the TavlaGame scene through TavlaJob and check the 3D Board3DView against the
 * UI. They check that checker models line up with the UI checkers, that points are named at screen
 * positions, and that dice land on their rolled values. The Board3DLayout tests are pure geometry,
 * needing only numbers. SetTuning plants a TavlaPulAyarlari into private static fields through
 * reflection, and the one test that uses it clears it in a finally block, so later tests see no
 * tuning.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class TavlaTests : WorldTest
{
    private Board3DView view;

    public TavlaTests()
    {
        Host.RegisterScene("TavlaGame", () => view = TavlaJob.Build());
        Host.LoadScene("TavlaGame");
        Host.RunSeconds(1f);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CheckersAreDrawnWhereTheUiCheckersAreAndPointsAreNamedUnderTheScreen(bool rootTurned)
    {
        if (rootTurned)
        {
            // Turning BoardRoot half a circle must not change any of the results below.
            GameObject.Find("BoardRoot").transform.localEulerAngles = new Vector3(0f, 0f, 180f);
            Host.RunSeconds(1f);
        }

        var checkers = TavlaJob.Checkers(view);
        // This is the usual starting position: 30 checkers on eight points, grouped by the UI
        // point they sit under.
        Assert.Equal("P01:2 P06:5 P08:3 P12:5 P13:5 P17:3 P19:5 P24:2",
            string.Join(" ", checkers.GroupBy(c => c.ui.transform.parent.name).OrderBy(g => g.Key).Select(g => g.Key + ":" + g.Count())));
        foreach (var (ui, model) in checkers)
            Assert.True(((Vector2)ui.transform.position - (Vector2)TavlaJob.Camera.WorldToScreenPoint(model.position)).magnitude < 0.5f);
        foreach (Transform box in GameObject.Find("Points").transform)
            Assert.Equal(box.name, view.GetPointNameAtScreen(box.position));
        // A spot near the screen corner lies on no point and gives an empty string.
        Assert.Equal(string.Empty, view.GetPointNameAtScreen(new Vector3(40f, 40f, 0f)));
    }

    [Fact]
    public void DiceLandShowingTheRolledValuesInTheirImagesHalfAndAreThrownAgainOnANewRoll()
    {
        GameController game = GameController.Instance;
        Transform[] dice = TavlaJob.Dice(view);
        float boardX = TavlaJob.Camera.WorldToScreenPoint(TavlaJob.Board.position).x;
        var checkers = TavlaJob.Checkers(view).Select(c => c.model.position).ToArray();

        for (int roll = 1; roll <= 2; roll++)
        {
            game.RollDice();
            Host.RunSeconds(0.3f);
            // After 0.3 seconds the dice are still in the air.
            Assert.All(dice, d => Assert.True(d.position.y > 1f));

            Host.RunSeconds(1.5f);
            // By 1.8 seconds the dice have landed, and each one's rotation shows its rolled value
            // on top.
            Assert.Equal(new[] { game.CurrentDie1, game.CurrentDie2 }, dice.Select(d => TavlaJob.ValueOnTop(d.rotation)));
            for (int i = 0; i < 2; i++)
            {
                Vector3 rest = dice[i].position;
                bool imageRight = GameObject.Find("Dice" + (i + 1) + "Image").transform.position.x >= boardX;
                // A die lands on the same side of x = 0 as its image lies relative to the board's
                // screen centre, on both rolls.
                Assert.Equal(imageRight, rest.x > 0f);
                // In the x–z plane, each die stays at least 0.898 from every checker's starting
                // model position.
                Assert.All(checkers, c => Assert.True(new Vector2(c.x - rest.x, c.z - rest.z).magnitude >= 0.898f));
            }
        }
    }

    [Fact]
    public void OnAScaledCanvasAStillBoardLeavesTheStacksAsTheyAre()
    {
        GameObject.Find("Canvas").transform.localScale = new Vector3(0.75f, 0.75f, 1f);
        Host.RunSeconds(1f);
        Transform checker = GameObject.Find("P01").transform.GetChild(0);
        // After a second of settling on the scaled canvas, the checker is moved by hand and must
        // stay where it was put.
        checker.localPosition = new Vector3(5f, 0f, 0f);
        Host.RunFrames(1);
        Assert.Equal(5f, checker.localPosition.x);
    }

    [Theory]
    [InlineData(5, 0.92f)]
    [InlineData(6, 0.736f)]
    [InlineData(15, 0.2628571f)]
    public void StackedCheckersKeepACheckersWidthUntilTheyWouldOverrunThePoint(int count, float spacing)
    {
        // The expected values fit 0.92 up to five checkers and 3.68 / (count - 1) beyond that. For
        // example, 15 checkers give 3.68 / 14 = 0.2628571.
        Assert.Equal(spacing, Board3DLayout.StackSpacing(count), 4);
    }

    // Positions on the board image, in pixels from its left and top edges.
    [Theory]
    [InlineData(38.5f, 1040f, "P12")]
    [InlineData(37.5f, 1040f, "")]
    [InlineData(500f, 38f, "")]
    [InlineData(640.5f, 900f, "P07")]
    [InlineData(679f, 900f, "")]
    [InlineData(717.5f, 600f, "P06")]
    [InlineData(1319.5f, 40f, "P24")]
    [InlineData(1320.5f, 40f, "")]
    [InlineData(100f, 500f, "P13")]
    [InlineData(100f, 503f, "")]
    public void PointNamesCoverThePointsButNotTheFrameTheBarOrPastThePointsTips(float px, float py, string name)
    {
        // Pairs of inputs one pixel apart pin each boundary: 37.5 against 38.5 at the left frame,
        // 1319.5 against 1320.5 at the right. 679 falls on the bar between P07 and P06, and 500
        // against 503 marks where the points' tips end.
        Assert.Equal(name, Board3DLayout.PointNameAt(new Vector3(Board3DLayout.X(px), 0.25f, Board3DLayout.Z(py))));
    }

    [Fact]
    public void PointBaseStartsAgainstTheFrameAndTakesThePointsTunedOffset()
    {
        Vector3 plain = Board3DLayout.PointBase(5);
        // Without tuning, point 5's base sits at pixel x 867.75 and at z 0.46 - Z(39).
        Assert.Equal(new Vector3(Board3DLayout.X(867.75f), 0.25f, 0.46f - Board3DLayout.Z(39f)), plain);

        var tuning = new TavlaPulAyarlari();
        // Index 4 tunes point 5, so point 6 keeps its plain position.
        tuning.haneKaydirma[4] = 0.3f;
        SetTuning(tuning);
        try
        {
            Assert.Equal(plain.x + 0.3f, Board3DLayout.PointBase(5).x, 4);
            Assert.Equal(Board3DLayout.X(767.25f), Board3DLayout.PointBase(6).x, 4);
        }
        finally
        {
            SetTuning(null);
        }
    }

    [Fact]
    public void FaceUpTurnsEachOfTheSixFacesUp()
    {
        for (int value = 1; value <= 6; value++)
            Assert.Equal(value, TavlaJob.ValueOnTop(Board3DLayout.FaceUp(value)));
    }

    // The tuning asset is looked up in Resources once; the stand-in has none, so it is planted.
    private static void SetTuning(TavlaPulAyarlari tuning)
    {
        const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
        // loaded is set only when a tuning is planted, so passing null clears both fields.
        typeof(TavlaPulAyarlari).GetField("current", flags).SetValue(null, tuning);
        typeof(TavlaPulAyarlari).GetField("loaded", flags).SetValue(null, tuning != null);
    }
}
