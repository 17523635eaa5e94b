/*
 * Draws the Canvas backgammon board again in 3D. It mirrors the same checkers and dice and keeps
 * the UI boxes lined up with what the camera shows. Each LateUpdate runs three steps in order.
 * SyncLayout aims a top-down camera with an off-centre projection so the board fills boardPanel,
 * measures uiPerWorld, and moves the 24 point boxes onto their projected bases. SyncCheckers maps
 * each UI Checker's screen position onto a world plane, hides the UI graphic and smooths a 3D
 * copy. SyncDice swaps the two dice images for 3D dice that are thrown when the roll serial
 * changes. uiPerWorld stays zero until a layout succeeds, so the public queries call EnsureLayout
 * first; dice placement reads checkerVisuals.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 3B tavla görünümü: mevcut Canvas arayüz mantığına dokunmadan aynı pulları
/// ve zarları 3B olarak çizer ve UI kutularını kamerayla birebir hizalar.
/// </summary>
[DefaultExecutionOrder(500)]
public sealed class Board3DView : MonoBehaviour
{
    /// <summary>
    /// SyncLayout rewrites this camera's position, rotation and projection matrix every frame.
    /// OnDisable hands the projection back to Unity.
    /// </summary>
    [Header("3B nesneler")]
    [SerializeField] private Camera viewCamera;
    [SerializeField] private Transform board;
    [SerializeField] private Mesh checkerMesh;
    /// <summary>
    /// Each new checker gets these arrays as its sharedMaterials. ApplyLook only replaces the black
    /// array when it has at least two entries: index 0 gets the dome texture and index 1 the side
    /// colour.
    /// </summary>
    [SerializeField] private Material[] whiteCheckerMaterials;
    [SerializeField] private Material[] blackCheckerMaterials;
    [SerializeField] private Mesh dieMesh;
    [SerializeField] private Material dieMaterial;

    [Header("Arayüz bağlantıları")]
    [Tooltip("3B tahtanın ekranda sığdırılacağı alan.")]
    [SerializeField] private RectTransform boardPanel;
    [Tooltip("Beyaz oyuncu için 180° dönen arayüz kökü.")]
    [SerializeField] private RectTransform uiBoardRoot;
    /// <summary>
    /// Children named P01..P24 are found by name and moved by SyncLayout. Classify treats a checker
    /// whose parent's parent is this transform as sitting on a point.
    /// </summary>
    [SerializeField] private RectTransform pointsParent;
    [Tooltip("Tahtanın sağına, dışına alt alta dizilen düğmeler (üstte Onay).")]
    [SerializeField] private RectTransform acceptButton;
    [SerializeField] private RectTransform undoButton;

    [Header("Ayarlar")]
    [SerializeField, Range(0.8f, 1f)] private float fit = 0.97f;
    // Sürüklenen veya hareket eden pul yaslanmış yığınların üstünden geçecek kadar kalkmalı.
    [Tooltip("Sürüklenen veya hareket eden pulun çuhadan yüksekliği. Yaslanmış yığınların üstünden geçecek kadar olmalı.")]
    [SerializeField] private float dragLift = 1.15f;
    /// <summary>
    /// Exponential rate for lowering checkers and slerping their tilt. Rising uses a fixed faster
    /// rate.
    /// </summary>
    [SerializeField] private float settleSpeed = 16f;
    [Tooltip("Zarın atılıp sekerek durmasına kadar geçen süre (saniye).")]
    [SerializeField] private float diceThrowDuration = 0.72f;
    [Tooltip("Zarın elden çıktığı yükseklik.")]
    [SerializeField] private float diceThrowHeight = 1.3f;

    /// <summary>
    /// Values stored in CheckerVisual.kind by Classify. They choose the plane height and whether
    /// leaning applies.
    /// </summary>
    private const int KindPoint = 0;
    private const int KindBar = 1;
    private const int KindBearOff = 2;
    private const int KindFloating = 3;
    /// <summary>
    /// Speed in world units per second across the felt that counts as moving. The hold time keeps
    /// the moving flag (and the lift) for 0.06 s after the speed drops.
    /// </summary>
    private const float MovingSpeed = 0.8f;
    private const float MovingHoldSeconds = 0.06f;
    /// <summary>
    /// Scale applied to both side buttons in Start; ScreenSize picks it up through lossyScale.
    /// </summary>
    private const float SideButtonScale = 1.2f;

    /// <summary>
    /// Keyed by the UI Checker component. An entry is created the first frame a checker is found
    /// and removed after a frame in which it is not found.
    /// </summary>
    private readonly Dictionary<Checker, CheckerVisual> checkerVisuals = new Dictionary<Checker, CheckerVisual>();
    /// <summary>
    /// Collects keys to remove, because the dictionary cannot be changed while it is being
    /// iterated.
    /// </summary>
    private readonly List<Checker> removeBuffer = new List<Checker>();
    private readonly List<DieVisual> dice = new List<DieVisual>();
    private readonly Vector3[] corners = new Vector3[4];
    /// <summary>
    /// Indexed by point number 1..24; slot 0 is never filled.
    /// </summary>
    private readonly RectTransform[] pointRects = new RectTransform[25];

    private Transform checkerRoot;
    private Transform diceRoot;
    /// <summary>
    /// Set on the first SyncDice even when dieMesh is missing, so dice collection is tried only
    /// once.
    /// </summary>
    private bool diceCollected;
    /// <summary>
    /// -1 means no serial has been seen yet, so the first frame never counts as a new throw.
    /// </summary>
    private int lastDiceRollSerial = -1;
    /// <summary>
    /// UI units of pointsParent per world unit on the felt. Zero means no layout has succeeded yet.
    /// </summary>
    private float uiPerWorld;
    /// <summary>
    /// Stays null until CreateBrandMarks succeeds. It also stops the badges being made twice.
    /// </summary>
    private Transform[] brandMarks;

    /// <summary>
    /// Set on enable and cleared on disable only while it still points to this component.
    /// </summary>
    public static Board3DView Instance { get; private set; }

    private static float StackAlignOvershoot => TavlaPulAyarlari.StackOvershoot;

    /// <summary>
    /// World height of the board origin, or 0 without a board. All checker and dice planes are
    /// measured from it.
    /// </summary>
    private float BoardY => board != null ? board.position.y : 0f;

    private void OnEnable()
    {
        Instance = this;
    }

    private void OnDisable()
    {
        if (Instance == this) Instance = null;
        // Hands the projection back to Unity, because SyncLayout replaced it with a custom
        // off-centre matrix.
        if (viewCamera != null) viewCamera.ResetProjectionMatrix();
    }

    private void Start()
    {
        // The badges must exist before the first layout so SyncLayout can rotate them.
        // EnsureLayout runs last so uiPerWorld is ready for other scripts' queries.
        ApplyLook();
        CreateBrandMarks();
        EnlargeSideButtons();
        EnsureLayout();
    }

    private void ApplyLook()
    {
        // Tahta çuhasını ve siyah pulun dokusunu etkin tertip ile değiştir.
        var feltTexture = GameLooks.TavlaTexture("board");
        // renderer.materials hands back per-renderer copies. Only the first two get the felt
        // texture, and the array must be assigned back to take effect.
        if (feltTexture != null && board != null && board.TryGetComponent(out MeshRenderer boardRenderer))
        {
            var materials = boardRenderer.materials;
            for (int i = 0; i < materials.Length && i < 2; i++)
                materials[i].mainTexture = feltTexture;
            boardRenderer.materials = materials;
        }

        var checkerTexture = GameLooks.TavlaTexture("checker_dark");
        if (checkerTexture != null && blackCheckerMaterials != null && blackCheckerMaterials.Length >= 2)
        {
            // New materials are built from the originals, so the serialized assets stay unchanged.
            // Checkers created later pick up the replaced array.
            var dome = new Material(blackCheckerMaterials[0]) { mainTexture = checkerTexture };
            var side = new Material(blackCheckerMaterials[1]);
            side.SetColor("_BaseColor", GameLooks.CurrentTavla.darkCheckerSide);
            blackCheckerMaterials = new[] { dome, side };
        }
    }

    private void EnlargeSideButtons()
    {
        if (acceptButton != null)
            acceptButton.localScale = new Vector3(SideButtonScale, SideButtonScale, 1f);
        if (undoButton != null)
            undoButton.localScale = new Vector3(SideButtonScale, SideButtonScale, 1f);
    }

    // Tahtanın iki yarısının ortasına birer logo rozeti yerleştirir.
    private void CreateBrandMarks()
    {
        // Needs the board, and returns early once the badges exist.
        if (board == null || brandMarks != null) return;

        // Without this resource no badges are made and brandMarks stays null.
        var brandMaterial = Resources.Load<Material>("Brand/Board3D_Brand");
        if (brandMaterial == null) return;

        // Each value goes through Board3DLayout.X to give one badge's local x.
        var offsets = new[] { 339.5f, 1018.5f };

        brandMarks = new Transform[offsets.Length];
        for (int i = 0; i < offsets.Length; i++)
        {
            GameObject badge = GameObject.CreatePrimitive(PrimitiveType.Quad);
            badge.name = "Brand Mark";
            var badgeCollider = badge.GetComponent<Collider>();
            // The primitive's collider is destroyed; only the mesh and renderer are kept for
            // drawing.
            if (badgeCollider != null) Destroy(badgeCollider);

            // Shares the board's layer, so the same camera culling mask shows it.
            badge.layer = board.gameObject.layer;
            badge.transform.SetParent(board, false);
            badge.transform.localPosition = new Vector3(Board3DLayout.X(offsets[i]), 0.254f, 0f);
            // A 90° turn about x lays the quad flat, facing up. SyncLayout overwrites this each
            // frame to add the 180° turn when the UI is reversed.
            badge.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            badge.transform.localScale = new Vector3(1.35f, 1.5f, 1f);

            MeshRenderer badgeRenderer = badge.GetComponent<MeshRenderer>();
            badgeRenderer.sharedMaterial = brandMaterial;

            // Tertip bir rozet tonu tanımlıyorsa rozet kendi malzemesiyle renklendirilir.
            Color32 brandTint = GameLooks.CurrentTavla.brandTint;
            // An alpha of 0 means no tint, and the shared resource material is kept. Otherwise
            // both badges use the one cached tinted material.
            if (brandTint.a > 0) badgeRenderer.material = BrandMaterial(brandMaterial, brandTint);
            badgeRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            brandMarks[i] = badge.transform;
        }
    }

    /// <summary>
    /// A single tinted copy, built on first use and shared by every badge.
    /// </summary>
    private Material tintedBrand;

    private Material BrandMaterial(Material source, Color32 tint)
    {
        if (tintedBrand != null) return tintedBrand;

        tintedBrand = new Material(source);
        var texture = GameLooks.TavlaTexture("brand");
        if (texture != null) tintedBrand.mainTexture = texture;
        // Tertibin kendi dokusu varsa ton uygulanır, yoksa renk beyaz bırakılır.
        tintedBrand.SetColor("_BaseColor", texture != null ? (Color)tint : Color.white);

        // Parlak yansıma logoyu silikleştirmesin diye pürüzsüzlük sıfırlanır.
        tintedBrand.SetFloat("_Smoothness", 0f);
        return tintedBrand;
    }

    /// <summary>
    /// When layout fails (missing references, zero-size screen or a panel under 8 px), checkers and
    /// dice keep their last pose that frame.
    /// </summary>
    private void LateUpdate()
    {
        if (!SyncLayout()) return;
        SyncCheckers();
        SyncDice();
    }

    /// <summary>UI birimine çevrilmiş pul çapı.</summary>
    public float GetCheckerUiSize()
    {
        // Returns 0 while no layout is possible, because uiPerWorld is still zero.
        EnsureLayout();
        return Board3DLayout.CheckerSize * uiPerWorld;
    }

    /// <summary>Dikey yığılma aralığı (3B'nin gerçek adımı, UI birimine çevrilmiş).</summary>
    public float GetStackSpacingUi(int count)
    {
        EnsureLayout();
        // The world step returned by Board3DLayout.StackSpacing for this count, converted with the
        // current UI-per-world scale.
        return Board3DLayout.StackSpacing(count) * uiPerWorld;
    }

    /// <summary>
    /// Verilen ekran noktasının 3B tahta düzlemindeki nokta adı; yerleşim hazır değilse string.Empty.
    /// </summary>
    public string GetPointNameAtScreen(Vector3 screenPosition)
    {
        // Picking is geometric, with no physics raycast. The ray from the camera is cut at the
        // felt plane.
        if (!EnsureLayout()) return string.Empty;

        // The board's pick plane is always the felt surface at BoardY + FeltY, the same height the
        // checkers use for KindPoint.
        Vector3 world = ScreenToPlane(screenPosition, BoardY + Board3DLayout.FeltY);
        // The hit is turned into board-local space first, so a board turned 180° still maps to the
        // right point.
        return Board3DLayout.PointNameAt(board.InverseTransformPoint(world));
    }

    private bool EnsureLayout()
    {
        // Once any layout has succeeded this returns true right away. A later SyncLayout failure
        // does not reset it.
        if (uiPerWorld > 0f) return true;

        // Forces canvas layout so the panel corners are current when called before the canvas has
        // laid itself out, for example from Start.
        Canvas.ForceUpdateCanvases();
        return SyncLayout();
    }

    // ------------------------------------------------------------------
    // Yerleşim: kamerayı tahta panele sığacak şekilde kur, ardından her
    // noktanın UI kutusunu 3B taban noktasının ekran izdüşümüne taşı.
    // ------------------------------------------------------------------
    private bool SyncLayout()
    {
        if (viewCamera == null || board == null || boardPanel == null || pointsParent == null)
            return false;
        if (Screen.width <= 0 || Screen.height <= 0)
            return false;

        // Arayüz kökü 180° dönmüşse 3B tahta da çevrilir.
        bool uiReversed = uiBoardRoot != null &&
                          Mathf.Abs(Mathf.DeltaAngle(uiBoardRoot.localEulerAngles.z, 180f)) < 1f;
        // Set every frame, so flipping uiBoardRoot at runtime turns the board on the next
        // LateUpdate.
        board.localRotation = uiReversed ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;

        if (brandMarks != null)
        {
            // The right-hand quaternion acts first: the quad is laid flat, then given the optional
            // 180° yaw.
            var markRotation = (uiReversed ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity) * Quaternion.Euler(90f, 0f, 0f);
            foreach (Transform badge in brandMarks) badge.localRotation = markRotation;
        }

        boardPanel.GetWorldCorners(corners); // 0:sol-alt 1:sol-üst 2:sağ-üst 3:sağ-alt
        // corners[0] is bottom-left and corners[2] is top-right, so width and height are in screen
        // pixels.
        float width = corners[2].x - corners[0].x;

        // Yüklü bir reklam bandı varsa panelin üstü bandın altına çekilir.
        float bannerHeight = GoogleTestBannerController.LoadedBannerHeightPixels;
        // The top is only lowered, never raised. A banner shorter than the gap above the panel
        // changes nothing.
        float displayTop = bannerHeight > 0f
            ? Mathf.Min(corners[2].y, Screen.height - bannerHeight)
            : corners[2].y;
        // When the top had to be lowered, 0.36 world units are taken off the depth used for
        // fitting. The centre then moves up by half of that in pixels, trading a slightly larger
        // board for a top edge that can leave the visible area.
        bool mustKeepTop = displayTop < corners[2].y - 0.5f;
        float reachAdjust = mustKeepTop ? 0.36f : 0f;

        float height = displayTop - corners[0].y;
        if (width < 8f || height < 8f) return false;

        // The tighter axis wins. For example, if width/BoardWidth is 50 and height/(depth-adjust)
        // is 40, the scale is 40*0.97 = 38.8 px per world unit.
        float screenPerWorld = Mathf.Min(width / Board3DLayout.BoardWidth,
                                         height / (Board3DLayout.BoardDepth - reachAdjust)) * fit;
        float vizWidth = Board3DLayout.BoardWidth * screenPerWorld;
        // Half the width trimmed by fit. For vizWidth 970 and fit 0.97 that is 970*0.0309*0.5,
        // about 15 px. With side buttons the board sits at the panel's left plus this margin,
        // leaving room on the right.
        float uiOffset = vizWidth * (1f / fit - 1f) * 0.5f;

        bool sideButtons = acceptButton != null || undoButton != null;
        Vector2 screenCenter = new Vector2(
            sideButtons ? corners[0].x + uiOffset + vizWidth * 0.5f
                        : (corners[0].x + corners[2].x) * 0.5f,
            (corners[0].y + displayTop) * 0.5f + reachAdjust * screenPerWorld * 0.5f);
        float halfAngle = viewCamera.fieldOfView * 0.5f * Mathf.Deg2Rad;
        // The camera height is chosen so that one world unit on the felt plane spans
        // screenPerWorld screen pixels. Half the screen height equals camHeight * tan(halfFov) *
        // screenPerWorld, so the vertical field of view and this scale fix the height together.
        float camHeight = Screen.height * 0.5f / (screenPerWorld * Mathf.Tan(halfAngle));

        Vector3 planeCenter = board.position + Vector3.up * Board3DLayout.FeltY;
        // Looks straight down, so the felt centre lies on the view axis. Without the projection
        // shift below it would land at screen centre.
        viewCamera.transform.SetPositionAndRotation(
            planeCenter + Vector3.up * camHeight,
            Quaternion.Euler(90f, 0f, 0f));

        // Built from Screen.width and Screen.height, so it follows resolution changes on every
        // call.
        Matrix4x4 projection = Matrix4x4.Perspective(viewCamera.fieldOfView,
            (float)Screen.width / Screen.height, viewCamera.nearClipPlane, viewCamera.farClipPlane);
        // Shifts the image so the felt centre lands at screenCenter. Example: width 1920 and
        // screenCenter.x 1060 give -(100)/960, about -0.104, moving it 100 px right.
        projection[0, 2] = -(screenCenter.x - Screen.width * 0.5f) / (Screen.width * 0.5f);
        projection[1, 2] = -(screenCenter.y - Screen.height * 0.5f) / (Screen.height * 0.5f);
        viewCamera.projectionMatrix = projection;

        // Gerçek ölçek, bir birimlik çuha aralığının UI'daki izdüşümünden ölçülür.
        Vector2 o1 = WorldToPointsLocal(board.TransformPoint(new Vector3(0f, Board3DLayout.FeltY, 0f)));
        Vector2 o2 = WorldToPointsLocal(board.TransformPoint(new Vector3(1f, Board3DLayout.FeltY, 0f)));
        float gainLocal = Vector2.Distance(o1, o2);
        if (gainLocal <= 0.0001f) return false;

        // Counts as changed only beyond 0.05% relative, so float noise does not trigger a stack
        // refresh every frame.
        bool gainChanged = Mathf.Abs(gainLocal - uiPerWorld) > gainLocal * 5e-4f;
        uiPerWorld = gainLocal;

        // Boxes are only written when they differ from the target by more than 0.02 UI units. A
        // frame with no movement rewrites nothing.
        for (int point = 1; point <= 24; point++)
        {
            RectTransform target = GetPointRect(point);
            if (target == null) continue;

            Vector2 want = WorldToPointsLocal(board.TransformPoint(Board3DLayout.PointBase(point)));
            Vector3 localPosition = target.localPosition;
            if ((new Vector2(localPosition.x, localPosition.y) - want).sqrMagnitude > 0.0004f)
            {
                target.localPosition = new Vector3(want.x, want.y, localPosition.z);
                gainChanged = true;
            }
        }

        // Ölçek ya da kutu konumları değişince yığın dizilişi yenilenir.
        if (gainChanged && BoardSetup.Instance != null)
            BoardSetup.Instance.RefreshStackLayout();

        // Uses the computed board centre. With side buttons this differs from the panel centre.
        AlignCentreColumn(screenCenter.x);
        PlaceSideButtons(screenCenter.y);
        return true;
    }

    // Bar ve toplama alanları tahtanın orta sütununa hizalanır.
    private void AlignCentreColumn(float centreScreenX)
    {
        // BoardSetup.Instance supplies the two bar transforms and the two bear-off transforms.
        // Without it nothing is aligned.
        BoardSetup setup = BoardSetup.Instance;
        if (setup == null) return;

        AlignScreenX(setup.whiteBar, centreScreenX);
        AlignScreenX(setup.blackBar, centreScreenX);
        AlignScreenX(setup.whiteBearOffArea, centreScreenX);
        AlignScreenX(setup.blackBearOffArea, centreScreenX);
    }

    private static void AlignScreenX(Transform target, float screenX)
    {
        // Needs a RectTransform parent for the conversion. target.position is compared as screen
        // pixels.
        if (target == null || !(target.parent is RectTransform parent)) return;

        Vector3 world = target.position;
        // Within 0.05 px nothing is written, which keeps the transform steady from frame to frame.
        if (Mathf.Abs(world.x - screenX) < 0.05f) return;

        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                parent, new Vector2(screenX, world.y), null, out Vector2 local))
            target.localPosition = new Vector3(local.x, local.y, target.localPosition.z);
    }

    // Onay ve geri al düğmeleri tahtanın sağ kenarının dışına, alt alta (üstte onay) dizilir.
    private void PlaceSideButtons(float centreScreenY)
    {
        if (acceptButton == null && undoButton == null) return;

        // The point half a board width to the right of the board origin, at the bar height of
        // 0.62. Its screen x is the board's right edge.
        Vector3 boardRight = viewCamera.WorldToScreenPoint(
            board.position + new Vector3(Board3DLayout.BoardWidth * 0.5f, 0.62f, 0f));
        float acceptWidth = ScreenSize(acceptButton, out float acceptHeight);
        float undoWidth = ScreenSize(undoButton, out float undoHeight);
        float buttonWidth = Mathf.Max(acceptWidth, undoWidth);
        // The gap is 8% of the taller button. Accept sits above centreScreenY and undo below it.
        // For example, with both buttons 100 px tall the gap is 8, and accept's centre is at
        // centre+4+50.
        float gap = Mathf.Max(acceptHeight, undoHeight) * 0.08f;
        float buttonX = boardRight.x + buttonWidth * 0.5f + gap;

        SetScreenPosition(acceptButton,
            new Vector2(buttonX, centreScreenY + gap * 0.5f + acceptHeight * 0.5f));
        SetScreenPosition(undoButton,
            new Vector2(buttonX, centreScreenY - gap * 0.5f - undoHeight * 0.5f));
    }

    /// <summary>
    /// Returns on-screen width and height, including lossyScale and therefore SideButtonScale. A
    /// null rect gives 0 for both.
    /// </summary>
    private static float ScreenSize(RectTransform rect, out float height)
    {
        height = 0f;
        if (rect == null) return 0f;

        Vector3 scale = rect.lossyScale;
        height = rect.rect.height * Mathf.Abs(scale.y);
        return rect.rect.width * Mathf.Abs(scale.x);
    }

    private static void SetScreenPosition(RectTransform rect, Vector2 screen)
    {
        if (rect == null || !(rect.parent is RectTransform parent)) return;

        Vector3 world = rect.position;
        // Skips moves under 0.1 px to avoid rewriting every frame.
        if ((new Vector2(world.x, world.y) - screen).sqrMagnitude < 0.01f) return;

        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screen, null, out Vector2 local))
            rect.localPosition = new Vector3(local.x, local.y, rect.localPosition.z);
    }

    private RectTransform GetPointRect(int point)
    {
        // The lookup is cached. A point with no child named like P07 stays null and is searched
        // again on each call.
        if (pointRects[point] == null)
        {
            Transform child = pointsParent.Find("P" + point.ToString("00"));
            pointRects[point] = child as RectTransform;
        }
        return pointRects[point];
    }

    private Vector2 WorldToPointsLocal(Vector3 world)
    {
        Vector3 screen = viewCamera.WorldToScreenPoint(world);
        // The result flag is ignored; the local point is returned as written by the call.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(pointsParent, screen, null, out Vector2 local);
        return local;
    }

    private Vector3 ScreenToPlane(Vector3 screenPosition, float worldY)
    {
        Ray ray = viewCamera.ScreenPointToRay(new Vector3(screenPosition.x, screenPosition.y, 0f));
        // A ray parallel to the plane has no crossing, so the ray origin is returned at the
        // requested height.
        if (Mathf.Abs(ray.direction.y) < 0.0001f)
            return new Vector3(ray.origin.x, worldY, ray.origin.z);

        // Example: origin y 20, direction y -1, plane at 0.2 gives t 19.8, the distance along the
        // ray to the plane.
        float t = (worldY - ray.origin.y) / ray.direction.y;
        return ray.origin + ray.direction * t;
    }

    // ------------------------------------------------------------------
    // Pullar
    // ------------------------------------------------------------------
    private void SyncCheckers()
    {
        // Without a checker mesh nothing is drawn, and UI checkers keep their own graphics.
        if (checkerMesh == null) return;

        // Every visual is unmarked first. Checkers not found this frame stay unmarked and are
        // removed below.
        foreach (var visual in checkerVisuals.Values) visual.used = false;

        // Searched every frame. Inactive checkers are not returned, so their visuals are removed.
        Checker[] checkers = FindObjectsByType<Checker>(FindObjectsSortMode.None);
        float now = Time.unscaledTime;
        float dt = Time.unscaledDeltaTime;
        float checkerSize = Board3DLayout.CheckerSize * uiPerWorld;

        foreach (var checker in checkers)
        {
            if (!checkerVisuals.TryGetValue(checker, out CheckerVisual visual))
            {
                visual = CreateCheckerVisual(checker);
                checkerVisuals[checker] = visual;
            }

            visual.used = true;
            // Alpha 0 hides the UI checker but keeps its RectTransform, so it still takes input
            // and layout.
            if (visual.graphic != null) visual.graphic.canvasRenderer.SetAlpha(0f);
            // Sizes the UI box to the 3D checker's on-screen diameter, with a 0.05 unit tolerance.
            if (visual.rect != null && Mathf.Abs(visual.rect.sizeDelta.x - checkerSize) > 0.05f)
                visual.rect.sizeDelta = new Vector2(checkerSize, checkerSize);

            Transform parent = checker.transform.parent;
            visual.kind = Classify(parent);
            // Position in its stack counting only Checker siblings; 0 is the bottom.
            visual.index = CheckerSiblingIndex(checker.transform);

            // Heights above the board origin. Bear-off checkers rise 0.2 per stack index. A
            // checker with no recognised parent is drawn lifted, as if dragged.
            float lift = visual.kind switch
            {
                KindPoint => Board3DLayout.FeltY,
                KindBar => 0.62f,
                KindBearOff => 0.62f + visual.index * 0.2f,
                _ => Board3DLayout.FeltY + dragLift
            };

            // Speed is measured on the felt plane. Example: 0.02 units in 1/60 s is 1.2 u/s, above
            // 0.8, so the checker counts as moving.
            Vector3 feltPosition = ScreenToPlane(checker.transform.position, BoardY + Board3DLayout.FeltY);
            if (visual.hasLastFeltPosition && dt > 0f &&
                (feltPosition - visual.lastFeltPosition).magnitude / dt > MovingSpeed)
            {
                visual.lastMoveTime = now;
            }

            visual.lastFeltPosition = feltPosition;
            visual.hasLastFeltPosition = true;
            // A moving checker is lifted to the drag height, which keeps it above stacks it
            // crosses.
            visual.moving = visual.kind == KindFloating || now - visual.lastMoveTime < MovingHoldSeconds;

            if (visual.moving) lift = Mathf.Max(lift, Board3DLayout.FeltY + dragLift);

            visual.planeY = BoardY + lift;
            visual.screenPosition = visual.checker.transform.position;
            // Where the UI checker's screen point meets its own plane. This becomes the anchor for
            // leaning and dice clearance.
            visual.basePosition = ScreenToPlane(visual.checker.transform.position, visual.planeY);

            // The x offset from the stack centre is flipped in sign and scaled by the overshoot
            // factor. Example: centre 2, base 2.3, factor 0.5 gives 2 + (-0.3*0.5) = 1.85.
            if (visual.kind == KindPoint && !visual.moving && parent != null)
            {
                Vector3 stackCenter = board.InverseTransformPoint(ScreenToPlane(parent.position, visual.planeY));
                Vector3 localBase = board.InverseTransformPoint(visual.basePosition);
                localBase.x = stackCenter.x + (stackCenter.x - localBase.x) * StackAlignOvershoot;
                visual.basePosition = board.TransformPoint(localBase);
            }
        }

        // Frame-rate independent smoothing factors. Example: dt 1/60 and speed 16 give 1 -
        // e^-0.267, about 0.23 per frame.
        float heightBlend = 1f - Mathf.Exp(-dt * settleSpeed);
        float settleLift = 1f - Mathf.Exp(-dt * 60f);
        float settleAngle = 1f - Mathf.Exp(-dt * 26f);
        Quaternion boardRotation = board.rotation;

        foreach (var pair in checkerVisuals)
        {
            CheckerVisual visual = pair.Value;
            // Not seen this frame, or the Checker was destroyed (Unity null). Either way the
            // visual is queued for removal.
            if (!visual.used || visual.checker == null)
            {
                removeBuffer.Add(pair.Key);
                continue;
            }

            // Alttaki pulla arası kısaysa pul ona doğru yaslanır.
            float angle = 0f;
            Vector3 axis = Vector3.right;
            // Leaning applies only to resting checkers on a point or the bar, never to the bottom
            // one of a stack.
            if (!visual.moving && (visual.kind == KindPoint || visual.kind == KindBar))
            {
                if (visual.index > 0)
                {
                    Checker lower = PreviousSiblingChecker(visual.checker.transform);
                    if (lower != null && checkerVisuals.TryGetValue(lower, out CheckerVisual lowerVisual) && lowerVisual.used)
                    {
                        Vector3 toLower = visual.basePosition - lowerVisual.basePosition;
                        toLower.y = 0f;
                        float plateGap = toLower.magnitude;
                        // Under 0.02 the checkers are treated as stacked flat, and at 0.9062 or
                        // more they are apart. Example: a gap of 0.5 gives atan2(0.2, 0.5) =
                        // 21.8°, under the 58° cap.
                        if (plateGap > 0.02f && plateGap < 0.9062f)
                        {
                            angle = Mathf.Min(58f, Mathf.Atan2(0.2f, plateGap) * Mathf.Rad2Deg);
                            // The axis is horizontal and at right angles to the direction toward
                            // the lower checker, so the tilt leans along that direction.
                            axis = Vector3.Cross(Vector3.up, toLower / plateGap);
                        }
                    }
                }
            }

            Quaternion targetRotation = Quaternion.AngleAxis(angle, axis) * boardRotation * Quaternion.Euler(0f, visual.yaw, 0f);
            // Raised so the tilted disc clears the one below. At 21.8° that is 0.46*0.371, about
            // 0.17 units.
            float targetY = visual.planeY + 0.46f * Mathf.Sin(angle * Mathf.Deg2Rad);
            // The first frame snaps to the target, so new visuals do not glide in from the origin.
            if (!visual.placed)
            {
                visual.y = targetY;
                visual.transform.rotation = targetRotation;
                visual.placed = true;
            }
            else
            {
                // Rising uses the fast rate of 60 and lowering uses settleSpeed, so a checker
                // lifts quickly and settles gently.
                visual.y = Mathf.Lerp(visual.y, targetY, targetY > visual.y ? settleLift : heightBlend);
                visual.transform.rotation = Quaternion.Slerp(visual.transform.rotation, targetRotation, heightBlend);
            }

            // Dragged checkers follow the pointer exactly; all others ease toward their screen
            // position at rate 26.
            visual.shownScreenPosition = visual.hasShownScreenPosition && visual.kind != KindFloating
                ? Vector2.Lerp(visual.shownScreenPosition, visual.screenPosition, settleAngle)
                : visual.screenPosition;
            visual.hasShownScreenPosition = true;

            // Projected at the smoothed height, so the checker stays under the same screen point
            // as it rises or falls.
            Vector3 planePosition = ScreenToPlane(visual.shownScreenPosition, visual.y);
            visual.transform.position = new Vector3(planePosition.x, visual.y, planePosition.z);
        }

        // Removal happens after iteration. The 3D object is destroyed only when it still exists.
        foreach (var checker in removeBuffer)
        {
            if (checkerVisuals.TryGetValue(checker, out CheckerVisual visual) && visual.transform != null)
                Destroy(visual.transform.gameObject);
            checkerVisuals.Remove(checker);
        }
        removeBuffer.Clear();
    }

    private CheckerVisual CreateCheckerVisual(Checker checker)
    {
        // Created once, under this component, to hold every checker visual.
        if (checkerRoot == null)
        {
            GameObject root = new GameObject("Checkers3D");
            checkerRoot = root.transform;
            checkerRoot.SetParent(transform, false);
        }

        GameObject go = new GameObject("Checker3D");
        go.transform.SetParent(checkerRoot, false);

        var filter = go.AddComponent<MeshFilter>();
        filter.sharedMesh = checkerMesh;

        var renderer = go.AddComponent<MeshRenderer>();
        // Takes whichever array is current at creation, including the one ApplyLook replaced.
        renderer.sharedMaterials = checker.checkerColor == CheckerColor.White
            ? whiteCheckerMaterials
            : blackCheckerMaterials;

        return new CheckerVisual
        {
            checker = checker,
            transform = go.transform,
            graphic = checker.GetComponent<Graphic>(),
            rect = checker.transform as RectTransform,
            yaw = Random.Range(0f, 360f)
        };
    }

    private int Classify(Transform parent)
    {
        // Bar and bear-off parents are matched first. Otherwise a checker is on a point only when
        // its parent is a child of pointsParent.
        if (parent == null) return KindFloating;

        BoardSetup setup = BoardSetup.Instance;
        if (setup != null)
        {
            if (parent == setup.whiteBar || parent == setup.blackBar) return KindBar;
            if (parent == setup.whiteBearOffArea || parent == setup.blackBearOffArea) return KindBearOff;
        }

        if (parent.parent != pointsParent) return KindFloating;
        return KindPoint;
    }

    /// <summary>
    /// Counts only earlier siblings that carry a Checker, so other children in the stack box do not
    /// shift the index.
    /// </summary>
    private static int CheckerSiblingIndex(Transform checkerTransform)
    {
        Transform parent = checkerTransform.parent;
        if (parent == null) return 0;

        int n = 0;
        int self = checkerTransform.GetSiblingIndex();
        for (int i = 0; i < self; i++)
            if (parent.GetChild(i).GetComponent<Checker>() != null)
                n++;
        return n;
    }

    /// <summary>
    /// Walks back to the nearest earlier Checker sibling, which is the checker it rests on. Returns
    /// null for the bottom one.
    /// </summary>
    private static Checker PreviousSiblingChecker(Transform checkerTransform)
    {
        Transform parent = checkerTransform.parent;
        if (parent == null) return null;

        for (int i = checkerTransform.GetSiblingIndex() - 1; i >= 0; i--)
        {
            Checker c = parent.GetChild(i).GetComponent<Checker>();
            if (c != null) return c;
        }
        return null;
    }

    // ------------------------------------------------------------------
    // Zarlar
    // ------------------------------------------------------------------
    private void CollectDice()
    {
        // Set first, so a missing die mesh does not cause a retry every frame.
        diceCollected = true;
        if (dieMesh == null) return;

        diceRoot = new GameObject("Dice3D").transform;
        diceRoot.SetParent(transform, false);

        // Includes inactive images. Only the two exact names get a 3D die, and each starts hidden.
        var images = boardPanel.GetComponentsInChildren<Image>(true);
        foreach (var image in images)
        {
            if (image.name != "Dice1Image" && image.name != "Dice2Image") continue;

            GameObject go = new GameObject("Die3D");
            go.transform.SetParent(diceRoot, false);

            var filter = go.AddComponent<MeshFilter>();
            filter.sharedMesh = dieMesh;

            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = dieMaterial;

            go.SetActive(false);
            // This yaw is replaced by StartThrow before the die is shown.
            dice.Add(new DieVisual { image = image, transform = go.transform, yaw = Random.Range(-28f, 28f) });
        }
    }

    private void SyncDice()
    {
        if (!diceCollected) CollectDice();

        float dt = Time.unscaledDeltaTime;
        float now = Time.unscaledTime;
        // Resting height of a die's centre on bare felt, 0.365 above the felt.
        float restY = BoardY + Board3DLayout.FeltY + 0.365f;

        GameController game = GameController.Instance;
        int rollSerial = game != null ? game.DiceRollSerial : 0;
        // A serial change after the first frame means the game rolled again.
        bool newThrow = lastDiceRollSerial >= 0 && rollSerial != lastDiceRollSerial;
        lastDiceRollSerial = rollSerial;

        foreach (var die in dice)
        {
            int spriteValue = 0;
            // Visible only when the image is active and its sprite name, or texture name, starts
            // with a digit 1 to 6.
            bool visible = die.image != null && die.image.isActiveAndEnabled &&
                           die.image.sprite != null && (spriteValue = DieValue(die.image.sprite)) > 0;

            if (!visible)
            {
                if (die.transform.gameObject.activeSelf) die.transform.gameObject.SetActive(false);
                continue;
            }

            // The UI die is hidden by alpha, so its visibility still drives the 3D one.
            die.image.canvasRenderer.SetAlpha(0f);

            // A die appearing starts a throw. A new serial rethrows, unless this die's throw began
            // under 0.2 s ago.
            if (!die.transform.gameObject.activeSelf)
            {
                die.transform.gameObject.SetActive(true);
                die.spriteValue = spriteValue;
                StartThrow(die, now);
            }
            else
            {
                die.spriteValue = spriteValue;
                if (newThrow && now - die.throwStart > 0.2f) StartThrow(die, now);
            }

            // The face shown comes from the game's die value when valid, otherwise from the
            // sprite's digit.
            Quaternion restRotation = Quaternion.Euler(0f, die.yaw, 0f) * Board3DLayout.FaceUp(FinalValue(die, spriteValue));
            // Zar, altında duran pulların üstüne oturur.
            float targetRestY = Mathf.Max(restY, CheckerTopUnder(die.rest) + 0.365f);
            // 0 marks a fresh throw and snaps to the target height. After that it eases at rate 14
            // as checkers below change.
            die.restY = die.restY <= 0f ? targetRestY : Mathf.Lerp(die.restY, targetRestY, 1f - Mathf.Exp(-dt * 14f));

            float elapsed = now - die.throwStart;
            // Three arcs: a fall covering 62% of the path, a bounce up to 90%, then a small hop.
            // Example: duration 0.72 and elapsed 0.18 give t 0.25, phase 0.5, progress 0.31 and
            // height 1.3*0.75 = 0.975.
            if (elapsed < diceThrowDuration)
            {
                float t = elapsed / diceThrowDuration;
                float phase, fromProgress, toProgress, height, spin;
                if (t < 0.5f)
                {
                    phase = t / 0.5f;
                    fromProgress = 0f;
                    toProgress = 0.62f;
                    height = diceThrowHeight * (1f - phase * phase);
                    spin = 1150f;
                }
                else if (t < 0.8f)
                {
                    phase = (t - 0.5f) / 0.3f;
                    fromProgress = 0.62f;
                    toProgress = 0.9f;
                    // The bounce peaks at 2.2*0.25 = 0.55 at mid-phase, and the last hop at
                    // 0.64*0.25 = 0.16.
                    height = 2.2f * phase * (1f - phase);
                    spin = 780f;
                }
                else
                {
                    phase = (t - 0.8f) / 0.2f;
                    fromProgress = 0.9f;
                    toProgress = 1f;
                    height = 0.64f * phase * (1f - phase);
                    spin = 300f;
                }

                float u = Mathf.Lerp(fromProgress, toProgress, phase);
                Vector3 slidePosition = Vector3.Lerp(die.throwFrom, die.rest, u);
                // The floor height blends from bare felt to the resting height over the slide, so
                // the die lands on top of checkers.
                slidePosition.y = Mathf.Lerp(restY, die.restY, u) + height;
                die.transform.position = slidePosition;

                // Spin speed in degrees per second drops in each phase.
                die.transform.Rotate(die.spinAxis, spin * dt, Space.World);
                // During the last hop the rotation is pulled toward the result face, with a rate
                // that grows from 14 to 74.
                if (t >= 0.8f)
                    die.transform.rotation = Quaternion.Slerp(die.transform.rotation, restRotation,
                        1f - Mathf.Exp(-dt * (14f + 60f * phase)));
            }
            else
            {
                // After the throw the die stays at its rest spot and keeps easing into the result
                // rotation.
                die.transform.position = new Vector3(die.rest.x, die.restY, die.rest.z);
                die.transform.rotation = Quaternion.Slerp(die.transform.rotation, restRotation, 1f - Mathf.Exp(-dt * 26f));
            }
        }
    }

    /// <summary>
    /// Dice1Image reads CurrentDie1 and the other image reads CurrentDie2. Values outside 1..6 fall
    /// back to the sprite digit.
    /// </summary>
    private static int FinalValue(DieVisual die, int spriteValue)
    {
        GameController game = GameController.Instance;
        if (game != null)
        {
            int value = die.image.name == "Dice1Image" ? game.CurrentDie1 : game.CurrentDie2;
            if (value >= 1 && value <= 6) return value;
        }
        return spriteValue;
    }

    /// <summary>
    /// The die lands on the side of the board where its UI image sits on screen.
    /// </summary>
    private void StartThrow(DieVisual die, float now)
    {
        float boardCenterScreenX = viewCamera.WorldToScreenPoint(board.position).x;
        bool rightSide = die.image.transform.position.x >= boardCenterScreenX;

        die.throwStart = now;
        die.yaw = Random.Range(0f, 360f);
        die.rest = PickRestPosition(die, rightSide);
        die.restY = 0f; // SyncDice'ta altındaki pullara göre yeniden hesaplanır
        // Starts near the board centre, nudged 30% toward the rest depth (clamped to ±2.5), with
        // random jitter.
        die.throwFrom = board.position + new Vector3(
            Random.Range(-0.25f, 0.25f),
            0f,
            Mathf.Clamp(die.rest.z - board.position.z, -2.5f, 2.5f) * 0.3f + Random.Range(-0.6f, 0.6f));

        Vector3 drift = die.rest - die.throwFrom;
        drift.y = 0f;
        // Spins about an axis at right angles to the slide, so it rolls forward. A zero-length
        // slide uses x, and the axis is then jittered.
        Vector3 spin = drift.sqrMagnitude > 0.0001f
            ? Vector3.Cross(Vector3.up, drift.normalized)
            : Vector3.right;
        die.spinAxis = (spin + Random.insideUnitSphere * 0.55f).normalized;
        // Starts each throw from a random orientation.
        die.transform.rotation = Random.rotation;
    }

    // Duran pullardan ve diğer zardan uzak bir durma yeri arar; bulamazsa
    // denenenler arasında en açık olanı döndürür.
    private Vector3 PickRestPosition(DieVisual die, bool rightSide)
    {
        const float ZarYarıçapı = 0.5475f;
        const float PulAralığı = 0.898f;
        const float ZarAralığı = 0.949f;
        // ZarYarıçapı is taken in from both x ends and from the z range.
        float minX = Board3DLayout.X(717f) + ZarYarıçapı;
        float maxX = Board3DLayout.X(1320f) - ZarYarıçapı;
        float radius = Board3DLayout.Z(39f) - ZarYarıçapı;
        Vector3 fallback = board.position;
        float bestClearance = float.NegativeInfinity;

        for (int attempt = 0; attempt < 48; attempt++)
        {
            float x = Random.Range(minX, maxX) * (rightSide ? 1f : -1f);
            float z = Random.Range(-radius, radius);
            Vector3 candidate = board.position + new Vector3(x, 0f, z);

            float clearance = float.PositiveInfinity;
            foreach (var other in checkerVisuals.Values)
            {
                if (!other.used || other.moving) continue;
                float ox = other.basePosition.x - candidate.x;
                float oz = other.basePosition.z - candidate.z;
                // Clearance is the distance minus the spacing constant. Example: 1.2 units from a
                // checker gives 1.2 - 0.898 = 0.302.
                clearance = Mathf.Min(clearance, Mathf.Sqrt(ox * ox + oz * oz) - PulAralığı);
            }
            foreach (var other in dice)
            {
                // Only other dice that are shown are checked, using their chosen rest spots.
                if (other == die || !other.transform.gameObject.activeSelf) continue;
                Vector3 dx = other.rest - candidate;
                clearance = Mathf.Min(clearance, Mathf.Sqrt(dx.x * dx.x + dx.z * dx.z) - ZarAralığı);
            }

            if (clearance >= 0f) return candidate;
            if (clearance > bestClearance) { bestClearance = clearance; fallback = candidate; }
        }
        return fallback;
    }

    // Verilen noktanın altında duran pulların en yüksek üst yüzeyi; pul yoksa eksi sonsuz.
    private float CheckerTopUnder(Vector3 position)
    {
        // With no resting checker within 0.825 units the result stays negative infinity, so
        // SyncDice's Max keeps the felt height.
        float top = float.NegativeInfinity;
        const float reach = 0.825f;
        foreach (var visual in checkerVisuals.Values)
        {
            if (!visual.used || visual.moving) continue;
            float dx = visual.basePosition.x - position.x;
            float dz = visual.basePosition.z - position.z;
            if (dx * dx + dz * dz > reach * reach) continue;

            // The lift from leaning is added once more on top of y. A flat checker gives y + 0.2.
            float tiltRise = visual.y - visual.planeY;
            top = Mathf.Max(top, visual.y + tiltRise + 0.2f);
        }
        return top;
    }

    private static int DieValue(Sprite sprite)
    {
        // The sprite name is tried first, then its texture name. 0 means no die value.
        int value = LeadingDigit(sprite.name);
        if (value == 0 && sprite.texture != null)
            value = LeadingDigit(sprite.texture.name);
        return value;
    }

    private static int LeadingDigit(string text)
    {
        // Only the first character counts, and digits outside 1..6 give 0.
        if (string.IsNullOrEmpty(text) || !char.IsDigit(text[0])) return 0;

        int value = text[0] - '0';
        if (value < 1 || value > 6) return 0;
        return value;
    }

    /// <summary>
    /// Per-checker 3D state. used is reset each frame, placed enables the first-frame snap, and
    /// lastMoveTime -10 keeps a new visual from counting as moving.
    /// </summary>
    private sealed class CheckerVisual
    {
        public Checker checker;
        public Transform transform;
        public Graphic graphic;
        public RectTransform rect;
        public float yaw;
        public float y;
        public bool placed;
        public bool used;
        public int kind;
        public int index;
        public float planeY;
        public Vector3 basePosition;
        public Vector3 lastFeltPosition;
        public bool hasLastFeltPosition;
        public bool moving;
        public Vector2 screenPosition;
        public Vector2 shownScreenPosition;
        public bool hasShownScreenPosition;
        public float lastMoveTime = -10f;
    }

    /// <summary>
    /// Per-die state. throwStart -10 means no throw is running, and a restY of 0 tells SyncDice to
    /// snap to the resting height.
    /// </summary>
    private sealed class DieVisual
    {
        public Image image;
        public Transform transform;
        public int spriteValue;
        public float yaw;
        public Vector3 throwFrom;
        public Vector3 rest;
        public float restY;
        public Vector3 spinAxis = Vector3.right;
        public float throwStart = -10f;
    }
}
