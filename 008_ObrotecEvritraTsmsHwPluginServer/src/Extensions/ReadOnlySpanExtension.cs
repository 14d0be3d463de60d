/*
 * Lazily splits a byte array on a delimiter byte, 0x1f by default, decoding each segment as UTF-8.
 */
using System.Text;
using Obrotec.Evritra.Tsms.HwPluginServer.Exceptions;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Extensions;

internal static class ReadOnlySpanExtension
{
    public static IEnumerable<string> SplitFromUTF8(this byte[] data, byte delimiter = 0x1f)
    {
        int startIndex = 0;
        for (int i = 0; i < data.Length; i++)
        {
            if (data[i] != delimiter) continue;
            yield return Encoding.UTF8.GetString(data[startIndex..i]);
            startIndex = i + 1;
        }
        // The tail is always yielded, so n delimiters produce n + 1 strings, and empty input
        // yields one empty string.
        yield return Encoding.UTF8.GetString(data[startIndex..]);
    }
}
