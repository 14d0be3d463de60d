/*
 * Keeps one output writer per async flow; null means entries are dropped.
 */
namespace Obrotec.Logging;

public static class TestWriters
{
    private static readonly AsyncLocal<Action<string>?> Writers = new();

    internal static Action<string>? GetWriter() => Writers.Value;
}
