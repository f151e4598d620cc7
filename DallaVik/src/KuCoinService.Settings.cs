namespace DallaVik
{
    public partial class KuCoinService
    {
        /// <summary>
        /// Futures and spot tickets come from separate ranges starting at 100 and 400, as on the
        /// other crypto sources; balance rows continue from the futures start.
        /// </summary>
        private const long FuturesTicketIdStart = 100;
        private const long SpotTicketIdStart = 400;

        /// <summary>
        /// How long a fetched ticker is reused before the exchange is asked again.
        /// </summary>
        private const int TickerCacheDurationSeconds = 30;
    }
}
