using System;
using System.Net;
using System.Text;

namespace Alpha.Net
{
    /// <summary>
    /// Downloads one web page with HttpWebRequest's asynchronous calls and raises Completed when
    /// it is done: with the fetcher, whose PageText then holds the page, or with the exception
    /// that stopped the download.
    /// </summary>
    public class WebPageFetcher
    {
        string url;
        string pageText = null;
        // One decoder for the whole download keeps a character that is split between two reads.
        readonly Decoder decoder = Encoding.UTF8.GetDecoder();

        public WebPageFetcher(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Null until the download has completed.
        /// </summary>
        public string PageText
        {
            get { return pageText; }
        }

        public event EventHandler<WebPageFetcherArgs> Completed;

        /// <summary>
        /// Starts the download and returns at once; Completed is raised on a pool thread.
        /// </summary>
        public void Fetch()
        {
            HttpWebRequestState state = new HttpWebRequestState();
            try
            {
                state.Request = (HttpWebRequest)WebRequest.Create(url);
                state.Request.BeginGetResponse(OnResponse, state);
            }
            catch (Exception e)
            {
                OnCompleted(new WebPageFetcherArgs(e));
            }
        }

        void OnResponse(IAsyncResult result)
        {
            HttpWebRequestState state = (HttpWebRequestState)result.AsyncState;
            try
            {
                // An HTTP error status throws a WebException here.
                state.Response = (HttpWebResponse)state.Request.EndGetResponse(result);
                state.ResponseStream = state.Response.GetResponseStream();
                state.ResponseStream.BeginRead(state.Buffer, 0, state.Buffer.Length, OnRead, state);
            }
            catch (Exception e)
            {
                Fail(state, e);
            }
        }

        void OnRead(IAsyncResult result)
        {
            HttpWebRequestState state = (HttpWebRequestState)result.AsyncState;
            try
            {
                int read = state.ResponseStream.EndRead(result);
                if (read > 0)
                {
                    char[] chars = new char[decoder.GetCharCount(state.Buffer, 0, read)];
                    decoder.GetChars(state.Buffer, 0, read, chars, 0);
                    state.Data.Append(chars);
                    state.ResponseStream.BeginRead(state.Buffer, 0, state.Buffer.Length, OnRead, state);
                    return;
                }
                state.Response.Close();
            }
            catch (Exception e)
            {
                Fail(state, e);
                return;
            }
            pageText = state.Data.ToString();
            OnCompleted(new WebPageFetcherArgs(this));
        }

        void Fail(HttpWebRequestState state, Exception e)
        {
            if (state.Response != null)
            {
                state.Response.Close();
            }
            OnCompleted(new WebPageFetcherArgs(e));
        }

        void OnCompleted(WebPageFetcherArgs args)
        {
            if (Completed != null)
            {
                Completed(this, args);
            }
        }
    }
}
