using UnityEngine;

namespace Handbook.Content.AnimalData
{
    // Scriptable object for custom animal data
    [CreateAssetMenu(fileName = "New Animal Object", menuName = "Handbook/New Animal Object")]
    public class AnimalObject : ScriptableObject
    {
        /// <summary>
        /// Asset wrapper so animal data can be authored from the Create menu.
        /// </summary>
        public Handbook.Generator.AnimalData AnimalData;
    }
}
