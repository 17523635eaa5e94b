/*
 * Builds a fixed set of named scenes from canvases, images, buttons and input controls, then runs
 * a script that loads them one by one and prints what each contains. Run must clear Host state and
 * PlayerPrefs and register the scene builders before it loads anything, because Show loads scenes
 * only by name. Between loads Run changes the static settings GroupNavigationContext.IsManagement,
 * SelectedGameContext and AdsConfig.Enabled, so some scenes are printed more than once under
 * different settings. Each Show lets two frames run, and then Print walks the active scene's
 * roots.
 */
using System;
using BradaRo.Tavla;
using BradaRo.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The `theme` job: SceneThemeCoordinator, which the engine installs after the first scene,
/// restyles each scene as it loads and the menu scenes again every second.
/// </summary>
public static class ThemeJob
{
    /// <summary>
    /// One fill colour shared by every menu background, frame and panel that the builders below
    /// create.
    /// </summary>
    private static readonly Color Plain = new Color(0.2f, 0.3f, 0.5f);

    /// <summary>The scenes as their files hold them.</summary>
    public static void RegisterScenes()
    {
        // Boot gets only a bare canvas; Run loads it first through Host.LoadScene, and every later
        // scene through SceneManager.
        Host.RegisterScene("Boot", () => Ui.Canvas());
        Host.RegisterScene("GameSelection", () =>
        {
            RectTransform canvas = Menu();
            Ui.Image("MenuFrame", canvas, Vector2.zero, new Vector2(900f, 700f), Plain);
            Ui.Button("TavlaButton", canvas, "TAVLA", new Vector2(0f, 200f), new Vector2(400f, 100f));
            Ui.Button("KingButton", canvas, "KING", new Vector2(0f, 80f), new Vector2(400f, 100f));
            Ui.Button("OkeyButton", canvas, "OKEY", new Vector2(0f, -40f), new Vector2(400f, 100f));
            Ui.Image("SettingsPanel", canvas, new Vector2(700f, 0f), new Vector2(400f, 600f), Plain);
            // The popup's rect becomes the parent of the two variant buttons below, so they are
            // its children and not the canvas's.
            RectTransform popup = Ui.Image("OkeyVariantPopup", canvas, new Vector2(0f, -300f), new Vector2(700f, 200f), Plain).rectTransform;
            Ui.Button("Okey101Button", popup, "101 OKEY", new Vector2(-170f, 0f), new Vector2(300f, 100f));
            Ui.Button("OkeyClassicButton", popup, "OKEY", new Vector2(170f, 0f), new Vector2(300f, 100f));
        });
        Host.RegisterScene("Settings", () =>
        {
            RectTransform canvas = Menu();
            Ui.Image("SettingsPanel", canvas, Vector2.zero, new Vector2(800f, 600f), Plain);
            // The Slider and Toggle go onto plain rects, and each gets a child named Background,
            // the same name Menu gives the canvas background.
            Slider slider = Ui.Rect("VolumeSlider", canvas, new Vector2(0f, 100f), new Vector2(600f, 40f)).gameObject.AddComponent<Slider>();
            Ui.Image("Background", slider.transform, Vector2.zero, new Vector2(600f, 40f), Color.gray);
            Toggle toggle = Ui.Rect("SoundToggle", canvas, Vector2.zero, new Vector2(60f, 60f)).gameObject.AddComponent<Toggle>();
            Ui.Image("Background", toggle.transform, Vector2.zero, new Vector2(60f, 60f), Color.white);
            Ui.Button("SaveButton", canvas, "KAYDET", new Vector2(0f, -200f), new Vector2(300f, 90f));
        });
        Host.RegisterScene("CreateGroup", () =>
        {
            RectTransform canvas = Menu();
            RectTransform panel = Ui.Image("Panel", canvas, Vector2.zero, new Vector2(900f, 600f), Plain).rectTransform;
            Image field = Ui.Image("GroupNameInput", panel, new Vector2(0f, 100f), new Vector2(600f, 80f), Color.white);
            // The text label starts empty, so the grey placeholder is the only text shown in the
            // field until something is typed.
            var input = field.gameObject.AddComponent<TMP_InputField>();
            input.textComponent = Ui.Label("Text", field.transform, string.Empty, Color.black);
            input.placeholder = Ui.Label("Placeholder", field.transform, "Grup adı", Color.gray);
            Ui.Button("CreateButton", panel, "OLUŞTUR", new Vector2(0f, -150f), new Vector2(300f, 90f));
        });
        // MyGroups and KingMyGroups build the same hierarchy, so any difference in their printed
        // output comes from the static settings Run makes before loading them.
        Host.RegisterScene("MyGroups", () => GroupsScreen());
        Host.RegisterScene("KingMyGroups", () => GroupsScreen());
        Host.RegisterScene("SignUp", () =>
        {
            // This scene has no canvas, only an orthographic camera offset to (2, 1) and a
            // SpriteRenderer named Background with no sprite set here; Run later prints that
            // object's scale and position.
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.orthographic = true;
            camera.transform.position = new Vector3(2f, 1f, -10f);
            new GameObject("Background").AddComponent<SpriteRenderer>();
        });
        // TavlaGame and GroupLobby both use LayoutJob.Build, so their hierarchies are built by the
        // same code.
        Host.RegisterScene("TavlaGame", () => LayoutJob.Build());
        Host.RegisterScene("GroupLobby", () => LayoutJob.Build());
    }

