/*
 * Carries the page number, turn direction and link destination for page events. The
 * single-argument constructor serves events that need neither, setting PageDirection.None and an
 * empty link.
 */
namespace Handbook.Content
{
    using System;

    public class PageEventArgs : EventArgs
    {
        public int PageNumber { get; }
        public PageDirection PageTurnDirection { get; }
        public string LinkDestinationID { get; }

        public PageEventArgs(int pageNumber, PageDirection pageTurnDirection, string linkDestinationID = "")
        {
            PageNumber = pageNumber;
            PageTurnDirection = pageTurnDirection;
            LinkDestinationID = linkDestinationID;
        }

        public PageEventArgs(int pageNumber)
        {
            PageNumber = pageNumber;
            PageTurnDirection = PageDirection.None;
            LinkDestinationID = string.Empty;
        }
    }
}
