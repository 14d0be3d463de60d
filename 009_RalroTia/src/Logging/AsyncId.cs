/*
 * Holds an id in an AsyncLocal so it flows with the awaits of the context that set it; Get returns
 * "" when unset.
 */
using System.Threading;

namespace RalroTia.Logging
{
    public static class AsyncId
    {
        internal static AsyncLocal<string> asyncId = new AsyncLocal<string>();

        public static string Get()
        {
            return asyncId.Value ?? "";
        }

        public static void Set(string id)
        {
            asyncId.Value = id;
        }
    }
}
