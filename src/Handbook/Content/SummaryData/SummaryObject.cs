using Handbook.Content.SummaryData;
using UnityEngine;


namespace Handbook.Content.SummaryData
{
    // Scriptable object for custom summary scripted content
    [CreateAssetMenu(fileName = "New Summary Object", menuName = "Handbook/New Summary Object")]
    public class SummaryObject : ScriptableObject
    {
        /// <summary>
        /// Asset wrapper so a SummaryDetail can be authored from the Create menu.
        /// </summary>
        public SummaryDetail SummaryDetail;
    }
}
