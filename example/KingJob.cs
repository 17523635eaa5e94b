/*
 * Builds the King table scene in code and feeds KingGameController states from a seeded deal that
 * Table plays out locally. It then reports what King3DView shows. For each 3D card this is its
 * face, the flat UI image it matches (role and screen seat), its screen position and flip, whether
 * it moved over one frame, and its distance from that image. Run follows one trick from the local
 * tap through to collection, then a fresh deal, then the second look. Print must follow each state
 * change, and Cards itself advances one frame to detect motion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BradaRo.King;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The `king` job: King3DView shows the King table that KingGameController lays out flat as 3D
/// cards, flying them between the hands, the trick's slots and the penalty piles.
/// </summary>
public static class KingJob
{
    public const int Seed = 7;
    public const int LocalSeat = 2;
    /// <summary>
    /// Slots, Piles, Panels and SeatNames are indexed by screen position: 0 bottom (the local
    /// seat), then right, top and left. An absolute seat s maps to (s - LocalSeat + 4) % 4, so seat
    /// 3 is on the right and seat 0 at the top.
    /// </summary>
    public static readonly string[] Slots = { "BottomCard", "RightCard", "TopCard", "LeftCard" };
    public static readonly string[] Piles = { "PenaltyBottom", "PenaltyRight", "PenaltyTop", "PenaltyLeft" };
    private static readonly string[] Panels = { "PlayerBottom", "PlayerRight", "PlayerTop", "PlayerLeft" };
    private static readonly string[] SeatNames = { "bottom", "right", "top", "left" };

    /// <summary>The "KingGame" scene as its file holds it.</summary>
    public static void Build()
    {
        RectTransform canvas = Ui.Canvas();
        Ui.Stretch("Background", canvas).gameObject.AddComponent<Image>().color = new Color32(38, 3, 16, 255);
        RectTransform content = Ui.Stretch("KingTable", canvas);
        content.gameObject.AddComponent<Image>().color = new Color32(20, 2, 9, 255);
        content.gameObject.AddComponent<KingGameController>();
        Transform table = Ui.Image("CardTable", content, new Vector2(0f, 40f), new Vector2(760f, 480f), new Color32(60, 8, 26, 255)).transform;
        Ui.Image("LeadCardGlow", table, Vector2.zero, new Vector2(140f, 206f), new Color32(255, 214, 110, 255));
        // Slot offsets follow the same bottom, right, top, left order as Slots, so each slot image
        // lands on its own side of the table.
        Vector2[] slotAt = { new Vector2(0f, -120f), new Vector2(220f, 0f), new Vector2(0f, 120f), new Vector2(-220f, 0f) };
        for (int seat = 0; seat < 4; seat++) Ui.Image(Slots[seat], table, slotAt[seat], new Vector2(128f, 192f), Color.white);
        Ui.Image("LocalHand", content, new Vector2(0f, -400f), new Vector2(1100f, 260f), new Color32(30, 4, 12, 255));
        Vector2[] panelAt = { new Vector2(-720f, -400f), new Vector2(700f, 40f), new Vector2(0f, 330f), new Vector2(-700f, 40f) };
        Vector2[] pileAt = { new Vector2(620f, -400f), new Vector2(700f, -200f), new Vector2(-360f, 330f), new Vector2(-700f, -200f) };
        for (int seat = 0; seat < 4; seat++)
        {
            Ui.Image(Panels[seat], content, panelAt[seat], new Vector2(seat == 2 ? 300f : 140f, 90f), new Color32(92, 14, 38, 255));
            Ui.Rect(Piles[seat], content, pileAt[seat], new Vector2(220f, 80f));
        }

        // The camera sits 10 up and is pitched 90° to look straight down, so its up axis is world
        // +z. Screen x therefore follows world x, and screen y follows world z.
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.transform.SetPositionAndRotation(new Vector3(0f, 10f, 0f), Quaternion.Euler(90f, 0f, 0f));
        var cloth = new GameObject("Table Cloth");
        // The meshes are new, empty meshes that carry only a name; the output reports names and
        // materials.
        cloth.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Cloth" };
        cloth.AddComponent<MeshRenderer>().sharedMaterial = Lit("Cloth");

        var view = new GameObject("King3D").AddComponent<King3DView>();
        Material back = Lit("King3D Back");
        back.mainTexture = Resources.Load<Texture2D>("KingCards/back");
        // The view's camera, mesh and materials are filled in by field name before any frame runs.
        Host.Set(view, "viewCamera", camera);
        Host.Set(view, "cardMesh", new Mesh { name = "Card" });
        Host.Set(view, "faceMaterial", Lit("King3D Face"));
        Host.Set(view, "backMaterial", back);
        Host.Set(view, "edgeMaterial", Lit("King3D Edge"));
        Host.Set(view, "glowMaterial", Lit("King3D Glow"));
    }

    /// <summary>
    /// Each call makes a new URP Lit material, so each part can be told apart by its material name.
    /// </summary>
    private static Material Lit(string name) => new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name };

    /// <summary>Loads the scene and hands the controller the deal; the view starts on the next frame.</summary>
    public static KingGameController Load(Table table)
    {
        // Registering and loading on every call rebuilds the whole scene, which is how Run gets a
        // fresh view for the second look.
        Host.RegisterScene("KingGame", Build);
        Host.LoadScene("KingGame");
        var controller = Object.FindAnyObjectByType<KingGameController>();
        // The state is applied right after loading, before any frame. The two frames that follow
        // let the view build its cards from it.
        controller.ApplyState(table.State());
        Host.RunFrames(2);
        return controller;
    }

    /// <summary>
    /// Stands in for the King server: a seeded deal played out, each state sent as JSON as the local
    /// seat sees it. The contract is "erkek almaz": kings and jacks count against their taker.
    /// </summary>
    public sealed class Table
    {
        /// <summary>
        /// Hands are indexed by absolute seat, 0 to 3.
        /// </summary>
        private readonly List<KingTableCardDto>[] hands = new List<KingTableCardDto>[4];
        private readonly List<KingTableCardDto> trick = new List<KingTableCardDto>();
        private readonly List<KingTableCardDto> penalties = new List<KingTableCardDto>();
        private readonly int deal;
        /// <summary>
        /// Holds the last finished trick and stays null until one is complete.
        /// </summary>
        private KingTableCardDto[] completed;
        // Until the first trick is won, the local seat leads.
        private int winner = LocalSeat;

        public Table(int seed, int deal)
        {
            this.deal = deal;
            var random = new System.Random(seed);
            // The cards 0 to 51 are shuffled by a seeded Random, so the same seed gives the same
            // deal. Card c becomes suit c / 13 and rank c % 13 + 2, so ranks run from 2 to 14; for
            // example, 37 becomes suit 2, rank 13.
            List<int> deck = Enumerable.Range(0, 52).OrderBy(_ => random.Next()).ToList();
            // Each seat takes the next 13 cards and sorts them by card number, which groups the
            // hand by suit and then by ascending rank.
            for (int seat = 0; seat < 4; seat++)
                hands[seat] = deck.Skip(seat * 13).Take(13).OrderBy(c => c)
                    .Select(c => new KingTableCardDto { suit = c / 13, rank = c % 13 + 2, seatIndex = seat }).ToList();
        }

        public List<KingTableCardDto> Hand(int seat) => hands[seat];
        public int Winner => winner;
        /// <summary>
        /// While a trick is open, the next seat is the leader plus the number of cards played, mod
        /// 4; for example, leader 2 with two cards down gives (2 + 2) % 4 = 0. With the trick
        /// empty, the last winner leads.
        /// </summary>
        public int Turn => trick.Count > 0 ? (trick[0].seatIndex + trick.Count) % 4 : winner;

        public void Play(KingTableCardDto card)
        {
            // The card is removed from its seat's hand by matching suit and rank; First throws if
            // the seat does not hold it.
            hands[card.seatIndex].Remove(hands[card.seatIndex].First(c => c.suit == card.suit && c.rank == card.rank));
            trick.Add(card);
            if (trick.Count < 4) return;
            completed = trick.ToArray();
            // Cards outside the led suit are ignored, and the highest rank in the led suit wins.
            winner = trick.Where(c => c.suit == trick[0].suit).OrderBy(c => c.rank).Last().seatIndex;
            // Ranks 11 and 13 are copied into penalties, tagged with the winner's seat rather than
            // the seat that played them.
            foreach (KingTableCardDto c in trick.Where(c => c.rank == 11 || c.rank == 13))
                penalties.Add(new KingTableCardDto { suit = c.suit, rank = c.rank, seatIndex = winner });
            // The trick is cleared only after completed has taken its copy, so State reports an
            // empty current trick alongside the finished one.
            trick.Clear();
        }

        /// <summary>The seat whose turn it is plays its highest card of the led suit, else its highest.</summary>
        public void PlayNext()
        {
            List<KingTableCardDto> hand = hands[Turn];
            // follow is the hand's cards in the led suit. When the trick is empty or the seat has
            // none of that suit, the whole hand is used, and Last after ordering by rank takes the
            // highest card.
            List<KingTableCardDto> follow = trick.Count > 0 ? hand.Where(c => c.suit == trick[0].suit).ToList() : hand;
            Play((follow.Count > 0 ? follow : hand).OrderBy(c => c.rank).Last());
        }

        /// <summary>
        /// The JSON round trip gives the controller newly deserialized objects, so later plays on
        /// the table do not change a state it already holds.
        /// </summary>
        public KingInitialStateDto State() => JsonUtility.FromJson<KingInitialStateDto>(JsonUtility.ToJson(new KingInitialStateDto
        {
            playerSeat = LocalSeat,
            dealNumber = deal,
            hand = hands[LocalSeat].ToArray(),
            currentTrick = trick.ToArray(),
            completedTrick = completed,
            completedTrickWinnerSeat = winner,
            penaltyCards = penalties.ToArray()
        }));
    }

    /// <summary>A 3D card as the screen shows it, and the flat card it stands for.</summary>
    public sealed class Card3D
    {
        /// <summary>
        /// Face is "suit_rank", matching the flat images' sprite names, or "back"; Role and Seat
        /// are filled in by FlatCard.
        /// </summary>
        public string Face;
        public string Role;
        public int Seat;
        public Vector2 Screen;
        /// <summary>
        /// Flip is the angle between the card's up axis and world up, as a fraction of half a turn:
        /// 0 when level and face up, 0.5 on edge, 1 when upside down.
        /// </summary>
        public float Flip;
        public bool Flying;
        /// <summary>Pixels from its flat card's centre; NaN once the flat card is gone.</summary>
        public float OffFlat;
    }

    /// <summary>The 3D cards other than the fans, watched over one frame to tell which still move on screen.</summary>
    public static List<Card3D> Cards()
    {
        var view = Object.FindAnyObjectByType<King3DView>();
        var controller = Object.FindAnyObjectByType<KingGameController>();
        Camera camera = Object.FindAnyObjectByType<Camera>();
        Transform root = view.transform.Find("King3D Cards");
        // Screen positions are taken before and after one frame. A card that moved more than 0.1
        // px, or appeared during that frame, counts as flying.
        var before = new Dictionary<Transform, Vector2>();
        foreach (Transform card in root) before[card] = camera.WorldToScreenPoint(card.position);
        Host.RunFrames(1);
        var cards = new List<Card3D>();
        foreach (Transform card in root)
        {
            // Only children named "Card n" are cards; fans and other children are skipped. The
            // number holds suit * 16 + rank, and negative values mean a back; for example, "Card
            // 45" gives 45 / 16 = 2 and 45 % 16 = 13, so the face is "2_13".
            if (!card.name.StartsWith("Card ")) continue;
            int face = int.Parse(card.name.Substring(5));
            var c = new Card3D
            {
                Face = face < 0 ? "back" : face / 16 + "_" + face % 16,
                Screen = camera.WorldToScreenPoint(card.position),
                Flip = Mathf.Acos(Mathf.Clamp(card.up.y, -1f, 1f)) / Mathf.PI,
                Flying = !before.TryGetValue(card, out Vector2 was) || Vector2.Distance(was, camera.WorldToScreenPoint(card.position)) > 0.1f
            };
            RectTransform flat = FlatCard(controller, c);
            // NaN when FlatCard found no flat image showing this face.
            c.OffFlat = flat == null ? float.NaN : Vector2.Distance(c.Screen, Host.ScreenRect(flat).center);
            cards.Add(c);
        }
        // Sorting by role, then seat, then screen x keeps the printed order stable from one print
        // to the next.
        return cards.OrderBy(c => c.Role).ThenBy(c => c.Seat).ThenBy(c => c.Screen.x).ToList();
    }

    /// <summary>Where the flat table shows the card, the tapped card being shown in the bottom slot.</summary>
    private static RectTransform FlatCard(KingGameController controller, Card3D card)
    {
        Transform table = controller.transform.Find("CardTable");
        // These defaults stay when no flat image shows the face any more.
        card.Role = "leaving";
        card.Seat = -1;
        // The card waiting for the server is checked first, so it is placed in the bottom slot
        // (seat 0) rather than matched to an image that shows the same face.
        if (controller.TryGetPendingLocalCard(out int suit, out int rank) && card.Face == suit + "_" + rank)
        {
            card.Role = "pending";
            card.Seat = 0;
            return (RectTransform)table.Find("BottomCard");
        }
        foreach (Image image in controller.GetComponentsInChildren<Image>())
        {
            // An image matches when its sprite name equals the Face string, so sprites must be
            // named "suit_rank".
            if (image.sprite == null || image.sprite.name != card.Face) continue;
            string place = image.transform.parent.name;
            card.Role = place == "LocalHand" ? "hand" : place == "CardTable" ? "slot" : "pile";
            // Seat is a screen position: 0 for the hand, the index in Slots for a table slot, or
            // the index in Piles for the image's parent. A name found in neither array gives -1,
            // and any parent other than LocalHand or CardTable is reported as a pile.
            card.Seat = place == "LocalHand" ? 0 : place == "CardTable" ? Array.IndexOf(Slots, image.name) : Array.IndexOf(Piles, place);
            return image.rectTransform;
        }
        return null;
    }

    /// <summary>Backs in the right, top and left fans (index 1 to 3).</summary>
    public static int[] Fans()
    {
        Transform root = Object.FindAnyObjectByType<King3DView>().transform.Find("King3D Cards");
        // Index 0 is counted too, but Print reports only indexes 1 to 3.
        return Enumerable.Range(0, 4).Select(seat => root.Cast<Transform>().Count(c => c.name == "Fan " + Panels[seat])).ToArray();
    }

    /// <summary>The slot whose card the 3D glow rims, or -1 while there is none.</summary>
    public static int GlowSeat()
    {
        Transform glow = Object.FindAnyObjectByType<King3DView>().transform.Find("King3D Lead Glow");
        // -1 when the glow object is missing or inactive.
        if (glow == null || !glow.gameObject.activeSelf) return -1;
        Vector2 at = Object.FindAnyObjectByType<Camera>().WorldToScreenPoint(glow.position);
        Transform table = Object.FindAnyObjectByType<KingGameController>().transform.Find("CardTable");
        // Otherwise the glow belongs to whichever slot's on-screen centre is nearest its projected
        // position.
        return Enumerable.Range(0, 4).OrderBy(s => Vector2.Distance(at, Host.ScreenRect((RectTransform)table.Find(Slots[s])).center)).First();
    }

    public static int Run(string[] args)
    {
        Host.Reset();
        // Look 0 is chosen before the first load; the end of Run switches to look 1 and loads
        // again to compare.
        PlayerPrefs.SetInt(GameLooks.KingChoiceKey, 0);
        var table = new Table(Seed, 1);
        KingGameController controller = Load(table);
        Print("deal 1: the local player in seat 2, a hand of 13, each opponent a fan of 13 backs", true);

        // Hands are sorted, so [0] is the local seat's lowest card: the lowest rank of its lowest
        // suit.
        KingTableCardDto lead = table.Hand(LocalSeat)[0];
        // The flat card's button is found by its child name "suit_rank" under LocalHand.
        Host.Tap(controller.transform.Find("LocalHand/" + lead.suit + "_" + lead.rank).GetComponent<Button>());
        Host.RunFrames(6);
        Print($"tapped {lead.suit}_{lead.rank}: pending, on its way to the bottom slot");
        Host.RunSeconds(0.5f);
        Print("the pending card rests in the bottom slot");

        // The table plays the tapped card only now, after the tap, and the state applied next
        // shows it taken. With the local seat leading, the two PlayNext calls are seats 3 and then
        // 0, (2 + 1) % 4 and (2 + 2) % 4.
        table.Play(lead);
        controller.ApplyState(table.State());
        table.PlayNext();
        table.PlayNext();
        controller.ApplyState(table.State());
        Host.RunFrames(6);
        Print("the server took it, and two opponents' cards arrive, flying from their fans");
        Host.RunSeconds(0.5f);
        Print("the played cards rest in their slots; the players who played hold one card fewer");

        // The fourth card completes the trick, and Play records the winner and the penalty cards
        // before clearing the trick.
        table.PlayNext();
        controller.ApplyState(table.State());
        Host.RunSeconds(0.5f);
        // The winner's seat is turned into a screen position; for example, winner 1 gives (1 - 2 +
        // 4) % 4 = 3, "left".
        string winner = $"the {SeatNames[(table.Winner - LocalSeat + 4) % 4]} player (seat {table.Winner})";
        Print($"the trick is complete, won by {winner}: it stays until the next trick starts");

        // The winner leads a card of the next trick, so the state shows that card in the trick
        // with the earlier trick as completed.
        table.PlayNext();
        controller.ApplyState(table.State());
        Host.RunFrames(12);
        Print($"{winner} leads the next trick: the last one flies to the winner's fan, kings and jacks to its pile");
        Host.RunSeconds(0.6f);
        Print("collected: the other cards are gone");

        // A new table with another seed and deal number 2 replaces the whole state at once, with
        // no completed trick and no penalties carried over.
        controller.ApplyState(new Table(Seed + 1, 2).State());
        Host.RunSeconds(0.5f);
        Print("deal 2: a new hand, the table cleared at once");

        PlayerPrefs.SetInt(GameLooks.KingChoiceKey, 1);
        // Reloading rebuilds the scene and the view, so the other look is applied from the start;
        // passing true adds the look line to the print.
        Load(new Table(Seed, 1));
        Print("deal 1 again with the other look", true);
        return 0;
    }

    private static void Print(string title, bool look = false)
    {
        // Cards runs one frame, so Fans and GlowSeat read the state after that frame.
        List<Card3D> cards = Cards();
        int[] fans = Fans();
        int glow = GlowSeat();
        Console.WriteLine($"== {title}");
        Console.WriteLine($"  fans of backs: right {fans[1]}, top {fans[2]}, left {fans[3]}; lead glow: {(glow < 0 ? "none" : "under the " + SeatNames[glow] + " slot")}");
        if (look) Console.WriteLine("  " + Look());
        foreach (Card3D c in cards)
        {
            // An OffFlat under 1 px is reported as sitting on its flat card.
            string flat = float.IsNaN(c.OffFlat) ? "its flat card is gone" : c.OffFlat < 1f ? "on its flat card" : $"{c.OffFlat:0} px from its flat card";
            Console.WriteLine($"  {c.Face,-5} {c.Role,-7} {(c.Seat < 0 ? "" : SeatNames[c.Seat]),-6} at ({c.Screen.x,5:0},{c.Screen.y,5:0}) flip {c.Flip:0.00} {(c.Flying ? "flying " : "resting")} {flat}");
        }
    }

    /// <summary>The cloth, the back and edge the fans' backs wear, and the brand mark on the cloth.</summary>
    private static string Look()
    {
        Material cloth = GameObject.Find("Table Cloth").GetComponent<MeshRenderer>().sharedMaterial;
        // The first child whose name starts with "Fan " supplies the back (material 1) and edge
        // (material 2) printed below; with no fan, that part is left out.
        Transform fan = Object.FindAnyObjectByType<King3DView>().transform.Find("King3D Cards").Cast<Transform>().FirstOrDefault(c => c.name.StartsWith("Fan "));
        Material[] parts = fan != null ? fan.GetComponent<MeshRenderer>().sharedMaterials : null;
        string card = parts == null ? "" : $"; back \"{parts[1].name}\" with {parts[1].mainTexture.name} {parts[1].mainTexture.width}x{parts[1].mainTexture.height}, edge {(Color32)parts[2].color}";
        Transform brand = Object.FindAnyObjectByType<King3DView>().transform.Find("Brand Mark");
        Vector2 at = Object.FindAnyObjectByType<Camera>().WorldToScreenPoint(brand.position);
        string mark = $"; brand mark \"{brand.GetComponent<MeshRenderer>().sharedMaterial.name}\" at ({at.x:0},{at.y:0}) tinted {(Color32)brand.GetComponent<MeshRenderer>().sharedMaterial.color}";
        return $"cloth {(Color32)cloth.color} {(cloth.mainTexture != null ? "with " + cloth.mainTexture.name : "without texture")}{card}{mark}";
    }
}
