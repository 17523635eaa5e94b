/*
 * These tests load menu and game scenes built by ThemeJob, plus a bare FindFriends scene, and
 * check the sprites, colours and banner each scene ends up with. Some tests change static switches
 * such as SelectedGameContext, GroupNavigationContext.IsManagement and AdsConfig.Enabled. These
 * persist across scene loads, so tests that change them restore them in finally blocks. Open loads
 * a scene and runs two frames before anything is read.
 */
using BradaRo.Tavla;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ThemeTests : WorldTest
{
    public ThemeTests()
    {
        ThemeJob.RegisterScenes();
        // FindFriends is a canvas with a grey Background image and no sprite, and the expected
        // result is that it stays without one.
        Host.RegisterScene("FindFriends", () => Ui.Image("Background", Ui.Canvas(), Vector2.zero, new Vector2(1920f, 1080f), Color.gray));
        Host.LoadScene("Boot");
    }

    private static void Open(string scene)
    {
        SceneManager.LoadScene(scene);
        Host.RunFrames(2);
    }

    private static Image Find(string name) => GameObject.Find(name).GetComponent<Image>();

    /// <summary>
    /// When the image has no sprite this gives null, which the theories use to mean an untouched
    /// background.
    /// </summary>
    private static string SpriteOf(string name) => Find(name).sprite?.name;

    [Theory]
    [InlineData("GameSelection", "game_selection_gray")]
    [InlineData("Settings", "my_groups_gray")]
    [InlineData("CreateGroup", null)]
    [InlineData("FindFriends", null)]
    public void EachMenuSceneGetsItsBackground(string scene, string background)
    {
        Open(scene);

        Assert.Equal(background, SpriteOf("Background"));
        if (background != null)
            Assert.Equal(AspectRatioFitter.AspectMode.EnvelopeParent, Find("Background").GetComponent<AspectRatioFitter>().aspectMode);
    }

    [Fact]
    public void TheSettingsControlsKeepTheirOwnBackgroundChild()
    {
        Open("Settings");
        foreach (string control in new[] { "VolumeSlider", "SoundToggle" })
            Assert.Null(GameObject.Find(control).transform.Find("Background").GetComponent<Image>().sprite);
    }

    [Theory]
    [InlineData(AppGameType.King, "KingMainMenu")]
    [InlineData(AppGameType.Okey, "OkeyMyGroups")]
    public void KingMyGroupsFollowsTheSelectedGame(AppGameType game, string background)
    {
        SelectedGameContext.Select(game);
        Open("KingMyGroups");

        // The background follows the selected game, while the list view's colour and the info
        // panel's tint stay the same for both games.
        Assert.Equal(background, SpriteOf("Background"));
        Assert.Equal(Color.clear, Find("GroupsScrollView").color);
        Assert.Equal(new Color32(38, 3, 16, 235), (Color32)Find("InfoPanel").color);
    }

    [Fact]
    public void MyGroupsTakesTheTavlaThemeExceptInTheManagementView()
    {
        Open("MyGroups");
        Assert.Equal("TavlaGroups", SpriteOf("Background"));
        Assert.Equal("Button_WalnutTeal", SpriteOf("GroupRow"));
        // The Tavla theme also turns on the scroll view's outline.
        Assert.True(Find("GroupsScrollView").GetComponent<Outline>().enabled);

        GroupNavigationContext.IsManagement = true;
        try
        {
            Open("MyGroups");
            // In the management view, the gray sprites replace the Tavla theme.
            Assert.Equal("my_groups_gray", SpriteOf("Background"));
            Assert.Equal("panel_gray", SpriteOf("GroupsScrollView"));
            Assert.Equal("button_gray", SpriteOf("GroupRow"));
        }
        finally
        {
            GroupNavigationContext.IsManagement = false;
        }
    }

    [Fact]
    public void PickerPanelsKeepTheirSpriteWhileOverlayAndOkeyPopupKeepTheirOwnLook()
    {
        Open("GameSelection");
        Assert.Equal("panel_gray", SpriteOf("SettingsPanel"));
        Assert.Equal(Color.clear, Find("MenuFrame").color);
        // Okey101Button is left without a sprite.
        Assert.Null(SpriteOf("Okey101Button"));

        Open("MyGroups");
        Assert.Equal("GroupManagement_button_gray", SpriteOf("GroupManagementButton"));
    }

    [Fact]
    public void BannerShowsOnlyInGameScenesWithAdsOn()
    {
        Open("TavlaGame");
        GameObject banner = GameObject.Find("TopBannerAdSafeArea");
        Assert.NotNull(banner.GetComponent<GoogleTestBannerController>());
        // With ads on, the strip is 100 pixels high.
        Assert.Equal(100f, Host.ScreenRect((RectTransform)banner.transform).height, 1);

        AdsConfig.Enabled = false;
        try
        {
            Open("TavlaGame");
            // GameObject.Find skips inactive objects, so the hidden strip is reached through the
            // scene's root instead.
            Transform hidden = SceneManager.GetActiveScene().GetRootGameObjects()[0].transform.Find("LayoutRoot/TopBannerAdSafeArea");
            Assert.False(hidden.gameObject.activeSelf);
            // With no banner, Content takes the full 1080 pixels less the 40 of margins.
            Assert.Equal(1040f, Host.ScreenRect((RectTransform)hidden.parent.Find("Content")).height, 1);
        }
        finally
        {
            AdsConfig.Enabled = true;
        }

        Open("GroupLobby");
        // GroupLobby is not a game scene, so it gets no banner strip at all.
        Assert.Null(SceneManager.GetActiveScene().GetRootGameObjects()[0].transform.Find("LayoutRoot/TopBannerAdSafeArea"));
    }

    [Fact]
    public void SpriteBackgroundCoversTheOrthographicView()
    {
        Open("SignUp");
        var camera = Object.FindFirstObjectByType<Camera>();
        var background = Object.FindFirstObjectByType<SpriteRenderer>();

        Vector3 size = Vector3.Scale(background.sprite.bounds.size, background.transform.localScale);
        // The sprite covers twice the orthographic size in height, and that times the aspect in
        // width, with 0.001 of slack.
        Assert.True(size.y >= camera.orthographicSize * 2f - 0.001f);
        Assert.True(size.x >= camera.orthographicSize * 2f * camera.aspect - 0.001f);
        // The background is also centred on the camera horizontally.
        Assert.Equal(camera.transform.position.x, background.transform.position.x, 3);
    }
}
