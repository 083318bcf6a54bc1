using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace View.HandbookPrototype
{
    /// <summary>
    /// The index page: one line for every page after it that has an index entry (chapter
    /// headings, regions, buildings, both animals of an animal page), in page order.
    /// </summary>
    public class IndexRoot : HandbookPage
    {
        [SerializeField]
        private TextMeshProUGUI indexText;

        /// <summary>
        /// Rebuilds the index text from the book's pages; page numbers must be set first.
        /// </summary>
        public void InitializeIndex()
        {
            var book = GetComponentInParent<Handbook>();
            if (book == null || indexText == null)
                return;

            var pages = new List<HandbookPage>(book.GetComponentsInChildren<HandbookPage>(true));
            var ownIndex = pages.IndexOf(this);
            var lines = new StringBuilder();
            for (var i = ownIndex + 1; i < pages.Count; i++)
            {
                var page = pages[i];
                if (page is AnimalPage animalPage)
                {
                    AppendLine(lines, animalPage.GetIndexEntryTop());
                    if (!animalPage.hideBottomAnimal)
                        AppendLine(lines, animalPage.GetIndexEntryBot());
                }
                else
                {
                    AppendLine(lines, page.GetIndexEntry());
                }
            }

            indexText.text = lines.ToString();
        }

        protected override string GetPageName()
        {
            return $"{pageNumber} Index Page {GetLRStr}";
        }

        private static void AppendLine(StringBuilder lines, string entry)
        {
            if (string.IsNullOrEmpty(entry))
                return;
            if (lines.Length > 0)
                lines.Append('\n');
            lines.Append(entry);
        }
    }
}
