/*
 * Registers builders for the app's pages and loads a Boot scene first. It then loads each page in
 * turn and dumps the active scene to show where a home button appears and what tapping it leads
 * to. Every page except MainMenu gets a title and a top-left back button that loads its parent
 * scene. Show and Tap both wait 40 frames after acting, so that any delayed button setup or scene
 * load has finished before the dump.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The `home` job: HomeButtonInstaller, which the engine installs after the first scene, puts a
/// home button on the app's pages.
/// </summary>
public static class HomeJob
{
    /// <summary>The scenes as their files hold them, with the back buttons' own handlers.</summary>
    public static void RegisterScenes()
    {
        // Boot is an empty canvas. Loading it first means every page under test arrives through a
        // later scene load.
        Host.RegisterScene("Boot", () => Ui.Canvas());
        Host.RegisterScene("GameSelection", () => Ui.Label("Title", Ui.Canvas(), "OYUN SEÇ", Color.white));
        Host.RegisterScene("MainMenu", () =>
        {
            RectTransform safe = Ui.Stretch("SafeArea", Ui.Canvas());
            RectTransform row = Ui.Rect("BottomButtons", safe, new Vector2(0f, 80f), new Vector2(900f, 120f), 0.5f, 0f);
            Ui.Button("PlayButton", row, "OYNA", new Vector2(-200f, 0f), new Vector2(300f, 100f));
            Button back = Ui.Button("BackToGameSelectionButton", row, "OYUNLAR", new Vector2(200f, 0f), new Vector2(300f, 100f));
            // MainMenu's back button has its own name, BackToGameSelectionButton, and loads
            // GameSelection rather than a parent page.
            back.onClick.AddListener(() => SceneManager.LoadScene("GameSelection"));
        });
        Host.RegisterScene("MyGroups", () => BackPage("GRUPLARIM", "MainMenu"));
        // The King pages chain back from the lobby to KingMyGroups and from there to KingMainMenu.
        Host.RegisterScene("KingLobby", () => BackPage("KING LOBİ", "KingMyGroups"));
        Host.RegisterScene("KingMyGroups", () => BackPage("GRUPLARIM", "KingMainMenu"));
        Host.RegisterScene("TavlaGame", () => BackPage("TAVLA", "MainMenu"));
    }

    /// <summary>A page with a title and a "BackButton" at the top left that loads the page before it.</summary>
    private static void BackPage(string title, string backTo)
    {
        RectTransform canvas = Ui.Canvas();
        Ui.Label("Title", Ui.Rect("Header", canvas, new Vector2(0f, -60f), new Vector2(800f, 100f), 0.5f, 1f), title, Color.white);
        Button back = Ui.Button("BackButton", canvas, "GERİ", new Vector2(130f, -60f), new Vector2(200f, 90f));
        ((RectTransform)back.transform).anchorMin = ((RectTransform)back.transform).anchorMax = new Vector2(0f, 1f);
        back.onClick.AddListener(() => SceneManager.LoadScene(backTo));
    }

    public static int Run(string[] args)
    {
        Host.Reset();
        RegisterScenes();
        Host.LoadScene("Boot");

        Show("MyGroups: the home button takes the back button's place", "MyGroups");
        Tap("HomeButton");
        Print("tapped home: the back handler loads MainMenu, the player lands on");

        Show("KingLobby: the home button sits beside the back button", "KingLobby");
        // Turning the back button off shows that the home tap still loads a page when the back
        // button cannot be used.
        Host.FindButton("BackButton").interactable = false;
        Tap("HomeButton");
        Print("back button not interactable, tapped home: loaded");

        Show("MainMenu: the game-selection button is hidden, home sits top left of SafeArea", "MainMenu");
        Show("TavlaGame: not among the installer's pages, no home button", "TavlaGame");
        return 0;
    }

    private static void Show(string title, string scene)
    {
        SceneManager.LoadScene(scene);
        Host.RunFrames(40);
        Print(title);
    }

    private static void Tap(string name)
    {
        Host.Tap(Host.FindButton(name));
        Host.RunFrames(40);
    }

    private static void Print(string title)
    {
        Console.WriteLine($"== {title} \"{SceneManager.GetActiveScene().name}\"");
        // Every root of the active scene is dumped, not only the canvas, so objects placed outside
        // the canvas also appear.
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            Console.Write(Host.Dump(root.transform));
    }
}
