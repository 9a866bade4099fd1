// Stand-in for BestHTTP's cache service: the stand-in keeps no HTTP cache, so there is nothing to clear.
namespace BestHTTP.Caching
{
    public static class HTTPCacheService
    {
        public static void BeginClear() { }
    }
}
