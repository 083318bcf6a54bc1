/*
 * An index page that intercepts clicks on links in the primary index. A link found there is raised
 * as GeneratingNavigationLinks with the link ID as the chapter identifier, and no page turn
 * follows.
 */
namespace Handbook.Content
{
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using TMPro;

    public class IndexPageComponent : PageComponent
    {
        public event EventHandler<IndexPageEventArgs> GeneratingNavigationLinks;
        public override void OnPointerDown(PointerEventData eventData)
        {
            var linkDestinationID = string.Empty;
            var textMeshPro = HandbookPageTemplate.Content;
            if (textMeshPro != null && PageType == PageType.PrimaryIndexPage)
            {
                linkDestinationID = GetNavigationLink(textMeshPro);
            }
            
            if (!string.IsNullOrEmpty(linkDestinationID))
            {
                GeneratingNavigationLinks?.Invoke(this, new IndexPageEventArgs(linkDestinationID));
            } 
            else
            {
                // No link was hit, so normal paging applies, and base.OnPointerDown reads the
                // content text again.
                base.OnPointerDown(eventData);
            }
        }
    }
}
