// Stands in for the ad service's banner: no ad is fetched; the banner "loads" on Start and fills
// the rect it sits on.
using UnityEngine;

public class GoogleTestBannerController : MonoBehaviour
{
    /// <summary>The loaded banner's height in screen pixels; 0 while none is loaded.</summary>
    public static float LoadedBannerHeightPixels { get; private set; }

    private void Start()
    {
        var corners = new Vector3[4];
        ((RectTransform)transform).GetWorldCorners(corners);
        LoadedBannerHeightPixels = corners[1].y - corners[0].y;
    }

    private void OnDestroy()
    {
        LoadedBannerHeightPixels = 0f;
    }
}
