namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The product-news web service that the home page asks.
    /// </summary>
    public static class WhatsNewQueryService
    {
        /// <summary>Whether the service's site can be reached.</summary>
        public enum InternetStatus
        {
            Undefined,
            IsOnline,
            IsOffline
        }
    }
}
