using UnityEngine;
using UnityEngine.UI;

namespace BradaRo.King
{
    /// <summary>
    /// Lays the King table out flat from the latest state the server sent: the local hand, the
    /// trick in the four slots by seat, the lead glow and the penalty piles. The seats are drawn
    /// relative to the local player, who always sits at the bottom.
    /// </summary>
    public sealed class KingGameController : MonoBehaviour
    {
        private static readonly string[] SlotNames = { "BottomCard", "RightCard", "TopCard", "LeftCard" };
        private static readonly string[] PenaltyNames = { "PenaltyBottom", "PenaltyRight", "PenaltyTop", "PenaltyLeft" };
        private static readonly KingTableCardDto[] NoCards = new KingTableCardDto[0];

        [SerializeField] private Vector2 handCardSize = new Vector2(128f, 192f);
        [SerializeField] private float handSpacing = 64f;
        [SerializeField] private Vector2 penaltyCardSize = new Vector2(48f, 72f);
        [SerializeField] private float penaltyStep = 16f;

        private KingTableCardDto pendingCard;

        public KingInitialStateDto LatestState { get; private set; }

        /// <summary>Every state the King server sends comes in here.</summary>
        public void ApplyState(KingInitialStateDto state)
        {
            LatestState = state;
            // The tapped card counts as played once the server's state no longer has it in hand.
            if (pendingCard != null && IndexOf(state.hand ?? NoCards, pendingCard) < 0)
            {
                pendingCard = null;
            }

            LayOutHand(state.hand ?? NoCards);
            LayOutTrick(state);
            LayOutPiles(state.penaltyCards ?? NoCards);
        }

        /// <summary>The hand card the player tapped, while no state has shown it played.</summary>
        public bool TryGetPendingLocalCard(out int suit, out int rank)
        {
            suit = pendingCard != null ? pendingCard.suit : 0;
            rank = pendingCard != null ? pendingCard.rank : 0;
            return pendingCard != null;
        }

        private void Play(KingTableCardDto card)
        {
            // One card at a time: a second tap waits until the server has taken the first.
            if (pendingCard == null)
            {
                pendingCard = card;
            }
        }

        private void LayOutHand(KingTableCardDto[] hand)
        {
            Transform container = Clear(transform.Find("LocalHand"));
            for (int index = 0; index < hand.Length; index++)
            {
                KingTableCardDto card = hand[index];
                Image image = AddCard(container, card, handCardSize);
                King3DView.ApplyHandFan(image.rectTransform, index, hand.Length, handSpacing);
                image.gameObject.AddComponent<Button>().onClick.AddListener(() => Play(card));
            }
        }

        private void LayOutTrick(KingInitialStateDto state)
        {
            // The completed trick stays on the table until the first card of the next one.
            KingTableCardDto[] trick = state.currentTrick != null && state.currentTrick.Length > 0
                ? state.currentTrick : state.completedTrick ?? NoCards;
            Transform table = transform.Find("CardTable");
            foreach (string slot in SlotNames)
            {
                table.Find(slot).GetComponent<Image>().sprite = null;
            }

            foreach (KingTableCardDto card in trick)
            {
                table.Find(SlotNames[RelativeSeat(card.seatIndex)]).GetComponent<Image>().sprite =
                    KingCardVisuals.GetFace(card.suit, card.rank);
            }

            var glow = (RectTransform)table.Find("LeadCardGlow");
            glow.gameObject.SetActive(trick.Length > 0);
            if (trick.Length > 0)
            {
                glow.anchoredPosition = ((RectTransform)table.Find(SlotNames[RelativeSeat(trick[0].seatIndex)])).anchoredPosition;
            }
        }

        private void LayOutPiles(KingTableCardDto[] penaltyCards)
        {
            foreach (string pile in PenaltyNames)
            {
                Clear(transform.Find(pile));
            }

            foreach (KingTableCardDto card in penaltyCards)
            {
                Transform pile = transform.Find(PenaltyNames[RelativeSeat(card.seatIndex)]);
                // Each card overlaps the one before, so the pile grows sideways.
                AddCard(pile, card, penaltyCardSize).rectTransform.anchoredPosition =
                    new Vector2(pile.childCount * penaltyStep, 0f);
            }
        }

        private int RelativeSeat(int seatIndex)
        {
            return (seatIndex - LatestState.playerSeat + 4) % 4;
        }

        private static int IndexOf(KingTableCardDto[] cards, KingTableCardDto card)
        {
            for (int index = 0; index < cards.Length; index++)
            {
                if (cards[index].suit == card.suit && cards[index].rank == card.rank)
                {
                    return index;
                }
            }

            return -1;
        }

        private static Image AddCard(Transform container, KingTableCardDto card, Vector2 size)
        {
            var image = new GameObject(card.suit + "_" + card.rank, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            image.rectTransform.SetParent(container, false);
            image.rectTransform.sizeDelta = size;
            image.sprite = KingCardVisuals.GetFace(card.suit, card.rank);
            return image;
        }

        /// <summary>
        /// Destroying waits for the end of the frame, so the old cards are taken out of the
        /// container first; until then they would be laid out and seen beside the new ones.
        /// </summary>
        private static Transform Clear(Transform container)
        {
            foreach (Transform child in container)
            {
                child.SetParent(null, false);
                Destroy(child.gameObject);
            }

            return container;
        }
    }
}