    /// <summary>A menu canvas with its background image.</summary>
    private static RectTransform Menu()
    {
        RectTransform canvas = Ui.Canvas();
        // The background is the canvas's first child, so every element created after it draws on
        // top of it.
        Ui.Image("Background", canvas, Vector2.zero, new Vector2(1920f, 1080f), Plain);
        return canvas;
    }

    /// <summary>The groups screen: a scroll view of group rows and the members overlay, attached as its usage comment shows.</summary>
    private static void GroupsScreen()
    {
        RectTransform canvas = Menu();
        RectTransform view = Ui.Image("GroupsScrollView", canvas, Vector2.zero, new Vector2(1000f, 700f), Plain).rectTransform;
        RectTransform viewport = Ui.Image("Viewport", view, Vector2.zero, new Vector2(1000f, 700f), Plain).rectTransform;
        RectTransform content = Ui.Rect("Content", viewport, Vector2.zero, new Vector2(1000f, 700f));
        Ui.Button("GroupRow", content, "Tavla Dostları", new Vector2(0f, 250f), new Vector2(900f, 100f));
        Ui.Image("InfoPanel", canvas, new Vector2(750f, 0f), new Vector2(300f, 500f), Plain);
        // The overlay covers the whole canvas and is added last, so it comes after the scroll view
        // and info panel in draw order.
        Ui.Stretch("GroupManagementOverlay", canvas).gameObject.AddComponent<GroupManagementOverlay>();
    }

