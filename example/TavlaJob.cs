/*
 * Builds the TavlaGame scene in code: the flat board UI, BoardSetup, GameController, a 3D board
 * and camera, and a Board3DView whose references are set by field name. It loads the scene after a
 * Boot scene. It then prints how the 3D view lines up with the flat UI. This covers checker gaps,
 * point boxes against projected point bases, the side buttons against the board's edge, two dice
 * rolls, screen-point lookups and the materials of both looks. Run's later steps build on earlier
 * ones. The board root is turned 180° before the last checks, and the look choice is changed and
 * the scene reloaded at the end.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The `tavla` job: Board3DView draws the flat board's checkers and dice as 3D models and lines the
/// flat UI's point boxes, bar and side buttons up with its camera.
/// </summary>
public static class TavlaJob
{
    // The die mesh's faces as the model carries them: value v on Faces[v - 1], opposites adding to 7.
    private static readonly Vector3[] Faces =
        { Vector3.up, Vector3.forward, Vector3.right, Vector3.left, Vector3.back, Vector3.down };

    /// <summary>The value of the die face that a rotation turns up.</summary>
    public static int ValueOnTop(Quaternion rotation)
    {
        // Picks the face whose rotated normal has the largest y, that is, the one pointing most
        // upward; ties keep the lower index. For example, Euler(90, 0, 0) turns back (Faces[4]) to
        // up, so it shows 5.
        int best = 0;
        for (int i = 1; i < 6; i++)
            if ((rotation * Faces[i]).y > (rotation * Faces[best]).y) best = i;
        return best + 1;
    }

    private static Material Lit(string name) => new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name };

    /// <summary>The "TavlaGame" scene as its file holds it; returns the 3D view.</summary>
    public static Board3DView Build()
    {
        RectTransform canvas = Ui.Canvas();
        // The ad banner's strip along the top; the scene themes show it, and the board keeps below it.
        RectTransform banner = Ui.Stretch("TopBannerAdSafeArea", canvas);
        banner.anchorMin = new Vector2(0f, 1f);
        banner.pivot = new Vector2(0.5f, 1f);
        banner.sizeDelta = new Vector2(0f, 100f);
        RectTransform panel = Ui.Rect("BoardPanel", canvas, new Vector2(-120f, 0f), new Vector2(1500f, 1040f));
        RectTransform root = Ui.Stretch("BoardRoot", panel);
        RectTransform points = Ui.Stretch("Points", root);
        // The boxes sit where the flat board had them; the 3D view moves them onto its points.
        for (int p = 1; p <= 24; p++)
        {
            // Points 1 to 12 run right to left along the bottom row (point 1 in column 11, point
            // 12 in column 0), and 13 to 24 run left to right along the top. Since x = (column -
            // 5.5) * 100, x spans -550 to 550.
            int column = p <= 12 ? 12 - p : p - 13;
            Ui.Rect("P" + p.ToString("00"), points, new Vector2((column - 5.5f) * 100f, p <= 12 ? -400f : 400f), new Vector2(90f, 90f));
        }
        // BoardSetup, GameController and Board3DView all sit on the one "Tavla" object.
        var setup = new GameObject("Tavla").AddComponent<BoardSetup>();
        setup.pointsParent = points;
        setup.whiteBar = Ui.Rect("WhiteBar", root, new Vector2(0f, 150f), new Vector2(90f, 90f));
        setup.blackBar = Ui.Rect("BlackBar", root, new Vector2(0f, -150f), new Vector2(90f, 90f));
        setup.whiteBearOffArea = Ui.Rect("WhiteBearOff", root, new Vector2(0f, 400f), new Vector2(90f, 90f));
        setup.blackBearOffArea = Ui.Rect("BlackBearOff", root, new Vector2(0f, -400f), new Vector2(90f, 90f));
        Image dice1 = Ui.Image("Dice1Image", panel, new Vector2(-300f, 0f), new Vector2(80f, 80f), Color.white);
        Image dice2 = Ui.Image("Dice2Image", panel, new Vector2(300f, 0f), new Vector2(80f, 80f), Color.white);
        Button accept = Ui.Button("AcceptButton", canvas, "ONAYLA", new Vector2(800f, 100f), new Vector2(160f, 70f));
        Button undo = Ui.Button("UndoButton", canvas, "GERİ AL", new Vector2(800f, -100f), new Vector2(160f, 70f));

        var board = new GameObject("Board3D");
        board.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Board" };
        board.AddComponent<MeshRenderer>().sharedMaterials = new[] { Lit("Felt Left"), Lit("Felt Right"), Lit("Frame") };
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.fieldOfView = 30f;

        GameController game = setup.gameObject.AddComponent<GameController>();
        Host.Set(game, "dice1Image", dice1);
        Host.Set(game, "dice2Image", dice2);

        // The view's references are filled in by field name; the panel, root, points and side
        // buttons are the UI it lines up with its camera.
        Board3DView view = setup.gameObject.AddComponent<Board3DView>();
        Host.Set(view, "viewCamera", camera);
        Host.Set(view, "board", board.transform);
        Host.Set(view, "checkerMesh", new Mesh { name = "Checker" });
        Host.Set(view, "whiteCheckerMaterials", new[] { Lit("White Dome"), Lit("White Side") });
        Host.Set(view, "blackCheckerMaterials", new[] { Lit("Black Dome"), Lit("Black Side") });
        Host.Set(view, "dieMesh", new Mesh { name = "Die" });
        Host.Set(view, "dieMaterial", Lit("Die"));
        Host.Set(view, "boardPanel", panel);
        Host.Set(view, "uiBoardRoot", root);
        Host.Set(view, "pointsParent", points);
        Host.Set(view, "acceptButton", (RectTransform)accept.transform);
        Host.Set(view, "undoButton", (RectTransform)undo.transform);
        return view;
    }

    /// <summary>
    /// Both are looked up by name on every use, so after the reload they find the objects of the
    /// scene then loaded.
    /// </summary>
    public static Camera Camera => GameObject.Find("Main Camera").GetComponent<Camera>();
    public static Transform Board => GameObject.Find("Board3D").transform;

    /// <summary>The UI checkers with their 3D models, which the view makes in the same order.</summary>
    public static (Checker ui, Transform model)[] Checkers(Board3DView view)
    {
        // The i-th Checker found is paired with the i-th child of Checkers3D.
        Checker[] checkers = UnityEngine.Object.FindObjectsByType<Checker>(FindObjectsSortMode.None);
        Transform models = view.transform.Find("Checkers3D");
        return checkers.Select((c, i) => (c, models.GetChild(i))).ToArray();
    }

    public static Transform[] Dice(Board3DView view) =>
        view.transform.Find("Dice3D").Cast<Transform>().ToArray();

    public static int Run(string[] args)
    {
        Host.Reset();
        PlayerPrefs.DeleteAll();
        Board3DView view = null;
        Host.RegisterScene("TavlaGame", () => view = Build());
        // A boot scene comes first, as in the game, so the scene themes see the board's scene load.
        Host.RegisterScene("Boot", () => Ui.Canvas());
        Host.LoadScene("Boot");
        SceneManager.LoadScene("TavlaGame");
        // One frame starts the scene, and a further second lets the board and banner settle before
        // anything is measured.
        Host.RunFrames(1);
        Host.RunSeconds(1f);

        Rect panel = Host.ScreenRect((RectTransform)GameObject.Find("BoardPanel").transform);
        // The board's top edge is the felt's far edge: centre x, felt height, half the board depth
        // along z. It is projected to screen y and compared with the panel's top and the banner.
        float boardTop = Camera.WorldToScreenPoint(Board.TransformPoint(new Vector3(0f, Board3DLayout.FeltY, Board3DLayout.BoardDepth * 0.5f))).y;
        Console.WriteLine($"== ad banner {GoogleTestBannerController.LoadedBannerHeightPixels:0} px high at the top; board panel top y {panel.yMax:0}, 3D board's top edge y {boardTop:0}");
        Console.WriteLine("== the opening position: each checker's point, UI screen position, its 3D model's");
        PrintCheckers(view);
        PrintPoints();
        PrintLook("the default look", view);
        Rect acceptRect = Host.ScreenRect((RectTransform)GameObject.Find("AcceptButton").transform);
        Rect undoRect = Host.ScreenRect((RectTransform)GameObject.Find("UndoButton").transform);
        // The right edge is half the board width along x from the board's position, at the height
        // given, projected to screen x.
        float boardRight = Camera.WorldToScreenPoint(Board.position + new Vector3(Board3DLayout.BoardWidth * 0.5f, 0.62f, 0f)).x;
        Console.WriteLine($"== side buttons: board's right edge at x {boardRight:0}; accept {R(acceptRect)}, undo {R(undoRect)}");

        for (int roll = 1; roll <= 2; roll++)
        {
            GameController.Instance.RollDice();
            // Each roll is sampled 0.3 s in, while the dice are in the air, and again 1.5 s later
            // for their resting faces.
            Host.RunSeconds(0.3f);
            Transform[] dice = Dice(view);
            Console.WriteLine($"== roll {roll} (serial {GameController.Instance.DiceRollSerial}): 0.3 s in, the dice are {(roll > 1 ? "thrown again, " : "")}in the air at heights " +
                              string.Join(", ", dice.Select(d => F(d.position.y))));
            Host.RunSeconds(1.5f);
            PrintDice(view);
        }

        PrintNames(view);

        ((RectTransform)GameObject.Find("BoardRoot").transform).localEulerAngles = new Vector3(0f, 0f, 180f);
        // After a second the view has had time to follow the turned root; the 3D board's yaw and
        // the checker and point checks are then printed again.
        Host.RunSeconds(1f);
        Console.WriteLine($"== board root turned 180°: the 3D board's yaw {Board.eulerAngles.y:0}°");
        PrintCheckers(view);
        PrintPoints();
        PrintNames(view);

        // The choice is stored before TavlaGame reloads. The registered builder runs again and
        // reassigns view, so PrintLook reads the new scene's view.
        PlayerPrefs.SetInt(GameLooks.ChoiceKey, 1);
        SceneManager.LoadScene("TavlaGame");
        Host.RunSeconds(1f);
        PrintLook("the other look chosen", view);
        return 0;
    }

    private static void PrintLook(string title, Board3DView view)
    {
        Console.WriteLine("== " + title);
        Console.WriteLine("  board: " + string.Join(", ", Board.GetComponent<MeshRenderer>().sharedMaterials.Select(Describe)));
        // The first black checker's model supplies the dark checkers' materials.
        var dark = Checkers(view).First(c => c.ui.checkerColor == CheckerColor.Black).model.GetComponent<MeshRenderer>();
        Console.WriteLine("  dark checkers: " + string.Join(", ", dark.sharedMaterials.Select(Describe)));
        // Every child of the board named "Brand Mark" is reported with its local x.
        foreach (Transform mark in Board.Cast<Transform>().Where(t => t.name == "Brand Mark"))
            Console.WriteLine($"  brand mark at x {F(mark.localPosition.x)}: {Describe(mark.GetComponent<MeshRenderer>().sharedMaterial)}");
    }

    private static void PrintCheckers(Board3DView view)
    {
        float worst = 0f;
        foreach (var (ui, model) in Checkers(view))
        {
            // The UI checker's position is taken as a screen point and compared with the model's
            // projection; the largest gap over all checkers is printed after the list.
            Vector2 screen = ui.transform.position;
            Vector2 shown = Camera.WorldToScreenPoint(model.position);
            worst = Mathf.Max(worst, (screen - shown).magnitude);
            Console.WriteLine($"  {ui.transform.parent.name} {ui.checkerColor,-5} ui {V(screen)}  3d {V(shown)}  height {F(model.position.y)}");
        }
        Console.WriteLine($"  largest gap between a UI checker and its 3D model: {F(worst)} px");
    }

    private static void PrintPoints()
    {
        Console.WriteLine("== point boxes (screen) on the projected point bases");
        Transform points = GameObject.Find("Points").transform;
        for (int p = 1; p <= 24; p++)
        {
            Vector2 box = points.Find("P" + p.ToString("00")).position;
            Vector2 projected = Camera.WorldToScreenPoint(Board.TransformPoint(Board3DLayout.PointBase(p)));
            // Four boxes are printed per line.
            Console.Write($"  P{p:00} {V(box)}={V(projected)}" + (p % 4 == 0 ? "\n" : ""));
        }
    }

    private static void PrintDice(Board3DView view)
    {
        GameController game = GameController.Instance;
        Transform[] dice = Dice(view);
        // nearest is measured in the ground plane (x, z) from each die to every checker model,
        // ignoring height.
        var models = Checkers(view).Select(c => c.model.position).ToArray();
        float boardX = Camera.WorldToScreenPoint(Board.position).x;
        for (int i = 0; i < dice.Length; i++)
        {
            Transform die = dice[i];
            // Die i is paired with the image named "Dice(i+1)Image" and with CurrentDie(i+1).
            Image image = GameObject.Find("Dice" + (i + 1) + "Image").GetComponent<Image>();
            float nearest = models.Min(m => new Vector2(m.x - die.position.x, m.z - die.position.z).magnitude);
            // The image's side is judged against the board centre's screen x, and the die's side
            // against the board's world x.
            Console.WriteLine($"  die {i + 1}: shows {ValueOnTop(die.rotation)} (CurrentDie{i + 1} {(i == 0 ? game.CurrentDie1 : game.CurrentDie2)}, sprite {image.sprite.name}), " +
                              $"image {(image.transform.position.x >= boardX ? "right" : "left")} of the board's centre, rests in the {(die.position.x >= Board.position.x ? "right" : "left")} half at x {F(die.position.x)} z {F(die.position.z)}, " +
                              $"nearest checker {F(nearest)} away");
        }
    }

    private static void PrintNames(Board3DView view)
    {
        Transform points = GameObject.Find("Points").transform;
        foreach (string name in new[] { "P05", "P20" })
            Console.WriteLine($"== point at the screen position of box {name}: \"{view.GetPointNameAtScreen(points.Find(name).position)}\"");
        // (40, 40) lies off the board, so this shows what GetPointNameAtScreen returns for a miss.
        Console.WriteLine($"== point at screen (40, 40), off the board: \"{view.GetPointNameAtScreen(new Vector3(40f, 40f, 0f))}\"");
    }

    private static string Describe(Material m)
    {
        // _BaseColor is the URP Lit colour property, which the materials from Lit all carry.
        Color c = m.GetColor("_BaseColor");
        return $"{m.name} [texture {(m.mainTexture != null ? m.mainTexture.name : "none")}, colour {F(c.r)} {F(c.g)} {F(c.b)}]";
    }

    /// <summary>
    /// The invariant culture keeps '.' as the decimal mark whatever the machine's locale; V and R
    /// use the current culture.
    /// </summary>
    private static string F(float v) => v.ToString("0.00", CultureInfo.InvariantCulture);
    private static string V(Vector2 v) => $"({v.x:0},{v.y:0})";
    private static string R(Rect r) => $"x {r.xMin:0}..{r.xMax:0}, y {r.yMin:0}..{r.yMax:0}";
}
