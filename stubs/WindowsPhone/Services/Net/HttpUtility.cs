// Stand-in for Silverlight's System.Net.HttpUtility, over .NET's WebUtility.
namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url) { return WebUtility.UrlEncode(url); }
    }
}
