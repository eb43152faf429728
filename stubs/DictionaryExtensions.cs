// Stand-in for the maker's IDEA.CommonModels library, which no registry serves: only the members this project calls.
namespace IDEA.CommonModels.Extensions;

/// <summary>
/// Extensions of dictionaries.
/// </summary>
public static class DictionaryExtensions
{
    /// <summary>
    /// Adds the value under the key, or replaces the value the key already has.
    /// </summary>
    public static void AddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        dictionary[key] = value;
    }
}
