using TMPro;
using UnityEngine;

namespace Utils.MonoBehaviourMethodExtensions
{
    public static class MonoUtils
    {
        /// <summary>
        /// Whether a serialized reference is missing (the engine's null check, so a destroyed
        /// object counts as missing). A missing one is logged with the field and its owner.
        /// </summary>
        public static bool IsNull(this Object reference, string fieldName, string ownerName)
        {
            if (reference == null)
            {
                Debug.LogWarning($"{ownerName}: '{fieldName}' is not set.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The StringLookup of the text's object, added if it has none.
        /// </summary>
        public static StringLookup GetOrCreateStringLookup(TextMeshProUGUI text)
        {
            return StringLookupExtensions.GetOrCreateStringLookup(text);
        }
    }
}
