/*
 * Builds a canvas whose full-screen root holds a 1920x1080 content rect and a banner rect, and
 * hands both to ResponsiveSceneLayout by field name. It then prints the content's scale and the
 * tree for four screens in order: the default, the banner hidden, a wider screen with an inset
 * safe area, and 3840x2160.
 */
using System;
using BradaRo.UI;
using UnityEngine;

/// <summary>
/// The `layout` job: ResponsiveSceneLayout fits a 1920x1080 scene into the safe area, below the
/// ad banner.
/// </summary>
public static class LayoutJob
{
    /// <summary>A scene whose content is laid out by ResponsiveSceneLayout on a full-screen root.</summary>
    public static ResponsiveSceneLayout Build()
    {
        RectTransform root = Ui.Stretch("LayoutRoot", Ui.Canvas());
        RectTransform content = Ui.Rect("Content", root, Vector2.zero, new Vector2(1920f, 1080f));
        RectTransform banner = Ui.Rect("TopBannerAdSafeArea", root, Vector2.zero, Vector2.zero);
        var layout = root.gameObject.AddComponent<ResponsiveSceneLayout>();
        Host.Set(layout, "content", content);
        Host.Set(layout, "bannerArea", banner);
        return layout;
    }

    public static int Run(string[] args)
    {
        Host.Reset();
        ResponsiveSceneLayout layout = null;
        // The builder stores the layout it creates in this local; the next lines use it right
        // after LoadScene.
        Host.RegisterScene("TavlaGame", () => layout = Build());
        Host.LoadScene("TavlaGame");
        Transform root = layout.transform;
        Host.RunFrames(1);
        Print("1920x1080, banner area of 100", root);

        root.Find("TopBannerAdSafeArea").gameObject.SetActive(false);
        // ApplyLayout is called directly after hiding the banner, while the later changes are left
        // to the next frame.
        layout.ApplyLayout();
        Print("banner area hidden: the whole safe area", root);

        root.Find("TopBannerAdSafeArea").gameObject.SetActive(true);
        // The banner is shown again and its height set back to 100 before the screen changes.
        layout.SetBannerHeight(100f);
        Screen.SetResolution(2400, 1080, true);
        // The safe area leaves 120 px on each side (120 + 2160 = 2280 of 2400) and 40 px at the
        // top (1040 of 1080).
        Host.SetSafeArea(new Rect(120f, 0f, 2160f, 1040f));
        Host.RunFrames(1);
        Print("2400x1080 with a notch, laid out again on the next frame", root);

        Screen.SetResolution(3840, 2160, true);
        Host.SetSafeArea(new Rect(0f, 0f, 3840f, 2160f));
        Host.RunFrames(1);
        Print("3840x2160: never scaled up", root);
        return 0;
    }

    private static void Print(string title, Transform root)
    {
        var content = root.Find("Content");
        Console.WriteLine($"== {title}");
        Console.WriteLine($"  content scale {content.localScale.x:0.000}");
        Console.Write(Host.Dump(root));
    }
}
