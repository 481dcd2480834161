
namespace System.Collections.Generic
{
    /// <summary>
    /// In System.Collections.Generic so that every file using dictionaries sees it.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Removes every entry whose key matches the predicate.
        /// </summary>
        public static void RemoveAll<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Func<TKey, bool> match)
        {
            var keys = new List<TKey>();
            foreach (var key in dictionary.Keys)
            {
                if (match(key))
                {
                    keys.Add(key);
                }
            }

            foreach (var key in keys)
            {
                dictionary.Remove(key);
            }
        }
    }
}
