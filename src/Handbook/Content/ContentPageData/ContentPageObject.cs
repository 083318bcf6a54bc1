/*
 * Asset holding one layout page's data, created from the Handbook menu so that handbook content
 * pages can be edited in the inspector.
 */
using Handbook.Content.SummaryData;
using UnityEngine;
using Handbook.Generator;

namespace Handbook.Content.ContentPageData
{
    // Scriptable object for custom content page data
    [CreateAssetMenu(fileName = "New Content Page Object", menuName = "Handbook/New Content Page Object")]
    public class ContentPageObject : ScriptableObject
    {
        public LayoutPage PageData;
    }
}
