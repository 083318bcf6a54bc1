using TMPro;

namespace Utils
{
    public static class StringLookupExtensions
    {
        /// <summary>
        /// The StringLookup of the text's object, added if it has none. A new lookup reads the
        /// text it finds as its key.
        /// </summary>
        public static StringLookup GetOrCreateStringLookup(this TextMeshProUGUI text)
        {
            if (!text.TryGetComponent(out StringLookup lookup))
            {
                lookup = text.gameObject.AddComponent<StringLookup>();
            }
            return lookup;
        }
    }
}
