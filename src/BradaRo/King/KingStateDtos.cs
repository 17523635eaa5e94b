using System;

namespace BradaRo.King
{
    /// <summary>A card as the King game server sends it; the ace is rank 14.</summary>
    [Serializable]
    public class KingTableCardDto
    {
        public int suit;
        public int rank;
        public int seatIndex;
    }

    /// <summary>The table as the King game server sends it to one player; field names are JsonUtility's.</summary>
    [Serializable]
    public class KingInitialStateDto
    {
        public int playerSeat;
        public int dealNumber;
        public KingTableCardDto[] hand;
        // In the order played, so the first card is the lead.
        public KingTableCardDto[] currentTrick;
        public KingTableCardDto[] completedTrick;
        public int completedTrickWinnerSeat;
        public bool isComplete;
        public bool isCancelled;
        // The cards of this deal that count against the seat that took them (seatIndex is the
        // taker); which cards count is the contract's rule, so only the server knows it.
        public KingTableCardDto[] penaltyCards;
    }
}
