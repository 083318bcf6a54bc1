/*
 * Pairs a page component with an identifier, a lock flag and a page type; HandbookStateManager
 * sorts each container into the book by its PageType.
 */
namespace Handbook.Content
{
    using System;

    [Serializable]
    public class PageComponentContainer
    {
        public string PageIdentifier;
        public PageComponent Component;
        public bool IsLocked;
        public PageType PageType;

        public PageComponentContainer(string pageIdentifier, PageComponent component, bool isLocked, PageType pageType)
        {
            PageIdentifier = pageIdentifier;
            Component = component;
            IsLocked = isLocked;
            PageType = pageType;
        }
    }
}
