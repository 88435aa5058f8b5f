/*
 * Bundles what one web request needs between calls: the request, its response and response stream,
 * a 1024-byte read buffer and a StringBuilder for collected text. The constructor leaves
 * ResponseStream null.
 */
using System;
using System.Text;
using System.IO;
using System.Net;

namespace Alpha.Net
{
    public class HttpWebRequestState
    {
        const int bufferSize = 1024;
        public StringBuilder Data;
        public byte[] Buffer;
        public HttpWebRequest Request;
        public HttpWebResponse Response;
        public Stream ResponseStream;

        public HttpWebRequestState()
        {
            Data = new StringBuilder();
            Buffer = new byte[bufferSize];
            Request = null;
            Response = null;
        }
    }
}
