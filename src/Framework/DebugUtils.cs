using System.Collections;
using System.Text;
using UnityEngine;

namespace Framework
{
    public static class DebugUtils
    {
        /// <summary>
        /// Logs the element count and one line per element (key and value for dictionaries).
        /// </summary>
        public static void LogCollection(IEnumerable collection)
        {
            if (collection == null)
            {
                Debug.Log("Collection is null");
                return;
            }

            var builder = new StringBuilder();
            int count = 0;
            foreach (var element in collection)
            {
                builder.AppendLine(element == null ? "null" : element.ToString());
                count++;
            }
            Debug.Log($"{collection.GetType().Name} with {count} elements:\n{builder}");
        }
    }
}
