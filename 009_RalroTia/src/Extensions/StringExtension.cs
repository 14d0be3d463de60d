/*
 * Replaces each run of whitespace with the replacement, empty by default, so "a  b\tc" becomes
 * "abc".
 */
using System.Text.RegularExpressions;

namespace RalroTia.Extensions;

public static partial class StringExtension
{
    [GeneratedRegex(@"\s+")]
    private static partial Regex WhitespaceRegex();

    public static string ReplaceWhitespace(this string input, string replacement = "") =>
        WhitespaceRegex().Replace(input, replacement);
}
