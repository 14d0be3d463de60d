/*
 * Pulls the next element from an enumerator. The strict form throws when the sequence is
 * exhausted, and the Try form returns false with a null value instead.
 */
using System.Diagnostics.CodeAnalysis;
using Obrotec.Evritra.Tsms.HwPluginServer.Exceptions;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Extensions;

internal static class EnumeratorExtension
{
    public static T TakeOne<T>(this IEnumerator<T> enumerator)
        where T : class
    {
        if (enumerator.TryTakeOne(out var value))
            return value;

        // Through its ArgumentException base, this exception maps to BadRequestInvalidArgument in
        // ToTsmsReturnCode.
        throw new ArgumentNotProvidedException($"No more {typeof(T).Name} elements found.");
    }

    public static bool TryTakeOne<T>(this IEnumerator<T> enumerator, [NotNullWhen(true)] out T? value)
        where T : class
    {
        if (enumerator.MoveNext())
        {
            value = enumerator.Current;
            return true;
        }

        value = null;
        return false;
    }
}
