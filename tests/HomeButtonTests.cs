/*
 * These tests drive scene loads through the test host and check where a home button appears and
 * which scenes a tap on it loads. The constructor registers the scenes, boots, and only then
 * starts recording every scene name that loads, so each test can assert the whole navigation path.
 * Open loads a scene and runs frames so layout has settled before any rect is measured.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class HomeButtonTests : WorldTest
{
    /// <summary>
    /// Boot loads before the handler is attached, so it is never recorded; the first entry is
    /// always the scene a test opens.
    /// </summary>
    private readonly List<string> loaded = new List<string>();

    public HomeButtonTests()
    {
        HomeJob.RegisterScenes();
        Host.LoadScene("Boot");
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
    }

    private static void Open(string scene)
    {
        SceneManager.LoadScene(scene);
        // Forty frames give the layout time to settle, so the rects read afterwards are final.
        Host.RunFrames(40);
    }

    private static Rect RectOf(string name) => Host.ScreenRect((RectTransform)GameObject.Find(name).transform);

    [Fact]
    public void HomeTakesTheBackButtonsPlaceAndGoesHomeThroughTheBackHandler()
    {
        Open("MyGroups");
        Button back = Host.FindButton("BackButton");

        // Compared to one decimal place: the home button occupies the back button's horizontal
        // spot.
        Assert.Equal(RectOf("BackButton").x, RectOf("HomeButton").x, 1);
        Assert.False(back.GetComponent<Image>().enabled);
        Assert.False(back.GetComponentInChildren<TMPro.TMP_Text>().enabled);

        Host.Tap(Host.FindButton("HomeButton"));
        Host.RunFrames(2);

        // In MyGroups, home goes through the back handler, so MainMenu loads before GameSelection.
        Assert.Equal(new[] { "MyGroups", "MainMenu", "GameSelection" }, loaded);
    }

    [Fact]
    public void HomeSitsBesideTheBackButtonAndGoesStraightHomeWhenBackIsLocked()
    {
        Open("KingLobby");
        Assert.True(RectOf("HomeButton").x >= RectOf("BackButton").xMax);

        // Once back is no longer interactable, home has to skip the back handler and load
        // GameSelection directly.
        Host.FindButton("BackButton").interactable = false;
        Host.Tap(Host.FindButton("HomeButton"));
        Host.RunFrames(2);

        Assert.Equal(new[] { "KingLobby", "GameSelection" }, loaded);
    }

    [Fact]
    public void MainMenuHidesItsGameSelectionButtonForAHomeButtonTopLeftAndOtherScenesGetNone()
    {
        Open("MainMenu");

        Assert.Null(GameObject.Find("BackToGameSelectionButton"));
        Transform home = GameObject.Find("SafeArea").transform.Find("HomeButton");
        Rect rect = Host.ScreenRect((RectTransform)home);
        // The home button sits 30 pixels from the screen's left and top edges.
        Assert.Equal(30f, rect.x, 1);
        Assert.Equal(Screen.height - 30f, rect.yMax, 1);

        Open("TavlaGame");
        Assert.Null(GameObject.Find("HomeButton"));
    }
}
