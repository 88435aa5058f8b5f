/*
 * Event data that carries either an exception or the fetcher, depending on which constructor built
 * it. The other property stays null.
 */
using System;

namespace Alpha.Net
{
    public class WebPageFetcherArgs : EventArgs
    {
        public Exception DetailInfo { get; set; }
        public WebPageFetcher Fetcher { get; set; }
        public WebPageFetcherArgs(Exception e)
        {
            this.DetailInfo = e;
        }
        public WebPageFetcherArgs(WebPageFetcher fetcher)
        {
            this.Fetcher = fetcher;
        }
    }
}
