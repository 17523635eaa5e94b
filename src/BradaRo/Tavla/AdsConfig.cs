namespace BradaRo.Tavla
{
    /// <summary>Whether the game scenes show banner ads.</summary>
    public static class AdsConfig
    {
        /// <summary>On unless a build or a setting turns it off.</summary>
        public static bool Enabled { get; set; } = true;
    }
}
