using UnityEngine;

/// <summary>
/// The 3D board's geometry in board-local world units, worked out from the board image it is
/// drawn after: 1358x1080 pixels, with 38-pixel frames, two 603-pixel halves, a 76-pixel bar
/// between them, and felt from 39 pixels below the top to 39 above the bottom.
/// </summary>
public static class Board3DLayout
{
    private const float ImageWidth = 1358f;
    private const float ImageHeight = 1080f;
    private const float Frame = 38f;
    private const float HalfWidth = 603f;
    private const float BarRight = 717f;
    private const float PointPx = HalfWidth / 6f;
    // One point's width is one world unit, so a 0.92 checker leaves a little felt on either side
    // and TavlaPulAyarlari's board units are world units.
    private const float PixelsPerUnit = PointPx;
    private const float FeltTop = 39f;
    public const float CheckerSize = 0.92f;
    // Five checkers fill a point; more are pushed closer so the stack stays on it.
    private const float PointLength = 5f * CheckerSize;
    public const float FeltY = 0.25f;

    public static float BoardWidth => ImageWidth / PixelsPerUnit;
    public static float BoardDepth => ImageHeight / PixelsPerUnit;

    /// <summary>Pixels from the image's left edge to local x, the image's centre being 0.</summary>
    public static float X(float px) => (px - ImageWidth * 0.5f) / PixelsPerUnit;

    /// <summary>Pixels from the image's top edge to local z; the top of the image is +z.</summary>
    public static float Z(float px) => (ImageHeight * 0.5f - px) / PixelsPerUnit;

    // Points 1-12 run right to left along the bottom, 13-24 left to right along the top.
    private static int Column(int point) => point <= 12 ? 12 - point : point - 13;

    private static float ColumnCentrePx(int column) =>
        column < 6 ? Frame + (column + 0.5f) * PointPx : BarRight + (column - 5.5f) * PointPx;

    /// <summary>The felt-level centre of the first checker of a point's stack, against the frame.</summary>
    public static Vector3 PointBase(int point)
    {
        float z = Z(FeltTop) - CheckerSize * 0.5f;
        return new Vector3(X(ColumnCentrePx(Column(point))) + TavlaPulAyarlari.PointOffset(point), FeltY,
                           point <= 12 ? -z : z);
    }

    /// <summary>The distance between stacked checkers' centres, so that count of them fit a point.</summary>
    public static float StackSpacing(int count)
    {
        if (count <= 1) return CheckerSize;
        return Mathf.Min(CheckerSize, (PointLength - CheckerSize) / (count - 1));
    }

    /// <summary>"P01".."P24" for a local position on a point, else string.Empty.</summary>
    public static string PointNameAt(Vector3 local)
    {
        float px = local.x * PixelsPerUnit + ImageWidth * 0.5f;
        float fromEdge = Z(FeltTop) - Mathf.Abs(local.z);
        if (fromEdge < 0f || fromEdge > PointLength) return string.Empty;

        float inHalf;
        int column;
        if (px >= Frame && px < Frame + HalfWidth) { inHalf = px - Frame; column = 0; }
        else if (px >= BarRight && px < BarRight + HalfWidth) { inHalf = px - BarRight; column = 6; }
        else return string.Empty;

        column += Mathf.FloorToInt(inHalf / PointPx);
        int point = local.z < 0f ? 12 - column : column + 13;
        return "P" + point.ToString("00");
    }

    /// <summary>
    /// The rotation that turns the die mesh's face value up. The mesh carries 1 on +y, 2 on +z,
    /// 3 on +x, and each opposite face adds to 7.
    /// </summary>
    public static Quaternion FaceUp(int value)
    {
        switch (value)
        {
            case 2: return Quaternion.Euler(-90f, 0f, 0f);
            case 3: return Quaternion.Euler(0f, 0f, 90f);
            case 4: return Quaternion.Euler(0f, 0f, -90f);
            case 5: return Quaternion.Euler(90f, 0f, 0f);
            case 6: return Quaternion.Euler(180f, 0f, 0f);
            default: return Quaternion.identity;
        }
    }
}
