/*
 * These tests build the responsive layout in the TavlaGame scene and check how it fits Content
 * into the screen's safe area. The checks cover the margins, the top banner strip, and relayout
 * after the resolution changes. The centre values assume a 1920 by 1080 screen.
 */
using BradaRo.UI;
using UnityEngine;
using Xunit;

public class LayoutTests : WorldTest
{
    private ResponsiveSceneLayout layout;
    private readonly RectTransform content;
    private readonly GameObject banner;

    public LayoutTests()
    {
        Host.RegisterScene("TavlaGame", () => layout = LayoutJob.Build());
        Host.LoadScene("TavlaGame");
        Host.RunFrames(1);
        content = (RectTransform)layout.transform.Find("Content");
        banner = layout.transform.Find("TopBannerAdSafeArea").gameObject;
    }

    [Fact]
    public void ContentIsScaledDownIntoTheSafeAreaLessMarginsAndCentred()
    {
        banner.SetActive(false);
        layout.ApplyLayout();

        Rect r = Host.ScreenRect(content);
        // A margin of 20 above and below leaves 1040 of 1080 pixels, so the scale is about 0.963.
        Assert.Equal((1080f - 40f) / 1080f, content.localScale.x, 3);
        Assert.Equal(960f, r.center.x, 1);
        Assert.Equal(540f, r.center.y, 1);

        Screen.SetResolution(3840, 2160, true);
        Host.RunFrames(1);
        // With a 2160-pixel-high screen there is room enough, and the scale stays capped at 1
        // instead of growing.
        Assert.Equal(1f, content.localScale.x);
    }

    [Fact]
    public void BannerStripPushesTheContentBelowIt()
    {
        layout.SetBannerHeight(100f);

        Rect strip = Host.ScreenRect((RectTransform)banner.transform);
        Assert.Equal(1080f - 100f, strip.y, 1);
        Assert.Equal(100f, strip.height, 1);
        // Content ends at least the 20-pixel margin below the banner strip, with 0.01 of slack.
        Assert.True(Host.ScreenRect(content).yMax <= strip.y - 20f + 0.01f);
    }

    [Fact]
    public void NewResolutionIsLaidOutAgainOnTheNextUpdate()
    {
        Screen.SetResolution(2400, 1080, true);
        Host.SetSafeArea(new Rect(120f, 0f, 2160f, 1040f));
        Host.RunFrames(1);

        Rect r = Host.ScreenRect(content);
        Assert.Equal(120f + 2160f / 2f, r.center.x, 1);
        // The top limit is the safe area's 1040 less the 100-pixel banner and the 20-pixel margin;
        // Content is centred in the safe area's width.
        Assert.True(r.yMax <= 1040f - 100f - 20f + 0.01f);
    }
}
