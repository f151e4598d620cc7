namespace BusinessObjects.BusinessObjects
{
    /// <summary>Currency Symbol row with catalog metadata, used in Portfolio → Bot picker.</summary>
    public class CurrencySymbolInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int MetaSymbolId { get; set; }
        public string MetaSymbol { get; set; }
        public bool Inverted { get; set; }
        /// <summary>
        /// QuotesUsd marks symbols whose quote side is USD.
        /// </summary>
        public bool QuotesUsd { get; set; }
    }
}
