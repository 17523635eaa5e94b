using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace BradaRo.King
{
    /// <summary>
    /// Shows the King table as real 3D cards. The flat UI layout of
    /// <see cref="KingGameController"/> keeps driving the game; this component hides
    /// the UI cards and copies their poses onto card meshes in world space, flying
    /// and arcing them between hands, slots and piles.
    /// </summary>
    [DefaultExecutionOrder(500)]
    public sealed class King3DView : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only when it still points at this component, so a
        /// second instance's teardown cannot clear the live one.
        /// </summary>
        public static King3DView Instance { get; private set; }

        // Height of the card mesh relative to its width.
        public const float CardAspect = 1.5109781f;
        /// <summary>
        /// Multiplied by the card's world width in ApplyPose to get how far a flipped card is
        /// raised.
        /// </summary>
        public const float CardThickness = 0.014f;

        /// <summary>
        /// Start disables the whole component when this or the controller is missing, so nothing
        /// here runs without both.
        /// </summary>
        [SerializeField] private Camera viewCamera;
        [SerializeField] private KingGameController controller;
        [SerializeField] private Mesh cardMesh;
        [SerializeField] private Material faceMaterial;
        [SerializeField] private Material backMaterial;
        /// <summary>
        /// Material arrays on each card are ordered front, back, edge, so these fill the second and
        /// third slots of every card renderer.
        /// </summary>
        [SerializeField] private Material edgeMaterial;
        [SerializeField] private Material glowMaterial;
        // Card heights in the world, where a playing card is 14 mm thick.
        [SerializeField] private float tableHeight;
        /// <summary>
        /// Extra height of the local hand above the table, to which each card adds 0.004 per
        /// sibling index.
        /// </summary>
        [SerializeField] private float handHeight = 0.26f;
        [SerializeField] private float fanHeight = 0.20f;
        /// <summary>
        /// Peak height added halfway through a flight, by the sine term in StepTween; collections
        /// use a fraction of it.
        /// </summary>
        [SerializeField] private float flightLift = 1.1f;
        [SerializeField] private float flightSeconds = 0.34f;
        /// <summary>
        /// Duration of flights into a penalty pile and of a won card's trip to its winner's pile.
        /// </summary>
        [SerializeField] private float collectSeconds = 0.45f;
        // Cards reseat at their resting pose with a short glide.
        [SerializeField] private float glideSpeed = 14f;

        /// <summary>
        /// Fan sizes here are in canvas units and are multiplied by ContentScale before use, so
        /// fans follow the canvas scaling.
        /// </summary>
        private const float FanCardWidth = 78f;
        private const float FanSpacing = 30f;
        /// <summary>
        /// Angle between neighbouring backs in an opponent fan; together with FanSpacing it sets
        /// the arc radius.
        /// </summary>
        private const float FanStepDegrees = 1.6f;
        private const float FanGap = 24f;
        private const float TopFanGap = 10f;
        /// <summary>Half-width of the top fan.</summary>
        public const float TopFanHalfWidth = 219f;
        // The brand mark's footprint is a fixed fraction of the screen height.
        private const float BrandScreenHeight = 0.40f;
        /// <summary>
        /// Same idea for the local hand in ApplyHandFan, with HandRaise lifting the whole fan's
        /// centre card.
        /// </summary>
        private const float HandStepDegrees = 2.5f;
        private const float HandRaise = 30f;
        /// <summary>
        /// A face number packs suit and rank as suit * 16 + rank; ranks 2 to 14 stay below 16, so
        /// division and remainder by 16 recover both.
        /// </summary>
        private const int SuitStride = 16;

        /// <summary>
        /// Reused every frame by CollectTargets so the image search does not allocate a fresh list.
        /// </summary>
        private readonly List<UnityEngine.UI.Image> imageBuffer = new List<UnityEngine.UI.Image>();
        /// <summary>
        /// Rebuilt every frame: where each card currently shows on the canvas, keyed by face number
        /// or, for backs, by an offset image key.
        /// </summary>
        private readonly Dictionary<long, Target> targets = new Dictionary<long, Target>();
        /// <summary>
        /// Persists across frames under the same keys as targets, holding each 3D card and its
        /// animation state.
        /// </summary>
        private readonly Dictionary<long, Visual> visuals = new Dictionary<long, Visual>();
        /// <summary>
        /// Keys to drop are gathered here and removed after the enumeration, since a Dictionary
        /// cannot be changed while it is enumerated.
        /// </summary>
        private readonly List<long> removeBuffer = new List<long>();
        private readonly Dictionary<int, Material> faceMaterials = new Dictionary<int, Material>();
        /// <summary>
        /// Face number to the relative seat that won the last completed trick holding it.
        /// </summary>
        private readonly Dictionary<int, int> trickWinners = new Dictionary<int, int>();
        /// <summary>
        /// Indexed by relative seat; only 1 to 3 are laid out, seat 0 being the local hand shown
        /// through its real UI cards.
        /// </summary>
        private readonly Fan[] fans = { new Fan(), new Fan(), new Fan(), new Fan() };
        private readonly RectTransform[] playerPanels = new RectTransform[4];
        // Board rotation per seat.
        private static readonly float[] SeatYaw = { 0f, -90f, 180f, 90f };
        private static readonly string[] PanelNames = { "PlayerBottom", "PlayerRight", "PlayerTop", "PlayerLeft" };
        private static readonly string[] SlotNames = { "BottomCard", "RightCard", "TopCard", "LeftCard" };
        private static readonly string[] PenaltyNames = { "PenaltyBottom", "PenaltyRight", "PenaltyTop", "PenaltyLeft" };
        private Transform cardRoot;
        private Transform glow;
        private RectTransform contentRect;
        private RectTransform tableRect;
        private RectTransform bottomSlotRect;
        /// <summary>
        /// Starts at -1 so the first state seen triggers the clearing of trickWinners.
        /// </summary>
        private int winnersDealNumber = -1;
        /// <summary>
        /// Only ever grows; each card arriving in a slot takes the next value, and RestHeight uses
        /// it modulo 8 for stacking.
        /// </summary>
        private int slotSerialCounter;
        /// <summary>
        /// Runtime clones made in ApplyLook, owned and destroyed by this component.
        /// </summary>
        private Material lookBack;
        private Material lookEdge;
        /// <summary>
        /// Replaced by the look's cloth colour in ApplyLook before CreateBrandMark tints the mark
        /// from it.
        /// </summary>
        private Color clothColor = new Color32(38, 3, 16, 255);
        private Transform brandMark;
        /// <summary>
        /// Screen centre and pixel size of the last brand placement, compared each frame to skip
        /// needless moves.
        /// </summary>
        private Vector2 brandScreen;
        private float brandPixels;

        private void Awake()
        {
            Instance = this;
            // Every 3D card is parented here; fans and slot visuals are created and destroyed
            // under it.
            cardRoot = new GameObject("King3D Cards").transform;
            cardRoot.SetParent(transform, false);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }

            // Face materials, lookBack and lookEdge are all created with new Material here, so
            // this component destroys them itself.
            foreach (Material material in faceMaterials.Values)
            {
                if (material != null)
                {
                    Destroy(material);
                }
            }
            if (lookBack != null)
            {
                Destroy(lookBack);
            }
            if (lookEdge != null)
            {
                Destroy(lookEdge);
            }
        }

        private void Start()
        {
            if (controller == null)
            {
                controller = FindAnyObjectByType<KingGameController>();
            }

            if (controller == null || viewCamera == null)
            {
                // Disabling stops LateUpdate, so no later method has to cope with a missing
                // controller or camera.
                enabled = false;
                return;
            }

            contentRect = controller.transform as RectTransform;
            // ApplyLook must run before CreateBrandMark, which tints the mark from clothColor, and
            // before LateUpdate creates any card from backMaterial and edgeMaterial.
            HideFlatSurfaces();
            ApplyLook();
            CreateBrandMark();

            // Dithering keeps the downscaled card faces from banding.
            UniversalAdditionalCameraData camera = viewCamera.GetUniversalAdditionalCameraData();
            camera.dithering = true;
        }

        /// <summary>
        /// Puts the chosen look into the cloth and the cards' back and edge. Without a
        /// cloth texture the look's cloth colour stands in.
        /// </summary>
        private void ApplyLook()
        {
            GameLooks.KingLook look = GameLooks.CurrentKing;
            clothColor = look.cloth;

            GameObject cloth = GameObject.Find("Table Cloth");
            if (cloth != null && cloth.TryGetComponent(out MeshRenderer renderer))
            {
                // A look without a texture name skips Resources.Load and falls back to tinting the
                // cloth with its colour.
                Material material = renderer.material;
                Texture2D photo = string.IsNullOrEmpty(look.tableTexture)
                    ? null : Resources.Load<Texture2D>(look.tableTexture);
                if (photo != null)
                {
                    // With a photo the base colour goes white so the texture shows untinted.
                    material.SetTexture("_BaseMap", photo);
                    material.SetColor("_BaseColor", Color.white);
                }
                else
                {
                    material.SetColor("_BaseColor", clothColor);
                }
            }

            // An empty folder keeps the serialized back and edge materials as they are.
            if (string.IsNullOrEmpty(look.folder))
            {
                return;
            }

            Sprite back = KingCardVisuals.GetBack();
            if (back != null && backMaterial != null)
            {
                // Cloned so the serialized material asset is left unchanged, then swapped in so
                // every card created afterwards uses the look's back.
                lookBack = new Material(backMaterial) { name = "King3D Back (look)" };
                lookBack.mainTexture = back.texture;
                backMaterial = lookBack;
            }

            if (edgeMaterial != null)
            {
                lookEdge = new Material(edgeMaterial) { name = "King3D Edge (look)" };
                lookEdge.SetColor("_BaseColor", look.cardEdge);
                edgeMaterial = lookEdge;
            }
        }

        /// <summary>Lays the brand mark flat into the cloth.</summary>
        private void CreateBrandMark()
        {
            Material mark = Resources.Load<Material>("Brand/King3D_Brand");
            if (mark == null)
            {
                return;
            }

            // A Unity primitive quad comes with a collider, removed since the mark is only drawn.
            GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            quad.name = "Brand Mark";
            if (quad.TryGetComponent(out Collider collider))
            {
                Destroy(collider);
            }

            quad.layer = gameObject.layer;
            quad.transform.SetParent(transform, false);
            // Rotated 90 degrees about x so the quad lies flat, facing up.
            quad.transform.rotation = Quaternion.Euler(90f, 0f, 0f);

            MeshRenderer renderer = quad.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = mark;
            // The mark is tinted to 26 percent of the cloth colour on each channel, a darker shade
            // of the same hue.
            renderer.material.SetColor("_BaseColor",
                new Color(clothColor.r * 0.26f, clothColor.g * 0.26f, clothColor.b * 0.26f, 1f));
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Kept hidden until PlaceBrandMark has given it a position and scale.
            quad.SetActive(false);
            brandMark = quad.transform;
        }

        /// <summary>
        /// Keeps the mark centred on the table as the window resizes, sized to a
        /// fixed share of the screen height.
        /// </summary>
        private void PlaceBrandMark()
        {
            if (brandMark == null || tableRect == null)
            {
                return;
            }

            Vector2 center = ScreenCenter(tableRect);
            // The mark's footprint is laid in pixels and only re-placed when the
            // table centre or the screen height changes.
            float pixels = viewCamera.pixelHeight * BrandScreenHeight;
            // Skips work when the centre moved under half a pixel (squared distance below 0.25)
            // and the size changed under half a pixel; for example a 1080 pixel tall view gives a
            // 432 pixel mark.
            if (brandMark.gameObject.activeSelf
                && (center - brandScreen).sqrMagnitude < 0.25f
                && Mathf.Abs(pixels - brandPixels) < 0.5f)
            {
                return;
            }

            brandScreen = center;
            brandPixels = pixels;
            // Half a millimetre above the cloth so the mark does not fight the cloth surface for
            // depth.
            float y = tableHeight + 0.0005f;
            // Dividing the pixel footprint by pixels per world unit at that height gives its world
            // size, used as the quad's x and y scale.
            float world = pixels / PixelsPerWorld(y);
            brandMark.position = ScreenToPlane(center, y);
            brandMark.localScale = new Vector3(world, world, 1f);
            brandMark.gameObject.SetActive(true);
        }

        /// <summary>
        /// The flat background, table and hand panels would be seen in front of the
        /// 3D scene, so they are hidden.
        /// </summary>
        private void HideFlatSurfaces()
        {
            // Looked up from the canvas root, not the controller, so a background beside the
            // controller is found.
            Transform background = controller.transform.root.Find("Background");
            if (background != null && background.TryGetComponent(out UnityEngine.UI.Image backgroundImage))
            {
                backgroundImage.enabled = false;
            }

            MakeClear(controller.GetComponent<UnityEngine.UI.Image>());

            Transform table = controller.transform.Find("CardTable");
            if (table != null)
            {
                MakeClear(table.GetComponent<UnityEngine.UI.Image>());
            }

            Transform hand = controller.transform.Find("LocalHand");
            if (hand != null)
            {
                MakeClear(hand.GetComponent<UnityEngine.UI.Image>());
            }
        }

        /// <summary>The flat image's sprite, colour, and outline, all gone.</summary>
        private static void MakeClear(UnityEngine.UI.Image image)
        {
            if (image == null)
            {
                return;
            }

            image.sprite = null;
            image.color = Color.clear;
            // Turning raycasts off keeps the invisible image from catching pointer input meant for
            // the cards.
            image.raycastTarget = false;
            if (image.TryGetComponent(out UnityEngine.UI.Outline outline))
            {
                outline.enabled = false;
            }
        }

        /// <summary>
        /// Sets one hand card at its fanned pose, from the layout's two driving
        /// numbers alone: a horizontal <paramref name="spacing"/> and the index.
        /// The pose is the fan itself, invariant under container size and scale.
        /// </summary>
        public static void ApplyHandFan(RectTransform card, int index, int count, float spacing)
        {
            // Centred index times 2.5 degrees: with 5 cards, index 4 gets yaw 5 and index 0 gets
            // -5.
            float yaw = (index - (count - 1) * 0.5f) * HandStepDegrees;
            float t = yaw * Mathf.Deg2Rad;
            // Chosen so neighbouring cards lie spacing apart along the arc: spacing 40 gives a
            // radius near 916.7.
            float radius = spacing / (HandStepDegrees * Mathf.Deg2Rad);
            // With that radius, yaw 5 puts the card at x near 79.9 and y near 30 minus 3.49, so
            // outer cards sink along a circle below the raised centre.
            card.anchoredPosition = new Vector2(radius * Mathf.Sin(t), HandRaise - radius * (1f - Mathf.Cos(t)));
            // Negative yaw tilts each card outward to follow the arc.
            card.localRotation = Quaternion.Euler(0f, 0f, -yaw);
        }

        private void LateUpdate()
        {
            if (controller == null)
            {
                return;
            }

            // Order matters: layout objects are needed by every later step, trick winners and fan
            // poses must be fresh before visuals decide where departing cards fly, and the glow
            // follows the cards' final poses.
            CacheLayoutObjects();
            PlaceBrandMark();
            TrackTrickWinners();
            UpdateFans();
            CollectTargets();
            UpdateVisuals();
            UpdateGlow();
        }

        private void CacheLayoutObjects()
        {
            Transform canvas = controller.transform;
            // Each lookup retries every frame until found, so layout created after Start is still
            // picked up.
            if (tableRect == null)
            {
                tableRect = canvas.Find("CardTable") as RectTransform;
            }

            if (bottomSlotRect == null && tableRect != null)
            {
                bottomSlotRect = tableRect.Find("BottomCard") as RectTransform;
            }

            for (int absolute = 0; absolute < 4; absolute++)
            {
                if (playerPanels[absolute] == null)
                {
                    playerPanels[absolute] = canvas.Find(PanelNames[absolute]) as RectTransform;
                }
            }
        }

        private static int FaceOf(int suit, int rank)
        {
            // Example: suit 2, rank 12 gives 44, and GetFaceMaterial splits 44 back into suit 2
            // and rank 12.
            return suit * SuitStride + rank;
        }

        private int RelativeSeat(int absoluteSeat)
        {
            KingInitialStateDto state = controller.LatestState;
            int local = state != null ? state.playerSeat : 0;
            // Turns an absolute seat into one seen from the local player: with local seat 3, seat
            // 1 gives (1 - 3 + 4) % 4 = 2, the top.
            return (absoluteSeat - local + 4) % 4;
        }

        /// <summary>
        /// Remembers which seat won each card of the completed trick, cleared at a
        /// new deal, so a slot card leaving the table is collected toward its winner.
        /// </summary>
        private void TrackTrickWinners()
        {
            KingInitialStateDto state = controller.LatestState;
            if (state == null)
            {
                return;
            }

            // Faces repeat from deal to deal, so winners from an earlier deal are dropped before
            // they could send a card to the wrong pile.
            if (state.dealNumber != winnersDealNumber)
            {
                winnersDealNumber = state.dealNumber;
                trickWinners.Clear();
            }

            // Only a full four-card trick records winners; partial or missing tricks leave the map
            // as it was.
            if (state.completedTrick == null || state.completedTrick.Length != 4)
            {
                return;
            }

            // Stored as a relative seat so it can index fans and SeatYaw directly.
            int winner = RelativeSeat(state.completedTrickWinnerSeat);
            foreach (KingTableCardDto card in state.completedTrick)
            {
                trickWinners[FaceOf(card.suit, card.rank)] = winner;
            }
        }

        /// <summary>
        /// Casts from the camera through a screen point onto the horizontal plane at
        /// <paramref name="y"/> - how a flat position becomes a place on the table.
        /// </summary>
        private Vector3 ScreenToPlane(Vector2 screen, float y)
        {
            Ray ray = viewCamera.ScreenPointToRay(screen);
            // Solves origin.y + along * direction.y = y; a nearly level ray would divide by almost
            // zero, so it falls back to the ray origin.
            float along = Mathf.Abs(ray.direction.y) < 1e-5f ? 0f : (y - ray.origin.y) / ray.direction.y;
            return ray.origin + ray.direction * along;
        }

        /// <summary>Screen pixels per world unit on a plane at height <paramref name="y"/>.</summary>
        private float PixelsPerWorld(float y)
        {
            // Uses the camera's height above the plane as the distance, clamped to 0.01 so a plane
            // at or above the camera stays positive.
            float distance = Mathf.Max(0.01f, viewCamera.transform.position.y - y);
            // Visible world height at that distance: a camera 10 units up with a 60 degree field
            // of view sees about 11.55 units, so 1080 pixels give about 93.5 pixels per unit.
            float frustum = 2f * distance * Mathf.Tan(viewCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            return viewCamera.pixelHeight / frustum;
        }

        private float ContentScale
        {
            get
            {
                if (contentRect == null)
                {
                    return 1f;
                }

                // Only the x scale is read, so the canvas is taken to scale uniformly; with no
                // content rect the sizes stay in raw units.
                return contentRect.lossyScale.x;
            }
        }

        private static Vector2 ScreenCenter(RectTransform rect)
        {
            // The world position of the rect's centre; callers pass it to ScreenPointToRay as
            // screen pixels.
            return rect.TransformPoint(rect.rect.center);
        }

        /// <summary>
        /// Lays the three other hands out as fans of card backs: the side seats'
        /// fans beyond their panels' outer edges, level with the table, and the
        /// partner's just above its panel. Each seat holds as many cards as the
        /// local player, less one once it has played to the current trick.
        /// </summary>
        private void UpdateFans()
        {
            KingInitialStateDto state = controller.LatestState;
            // Finished or cancelled games, or no table yet, give every fan a count of zero, which
            // destroys all their cards.
            bool hasState = state != null && state.hand != null && !state.isComplete
                && !state.isCancelled && tableRect != null;
            int localCount = 0;
            if (hasState)
            {
                localCount = state.hand.Length;
                // A local card already played this trick is added back, so localCount is the hand
                // size at the trick's start.
                if (SeatInCurrentTrick(state, state.playerSeat))
                {
                    localCount++;
                }
            }

            float scale = ContentScale;
            float width = FanCardWidth * scale;
            float cardHeight = width * CardAspect;
            float spacing = FanSpacing * scale;

            for (int relative = 1; relative < 4; relative++)
            {
                Fan fan = fans[relative];
                RectTransform panel = playerPanels[relative];
                int count = 0;
                if (hasState && panel != null)
                {
                    int absolute = (state.playerSeat + relative) % 4;
                    // Each other seat holds that many, less one if it has played this trick: local
                    // 8 cards after playing gives 9, so a seat still to play shows 9 and one that
                    // has played shows 8.
                    count = Mathf.Clamp(localCount - (SeatInCurrentTrick(state, absolute) ? 1 : 0), 0, 13);
                }

                // Surplus backs are trimmed from the end and missing ones appended, so existing
                // cards keep their indices.
                while (fan.cards.Count > count)
                {
                    Transform excess = fan.cards[fan.cards.Count - 1];
                    fan.cards.RemoveAt(fan.cards.Count - 1);
                    Destroy(excess.gameObject);
                }

                while (fan.cards.Count < count)
                {
                    // Face -1 builds a card with the back material on both sides.
                    fan.cards.Add(CreateCardObject("Fan " + PanelNames[relative], -1).transform);
                }

                if (panel == null || tableRect == null)
                {
                    // Without a pose, TryGetPilePose fails for this seat and new slot cards from
                    // it appear in place instead of flying.
                    fan.hasPose = false;
                    continue;
                }

                Vector2 panelCenter = ScreenCenter(panel);
                float radius = panel.rect.width * 0.5f * scale;
                Vector2 tableCenter = ScreenCenter(tableRect);
                Vector2 hub;
                if (relative == 2)
                {
                    // The top fan sits above its panel: half the panel height, a gap, then half a
                    // card height to the fan's centre.
                    hub = new Vector2(panelCenter.x, panelCenter.y + panel.rect.height * 0.5f * scale + TopFanGap * scale + cardHeight * 0.5f);
                }
                else
                {
                    float side = relative == 1 ? 1f : -1f;
                    // Side fans sit beyond the panel's outer edge, right for seat 1 and left for
                    // seat 3, vertically level with the table centre.
                    hub = new Vector2(panelCenter.x + side * (radius + FanGap * scale + cardHeight * 0.5f), tableCenter.y);
                }
                float handYaw = SeatYaw[relative];
                float yawRad = handYaw * Mathf.Deg2Rad;
                // The fan's own axes on screen: up the fan, and along the cards.
                Vector2 outward = new Vector2(Mathf.Sin(yawRad), Mathf.Cos(yawRad));
                Vector2 along = new Vector2(Mathf.Cos(yawRad), -Mathf.Sin(yawRad));
                // Arc radius that places neighbours one spacing apart along the arc.
                float arcRadius = spacing / (FanStepDegrees * Mathf.Deg2Rad);
                fan.hasPose = true;
                fan.endYaw = handYaw;
                float baseHeight = tableHeight + fanHeight;
                // Defaults when the fan is empty; otherwise replaced by the last card's pose
                // below.
                fan.endPosition = ScreenToPlane(hub, baseHeight);
                fan.endWidth = width / PixelsPerWorld(baseHeight);

                for (int index = 0; index < count; index++)
                {
                    float degrees = (index - (count - 1) * 0.5f) * FanStepDegrees;
                    float t = degrees * Mathf.Deg2Rad;
                    // Steps along the fan's card axis by the arc's sine and back against its
                    // outward axis by the arc's sagging cosine term.
                    Vector2 cardCenter = hub
                        + along * (arcRadius * Mathf.Sin(t))
                        - outward * (arcRadius * (1f - Mathf.Cos(t)));
                    // Each later card sits 0.004 higher so the fan overlaps in order, and its
                    // width is recomputed for its own height.
                    float height = baseHeight + index * 0.004f;
                    float cardWidth = width / PixelsPerWorld(height);
                    ApplyPose(fan.cards[index], ScreenToPlane(cardCenter, height), handYaw + degrees,
                        cardWidth, 1f);
                    // The last card's pose is where a card from this seat starts its flight and
                    // where won cards gather.
                    if (index == count - 1)
                    {
                        fan.endPosition = ScreenToPlane(cardCenter, height);
                        fan.endYaw = handYaw + degrees;
                        fan.endWidth = cardWidth;
                    }
                }
            }
        }

        private static bool SeatInCurrentTrick(KingInitialStateDto state, int absoluteSeat)
        {
            if (state.currentTrick == null)
            {
                return false;
            }

            foreach (KingTableCardDto card in state.currentTrick)
            {
                if (card.seatIndex == absoluteSeat)
                {
                    return true;
                }
            }

            return false;
        }

        private void CollectTargets()
        {
            // Everything is gathered afresh each frame from the active canvas images; nothing
            // carries over between frames.
            targets.Clear();
            controller.GetComponentsInChildren(false, imageBuffer);
            Transform canvasTransform = controller.transform;

            foreach (UnityEngine.UI.Image image in imageBuffer)
            {
                Sprite sprite = image.sprite;
                if (!image.enabled)
                {
                    continue;
                }

                if (sprite == null)
                {
                    // An empty table slot is hidden as well.
                    if (image.transform.parent == tableRect
                        && System.Array.IndexOf(SlotNames, image.name) >= 0)
                    {
                        // The flat slot would still draw its own graphic, so it is made
                        // transparent.
                        image.canvasRenderer.SetAlpha(0f);
                    }
                    continue;
                }

                if (!TryParseCard(sprite.name, out int face))
                {
                    continue;
                }

                Transform element = image.transform;
                string elementName = element.name;
                // These transient flat animation cards are hidden but produce no target; the 3D
                // cards make their own flights instead.
                if (elementName == "PlayedCardAnimation" || elementName == "TableCardAnimation"
                    || elementName == "CollectedCard")
                {
                    image.canvasRenderer.SetAlpha(0f);
                    continue;
                }

                Transform container = element.parent;
                if (container == null)
                {
                    continue;
                }

                // The back sprite parses to face -1, which marks the target face down.
                var target = new Target { face = face, faceDown = face < 0 };
                string containerName = container.name;
                if (containerName == "LocalHand" && container.parent == canvasTransform)
                {
                    target.role = Role.Hand;
                    target.seat = 0;
                    target.order = element.GetSiblingIndex();
                }
                else if (containerName == "CardTable" && container.parent == canvasTransform)
                {
                    // Only the four named slot images count; other table images holding card
                    // sprites are skipped.
                    int slot = System.Array.IndexOf(SlotNames, elementName);
                    if (slot < 0)
                    {
                        continue;
                    }

                    target.role = Role.Slot;
                    target.seat = slot;
                }
                else if (container.parent == canvasTransform)
                {
                    // Any other direct child of the canvas counts only if it is one of the four
                    // penalty piles.
                    int slot = System.Array.IndexOf(PenaltyNames, containerName);
                    if (slot < 0)
                    {
                        continue;
                    }

                    target.role = Role.Penalty;
                    target.seat = slot;
                    target.order = element.GetSiblingIndex();
                }
                else
                {
                    continue;
                }

                // Each card taken as a target is made invisible on the canvas, leaving its 3D copy
                // as the only one seen.
                image.canvasRenderer.SetAlpha(0f);
                RectTransform rect = image.rectTransform;
                Vector3 scale = rect.lossyScale;
                Rect size = rect.rect;
                // Takes the smaller of the drawn width over 512 and height over 768, then times
                // 501: a 100 by 150 rect at scale 1 gives both ratios near 0.195 and a width near
                // 97.9 pixels.
                float cardPixels = Mathf.Min(size.width * Mathf.Abs(scale.x) / 512f,
                    size.height * Mathf.Abs(scale.y) / 768f);
                target.widthPx = 501f * cardPixels;
                target.screen = ScreenCenter(rect);
                target.angle = rect.eulerAngles.z;

                // Face cards key by face (0 to 62); each face-down image keys at 2^32 plus its
                // unsigned hash code, so backs never share a key with a face.
                long key = face >= 0 ? face : 0x100000000L + (uint)image.GetHashCode();
                // A face seen twice keeps the target of the higher Priority; equal roles keep the
                // first found.
                if (!targets.TryGetValue(key, out Target existing) || Priority(existing.role) < Priority(target.role))
                {
                    targets[key] = target;
                }
            }

            // The local card waiting to be played is shown in the bottom slot
            // rather than in the hand.
            if (bottomSlotRect != null && controller.TryGetPendingLocalCard(out int pendingSuit, out int pendingRank))
            {
                long key = FaceOf(pendingSuit, pendingRank);
                // Only moved when the card is still found in the hand, and it is sized and turned
                // like the bottom slot.
                if (targets.TryGetValue(key, out Target held) && held.role == Role.Hand)
                {
                    Vector3 slotScale = bottomSlotRect.lossyScale;
                    Rect slotSize = bottomSlotRect.rect;
                    float slotPixels = Mathf.Min(
                        slotSize.width * Mathf.Abs(slotScale.x) / 512f,
                        slotSize.height * Mathf.Abs(slotScale.y) / 768f);
                    held.role = Role.Slot;
                    held.seat = 0;
                    held.widthPx = 501f * slotPixels;
                    held.screen = ScreenCenter(bottomSlotRect);
                    held.angle = bottomSlotRect.eulerAngles.z;
                    targets[key] = held;
                }
            }
        }

        /// <summary>
        /// When one face shows in two places at once, the slot wins over the hand
        /// and the hand over a penalty pile.
        /// </summary>
        private static int Priority(Role role)
        {
            switch (role)
            {
                case Role.Slot:
                    return 3;
                case Role.Hand:
                    return 2;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// The card sprites are named "{suit}_{rank}" and the card back "back"; the
        /// ranks run from 2 to the ace at 14. Nothing else the table shows is a card.
        /// </summary>
        private static bool TryParseCard(string spriteName, out int face)
        {
            face = -1;
            if (string.IsNullOrEmpty(spriteName))
            {
                return false;
            }

            if (spriteName == "back")
            {
                return true;
            }

            int separator = spriteName.IndexOf('_');
            if (separator <= 0 || separator != spriteName.LastIndexOf('_'))
            {
                return false;
            }

            if (!int.TryParse(spriteName.Substring(0, separator), out int suit)
                || !int.TryParse(spriteName.Substring(separator + 1), out int rank))
            {
                return false;
            }

            // Suits outside 0 to 3 or ranks outside 2 to 14 are rejected, which keeps every face
            // within FaceOf's packing.
            if (suit < 0 || suit > 3 || rank < 2 || rank > 14)
            {
                return false;
            }

            face = FaceOf(suit, rank);
            return true;
        }

        private void UpdateVisuals()
        {
            // Unscaled time keeps flights and glides moving even while the time scale is changed.
            float now = Time.unscaledTime;
            float dt = Time.unscaledDeltaTime;

            // Cleared here and set for each target below; any visual still unmarked after that
            // loop has left the canvas.
            foreach (Visual visual in visuals.Values)
            {
                visual.seen = false;
            }

            foreach (KeyValuePair<long, Target> pair in targets)
            {
                Target target = pair.Value;
                bool fresh = !visuals.TryGetValue(pair.Key, out Visual visual);
                if (fresh)
                {
                    visual = new Visual
                    {
                        key = pair.Key,
                        face = target.face,
                        transform = CreateCardObject("Card " + target.face, target.face).transform,
                        slotSerial = -1
                    };
                    visuals[pair.Key] = visual;
                }

                // A card newly arriving in a slot takes the next serial, which
                // stacks it above the cards already lying there.
                if (target.role == Role.Slot && (fresh || visual.role != Role.Slot || visual.exiting))
                {
                    visual.slotSerial = slotSerialCounter++;
                }

                float height = RestHeight(target, visual);
                Vector3 position = ScreenToPlane(target.screen, height);
                float width = target.widthPx / PixelsPerWorld(height);
                // The UI's z angle is negated into a yaw about world up.
                float yaw = -target.angle;
                if (target.role == Role.Slot)
                {
                    // Slot cards also turn to face their seat and get the per-face skew.
                    yaw += SeatYaw[target.seat] + SlotJitter(target.face);
                }
                float flip = target.faceDown ? 1f : 0f;

                if (fresh)
                {
                    Fan fan = target.role == Role.Slot ? fans[target.seat] : null;
                    // A card appearing in another seat's slot starts at that seat's fan end and
                    // flies in; the local seat and fanless seats appear in place.
                    if (fan != null && target.seat != 0 && fan.hasPose)
                    {
                        Snap(visual, fan.endPosition, fan.endYaw, fan.endWidth, 1f);
                        StartTween(visual, position, yaw, width, flip, flightSeconds, flightLift, now);
                    }
                    else
                    {
                        Snap(visual, position, yaw, width, flip);
                    }
                }
                else if (visual.exiting || visual.role != target.role || visual.seat != target.seat)
                {
                    visual.exiting = false;
                    // Penalty moves use 55 percent of the lift and the collection duration.
                    float lift = target.role == Role.Penalty ? flightLift * 0.55f : flightLift;
                    float seconds = target.role == Role.Penalty ? collectSeconds : flightSeconds;
                    StartTween(visual, position, yaw, width, flip, seconds, lift, now);
                }
                else if (visual.tweening)
                {
                    // Only the destination is updated, so a flight follows its target if the
                    // layout shifts mid-flight.
                    visual.toPosition = position;
                    visual.toYaw = yaw;
                    visual.toWidth = width;
                    visual.toFlip = flip;
                }
                else
                {
                    // Frame-rate independent smoothing: at 60 frames per second with glideSpeed 14
                    // each frame closes about 20.8 percent of the gap.
                    float blend = 1f - Mathf.Exp(-glideSpeed * dt);
                    visual.position = Vector3.Lerp(visual.position, position, blend);
                    visual.yaw = Mathf.LerpAngle(visual.yaw, yaw, blend);
                    visual.width = Mathf.Lerp(visual.width, width, blend);
                    visual.flip = Mathf.Lerp(visual.flip, flip, blend);
                }

                visual.role = target.role;
                visual.seat = target.seat;
                visual.seen = true;
            }

            removeBuffer.Clear();
            foreach (KeyValuePair<long, Visual> pair in visuals)
            {
                Visual visual = pair.Value;
                if (!visual.seen && !visual.exiting)
                {
                    // A slot card that vanished with a known winner and a pile pose flies face
                    // down to that pile; any other vanished card is destroyed at once.
                    if (visual.role == Role.Slot && visual.face >= 0
                        && trickWinners.TryGetValue(visual.face, out int winner)
                        && TryGetPilePose(winner, out Vector3 pile, out float pileYaw, out float pileWidth))
                    {
                        visual.exiting = true;
                        StartTween(visual, pile, pileYaw, pileWidth, 1f, collectSeconds, flightLift * 0.5f, now);
                    }
                    else
                    {
                        removeBuffer.Add(pair.Key);
                        continue;
                    }
                }

                if (visual.tweening)
                {
                    StepTween(visual, now);
                }

                // Exiting cards are destroyed as soon as their flight ends.
                if (visual.exiting && !visual.tweening)
                {
                    removeBuffer.Add(pair.Key);
                    continue;
                }

                ApplyPose(visual.transform, visual.position, visual.yaw, visual.width, visual.flip);
            }

            foreach (long key in removeBuffer)
            {
                if (visuals.TryGetValue(key, out Visual visual))
                {
                    if (visual.transform != null)
                    {
                        Destroy(visual.transform.gameObject);
                    }
                    visuals.Remove(key);
                }
            }
        }

        private float RestHeight(Target target, Visual visual)
        {
            switch (target.role)
            {
                case Role.Hand:
                    // Hand cards rise 0.004 per sibling index so later cards overlap earlier ones.
                    return tableHeight + handHeight + target.order * 0.004f;
                case Role.Slot:
                    // Slot cards stack in eight layers of 0.012 by serial: serial 10 lies at 0.004
                    // + 2 * 0.012. The max turns the unset serial -1 into layer 0.
                    return tableHeight + 0.004f + Mathf.Max(0, visual.slotSerial) % 8 * 0.012f;
                default:
                    // Penalty pile cards step up 0.010 each by sibling index.
                    return tableHeight + 0.003f + target.order * 0.010f;
            }
        }

        /// <summary>A small stable skew per face, so a trick never lies dead flat.</summary>
        private static float SlotJitter(int face)
        {
            // For face 2: 2 * 7919 + 13 = 15851, which leaves 4 modulo 13, giving -2 degrees. A
            // face of zero or more always lands between -6 and 6.
            return ((face * 7919 + 13) % 13) - 6f;
        }

        /// <summary>
        /// Where a won slot card is collected to: the winner's fan for another
        /// seat, or beside the local player's panel, drawn at 80 percent size.
        /// </summary>
        private bool TryGetPilePose(int winnerSeat, out Vector3 position, out float yaw, out float width)
        {
            position = default;
            // The yaw is the winner seat's board rotation, whether the pile is a fan or the local
            // spot.
            yaw = SeatYaw[winnerSeat];
            width = 0f;

            if (winnerSeat != 0)
            {
                Fan fan = fans[winnerSeat];
                if (!fan.hasPose)
                {
                    return false;
                }

                position = fan.endPosition;
                width = fan.endWidth * 0.8f;
                return true;
            }

            RectTransform panel = playerPanels[0];
            if (panel == null)
            {
                return false;
            }

            float scale = ContentScale;
            Vector2 panelCenter = ScreenCenter(panel);
            // The local pile sits right of the bottom panel, half its width plus 70 canvas units
            // out, level with its centre.
            Vector2 pileScreen = panelCenter + new Vector2((panel.rect.width * 0.5f + 70f) * scale, 0f);
            float pileHeight = tableHeight + 0.010f;
            position = ScreenToPlane(pileScreen, pileHeight);
            width = FanCardWidth * scale / PixelsPerWorld(pileHeight) * 0.8f;
            return true;
        }

        /// <summary>
        /// Sets the pose outright and cancels any running flight.
        /// </summary>
        private static void Snap(Visual visual, Vector3 position, float yaw, float width, float flip)
        {
            visual.tweening = false;
            visual.position = position;
            visual.yaw = yaw;
            visual.width = width;
            visual.flip = flip;
        }

        private static void StartTween(Visual visual, Vector3 position, float yaw, float width, float flip, float duration, float lift, float now)
        {
            visual.tweening = true;
            visual.tweenStart = now;
            // The floor of 0.01 seconds keeps StepTween from dividing by zero.
            visual.tweenDuration = Mathf.Max(0.01f, duration);
            visual.tweenLift = lift;
            // Every flight starts from the card's present pose, so an interrupted flight continues
            // without a jump.
            visual.fromPosition = visual.position;
            visual.fromYaw = visual.yaw;
            visual.fromWidth = visual.width;
            visual.fromFlip = visual.flip;
            visual.toPosition = position;
            visual.toYaw = yaw;
            visual.toWidth = width;
            visual.toFlip = flip;
        }

        /// <summary>A smoothstep carry that crests <see cref="Visual.tweenLift"/> in the middle.</summary>
        private static void StepTween(Visual visual, float now)
        {
            // Halfway through, t = 0.5 gives eased 0.5 and the full lift; at t = 0.25 eased is
            // about 0.156 and the lift about 71 percent.
            float t = Mathf.Clamp01((now - visual.tweenStart) / visual.tweenDuration);
            float eased = t * t * (3f - 2f * t);
            visual.position = Vector3.Lerp(visual.fromPosition, visual.toPosition, eased)
                + Vector3.up * (visual.tweenLift * Mathf.Sin(t * Mathf.PI));
            visual.yaw = Mathf.LerpAngle(visual.fromYaw, visual.toYaw, eased);
            visual.width = Mathf.Lerp(visual.fromWidth, visual.toWidth, eased);
            visual.flip = Mathf.Lerp(visual.fromFlip, visual.toFlip, eased);
            if (t >= 1f)
            {
                visual.tweening = false;
            }
        }

        private static void ApplyPose(Transform card, Vector3 position, float yaw, float width, float flip)
        {
            // flip runs from 0 (face up) to 1 (rolled over); the card is raised by its scaled
            // thickness in proportion while rolled up to 180 degrees about z.
            float faceSpan = CardThickness * width;
            card.position = position + Vector3.up * (faceSpan * flip);
            card.rotation = Quaternion.Euler(0f, yaw, 0f) * Quaternion.Euler(0f, 0f, 180f * flip);
            // Uniform scale by the world width, with CardAspect giving the mesh's height relative
            // to its width.
            card.localScale = new Vector3(width, width, width);
        }

        private GameObject CreateCardObject(string objectName, int face)
        {
            var card = new GameObject(objectName);
            card.transform.SetParent(cardRoot, false);
            card.AddComponent<MeshFilter>().sharedMesh = cardMesh;
            MeshRenderer renderer = card.AddComponent<MeshRenderer>();
            // The material order must match the mesh's front, back and edge submeshes.
            Material front = face >= 0 ? GetFaceMaterial(face) : backMaterial;
            renderer.sharedMaterials = new[] { front, backMaterial, edgeMaterial };
            return card;
        }

        private Material GetFaceMaterial(int face)
        {
            // One clone per face, built on first use and rebuilt if it was destroyed.
            if (faceMaterials.TryGetValue(face, out Material cached) && cached != null)
            {
                return cached;
            }

            Sprite sprite = KingCardVisuals.GetFace(face / SuitStride, face % SuitStride);
            cached = new Material(faceMaterial) { name = "King3D Face " + face };
            if (sprite != null)
            {
                cached.mainTexture = sprite.texture;
            }
            faceMaterials[face] = cached;
            return cached;
        }

        private void UpdateGlow()
        {
            UnityEngine.UI.Image glowImage = null;
            if (tableRect != null)
            {
                Transform glowTransform = tableRect.Find("LeadCardGlow");
                if (glowTransform != null)
                {
                    glowImage = glowTransform.GetComponent<UnityEngine.UI.Image>();
                }
            }

            Visual lead = null;
            if (glowImage != null && glowImage.isActiveAndEnabled)
            {
                // The flat glow is hidden while its placement is still read to find the lead slot.
                glowImage.canvasRenderer.SetAlpha(0f);
                Vector2 position = glowImage.rectTransform.anchoredPosition;
                // The lead slot: the greater of the glow's two axis offsets, on the
                // side it was placed, names it.
                int leadSeat = Mathf.Abs(position.x) > Mathf.Abs(position.y)
                    ? (position.x > 0f ? 1 : 3)
                    : (position.y > 0f ? 2 : 0);
                foreach (Visual visual in visuals.Values)
                {
                    if (visual.role == Role.Slot && visual.seat == leadSeat && !visual.exiting)
                    {
                        lead = visual;
                        break;
                    }
                }
            }

            // The glow shows only for a lead card at rest, so it never trails a card in flight.
            if (lead == null || lead.tweening || glowMaterial == null)
            {
                if (glow != null && glow.gameObject.activeSelf)
                {
                    glow.gameObject.SetActive(false);
                }
                return;
            }

            if (glow == null)
            {
                var glowObject = new GameObject("King3D Lead Glow");
                glowObject.transform.SetParent(transform, false);
                glowObject.AddComponent<MeshFilter>().sharedMesh = cardMesh;
                MeshRenderer renderer = glowObject.AddComponent<MeshRenderer>();
                renderer.sharedMaterials = new[] { glowMaterial, glowMaterial, glowMaterial };
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;
                glow = glowObject.transform;
            }

            if (!glow.gameObject.activeSelf)
            {
                glow.gameObject.SetActive(true);
            }

            // 7.5 percent wider than the lead card, laid 0.001 above the table, beneath it.
            float span = lead.width * 1.075f;
            glow.position = new Vector3(lead.position.x, tableHeight + 0.001f, lead.position.z);
            glow.rotation = Quaternion.Euler(0f, lead.yaw, 0f);
            glow.localScale = new Vector3(span, span * 0.08f, span * 0.975f);
        }

        /// <summary>
        /// Hand is the local hand, Slot a card on the table, Penalty a card in a penalty pile.
        /// </summary>
        private enum Role
        {
            Hand,
            Slot,
            Penalty
        }

        /// <summary>
        /// One frame's reading of a card on the canvas; seat is a relative seat for Slot and
        /// Penalty and 0 for Hand, and order is the sibling index used for stacking.
        /// </summary>
        private struct Target
        {
            public Role role;
            public int seat;
            public int face;
            public Vector2 screen;
            public float angle;
            public float widthPx;
            public int order;
            public bool faceDown;
        }

        /// <summary>
        /// The lasting 3D card behind a key: its current pose, where it was last placed, and its
        /// flight from the from values to the to values.
        /// </summary>
        private sealed class Visual
        {
            public long key;
            public int face;
            public Transform transform;
            public Role role;
            public int seat;
            /// <summary>
            /// seen marks visuals that had a target this frame; exiting marks a card flying to a
            /// winner's pile, destroyed when it lands.
            /// </summary>
            public bool seen;
            public bool exiting;
            public int slotSerial;
            public Vector3 position;
            public float yaw;
            public float width;
            public float flip;
            public bool tweening;
            public float tweenStart;
            public float tweenDuration;
            public float tweenLift;
            public Vector3 fromPosition;
            public Vector3 toPosition;
            public float fromYaw;
            public float toYaw;
            public float fromWidth;
            public float toWidth;
            public float fromFlip;
            public float toFlip;
        }

        /// <summary>
        /// One opponent's row of back cards; hasPose is false when its panel or the table is
        /// missing, and the end values copy the last card's pose.
        /// </summary>
        private sealed class Fan
        {
            public readonly List<Transform> cards = new List<Transform>();
            public Vector3 endPosition;
            public float endYaw;
            public float endWidth;
            public bool hasPose;
        }
    }
}
