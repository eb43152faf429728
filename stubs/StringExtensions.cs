// Stand-in for the maker's IDEA.Extensions library, which no registry serves: only the members this project calls.
using System.ComponentModel;

namespace IDEA.Extensions;

/// <summary>
/// Extensions of <see cref="string"/>.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// Tries to parse the text, invariant culture, as a value of type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The value type to parse (bool, int and the like).</typeparam>
    /// <param name="text">The text to parse.</param>
    /// <param name="value">The parsed value, or the default when the text does not parse.</param>
    /// <returns><c>true</c> if the text parsed; otherwise, <c>false</c>.</returns>
    public static bool TryParse<T>(this string? text, out T value) where T : struct
    {
        value = default;
        if (string.IsNullOrWhiteSpace(text))
            return false;

        try
        {
            if (TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text.Trim()) is not T parsed)
                return false;

            value = parsed;
            return true;
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException or NotSupportedException)
        {
            return false;
        }
    }
}
