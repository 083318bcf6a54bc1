/*
 * Carries the link ID clicked in the primary index, read as a chapter identifier.
 */
namespace Handbook.Content
{
    public class IndexPageEventArgs
    {
        public string ChapterIdentifier { get; }

        public IndexPageEventArgs(string chapterIdentifier)
        {
            ChapterIdentifier = chapterIdentifier;
        }
    }
}
