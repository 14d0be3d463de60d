/*
 * Argument guards shared by the settings classes; each throws on bad input, and only the file
 * check returns a value, the resolved path.
 */
namespace Obrotec.Resources;

internal static class InputValidation
{
    public static void ThrowIfNull(object value, string paramName)
    {
        if (value == null)
        {
            throw new ArgumentNullException(paramName);
        }
    }

    public static void ThrowIfNullOrWhiteSpace(string value, string paramName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException($"{paramName} is null or whitespace", paramName);
        }
    }

    public static string ThrowIfFileDoesNotExist(string filePath, string paramName)
    {
        ThrowIfNullOrWhiteSpace(filePath, paramName);

        // A relative path is resolved against the current working directory, and that absolute
        // form is what gets checked and returned.
        var fullPath = Path.GetFullPath(filePath);
        if (!File.Exists(fullPath))
        {
            throw new ArgumentException($"File {fullPath} specified in {paramName} does not exist", paramName);
        }

        return fullPath;
    }
}