    /// <summary>
    /// Always returns 0 once every scene has been shown and printed.
    /// </summary>
    public static int Run(string[] args)
    {
        // Resetting the host and deleting every PlayerPref first keeps saved preferences and
        // earlier state out of this run's output.
        Host.Reset();
        PlayerPrefs.DeleteAll();
        RegisterScenes();
        Host.LoadScene("Boot");

        Show("GameSelection");
        // MenuFrame is found in the GameSelection scene that Show just loaded. The new button is
        // added after that scene's two frames have run, and RunSeconds(1.25) then lets more than a
        // second pass before the print.
        Transform content = GameObject.Find("MenuFrame").transform;
        Ui.Button("NewGroupRow", content, "YENİ SATIR", new Vector2(0f, -250f), new Vector2(600f, 90f));
        Host.RunSeconds(1.25f);
        Print("GameSelection, a row button added at run time, a second later");
        Show("Settings");
        Show("CreateGroup");
        // IsManagement is set before each MyGroups load and is put back to false afterwards, so
        // later scenes see false.
        GroupNavigationContext.IsManagement = false;
        Show("MyGroups", "MyGroups in the Tavla view");
        GroupNavigationContext.IsManagement = true;
        Show("MyGroups", "MyGroups in the management view");
        GroupNavigationContext.IsManagement = false;
        SelectedGameContext.Select(AppGameType.King);
        Show("KingMyGroups", "KingMyGroups with King selected");
        SelectedGameContext.Select(AppGameType.Okey101);
        Show("KingMyGroups", "KingMyGroups with 101 Okey selected");
        Show("SignUp", "SignUp: a sprite background under an orthographic camera");
        // GameObject.Find returns only an active object with this name, and the SignUp builder
        // makes just one, the sprite object.
        Transform background = GameObject.Find("Background").transform;
        Console.WriteLine($"  background scale {background.localScale} at {background.position}");
        Show("TavlaGame", "TavlaGame with ads on");
        // Ads are off only for the second TavlaGame load and are back on before GroupLobby.
        AdsConfig.Enabled = false;
        Show("TavlaGame", "TavlaGame with ads off");
        AdsConfig.Enabled = true;
        Show("GroupLobby", "GroupLobby, a scene not ending in Game, with a banner area");
        return 0;
    }

    /// <summary>
    /// The print comes only after two frames have run, so it shows the scene as it stands then,
    /// including any changes made during those frames.
    /// </summary>
    private static void Show(string scene, string title = null)
    {
        SceneManager.LoadScene(scene);
        Host.RunFrames(2);
        Print(title ?? scene);
    }

    private static void Print(string title)
    {
        Console.WriteLine($"== {title}");
        // GetComponentsInChildren is called without true, so it skips inactive fitters, sprites
        // and outlines. It includes the root itself.
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            Console.Write(Host.Dump(root.transform));
            foreach (AspectRatioFitter fitter in root.GetComponentsInChildren<AspectRatioFitter>())
                Console.WriteLine($"  {fitter.name} fit {fitter.aspectMode}, aspect {fitter.aspectRatio:0.000}");
            foreach (SpriteRenderer sprite in root.GetComponentsInChildren<SpriteRenderer>())
                Console.WriteLine($"  {sprite.name} sprite {(sprite.sprite != null ? sprite.sprite.name : "none")}, shown {sprite.enabled}");
            foreach (Outline outline in root.GetComponentsInChildren<Outline>())
                Console.WriteLine($"  {outline.name} outline {(outline.enabled ? "on" : "off")} #{((Color32)outline.effectColor).r:X2}{((Color32)outline.effectColor).g:X2}{((Color32)outline.effectColor).b:X2}");
        }
        Transform banner = FindInScene("TopBannerAdSafeArea");
        var controller = UnityEngine.Object.FindFirstObjectByType<GoogleTestBannerController>();
        // The banner line appears only in scenes that hold a ResponsiveSceneLayout. The area is
        // reported removed when no transform has that name, and otherwise shown or hidden by its
        // own activeSelf.
        if (UnityEngine.Object.FindFirstObjectByType<ResponsiveSceneLayout>() != null)
            Console.WriteLine($"  banner area {(banner == null ? "removed" : banner.gameObject.activeSelf ? "shown" : "hidden")}, " +
                              $"banner controller {(controller != null ? "on " + controller.name : "none")}, loaded height {GoogleTestBannerController.LoadedBannerHeightPixels:0}");
    }

    /// <summary>
    /// Searches every root's subtree, inactive objects included, and returns the first transform
    /// with exactly this name, or null. Unlike GameObject.Find, it can reach a hidden banner area.
    /// </summary>
    private static Transform FindInScene(string name)
    {
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
        return null;
    }
}
