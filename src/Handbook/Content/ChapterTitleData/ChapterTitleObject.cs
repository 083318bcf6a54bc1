/*
 * Asset holding one chapter title's data, created from the Handbook menu and edited in the
 * inspector.
 */
using UnityEngine;
using Handbook.Generator;

namespace Handbook.Content.ChapterTitleData
{
    [CreateAssetMenu(fileName = "New Chapter Title Object", menuName = "Handbook/New Chapter Title Object")]
    public class ChapterTitleObject : ScriptableObject
    {
        public ChapterTitle ChapterTitleData;
    }
}
