namespace BradaRo.Okey
{
    /// <summary>
    /// Tile numbering: a kind is colour * 13 + number - 1 (colours 0-3: red, yellow, blue, black);
    /// tile ids 0-103 are the two copies of the 52 kinds (id % 52 is the kind), 104 and 105 the
    /// false jokers.
    /// </summary>
    public static class OkeyTiles
    {
        public const int Count = 106;
        public const int FalseJoker = 104;

        public static int MakeKind(int colour, int number) => colour * 13 + number - 1;

        public static int Colour(int kind) => kind / 13;

        public static int Number(int kind) => kind % 13 + 1;

        /// <summary>A real okey: a tile of the okey's kind (a false joker is not one).</summary>
        public static bool IsWild(int tile, int okeyKind) => tile < FalseJoker && tile % 52 == okeyKind;

        /// <summary>The kind the tile counts as; a false joker stands for the okey's kind.</summary>
        public static int EffectiveKind(int tile, int okeyKind) => tile >= FalseJoker ? okeyKind : tile % 52;
    }
}
