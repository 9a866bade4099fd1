// Stand-in for BestHTTP's HTTPManager and HTTPProxy: the proxy that later requests go through (null: direct).
using System;

namespace BestHTTP
{
    public static class HTTPManager
    {
        public static HTTPProxy Proxy { get; set; }
    }

    public class HTTPProxy
    {
        public HTTPProxy(Uri address) { Address = address; }
        public Uri Address { get; }
    }
}
