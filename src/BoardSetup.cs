using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The flat board's side: puts the opening position's 30 checkers into the point boxes and lines
/// the stacks up at the 3D view's spacing, so the 3D checkers drawn over them stack as they do.
/// </summary>
public class BoardSetup : MonoBehaviour
{
    public static BoardSetup Instance { get; private set; }

    public Transform pointsParent;
    public Transform whiteBar;
    public Transform blackBar;
    public Transform whiteBearOffArea;
    public Transform blackBearOffArea;

    // The opening position: point and checker count. White moves from 24 down to 1, black the
    // other way, so black's points mirror white's (25 - point).
    private static readonly int[] OpeningPoints = { 24, 13, 8, 6 };
    private static readonly int[] OpeningCounts = { 2, 5, 3, 5 };

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        for (int i = 0; i < OpeningPoints.Length; i++)
        {
            for (int n = 0; n < OpeningCounts[i]; n++)
            {
                AddChecker(OpeningPoints[i], CheckerColor.White);
                AddChecker(25 - OpeningPoints[i], CheckerColor.Black);
            }
        }
        RefreshStackLayout();
    }

    private void AddChecker(int point, CheckerColor color)
    {
        var go = new GameObject(color + "Checker", typeof(RectTransform));
        go.transform.SetParent(pointsParent.Find("P" + point.ToString("00")), false);
        go.AddComponent<Image>().color = color == CheckerColor.White ? Color.white : Color.black;
        go.AddComponent<Checker>().checkerColor = color;
    }

    /// <summary>Lines each stack up from its box toward the board's middle.</summary>
    public void RefreshStackLayout()
    {
        foreach (Transform point in pointsParent) Stack(point);
        Stack(whiteBar);
        Stack(blackBar);
        Stack(whiteBearOffArea);
        Stack(blackBearOffArea);
    }

    private static void Stack(Transform box)
    {
        if (box == null) return;

        int count = 0;
        foreach (Transform child in box)
            if (child.GetComponent<Checker>() != null) count++;
        if (count == 0) return;

        float spacing = Board3DView.Instance.GetStackSpacingUi(count);
        // The box's parent is centred on the board, so a box above its centre stacks downward.
        float step = box.localPosition.y > 0f ? -spacing : spacing;
        int index = 0;
        foreach (Transform child in box)
            if (child.GetComponent<Checker>() != null)
                child.localPosition = new Vector3(0f, step * index++, 0f);
    }
}
