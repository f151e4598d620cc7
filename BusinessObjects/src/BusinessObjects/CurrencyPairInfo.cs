namespace BusinessObjects.BusinessObjects
{
    /// <summary>Describes the currency pair that Investment Bot uses for a Currency Symbol.
    /// <see cref="Symbol"/> is XXXYYY, for example BTCUSDT.
    /// When <see cref="Inverted"/> is true the underlying instrument is YYYXXX
    /// (for example USDTBTC; described as inverse in the UI).</summary>
    public class CurrencyPairInfo
    {
        public string Symbol { get; set; }
        /// <summary>
        /// When true, prices from the YYYXXX instrument must be inverted (1/price) before being
        /// used as XXXYYY.
        /// </summary>
        public bool Inverted { get; set; }
    }
}
