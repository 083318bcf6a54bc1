using System;
using System.Collections.Generic;
using Handbook.Content;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The page-turning handbook: HandbookStateManager orders its pages, writes the chapter index and turns
    /// pages on the pages' own click events.</summary>
    public class HandbookPageTurnTests : EngineTest
    {
        readonly Dictionary<string, PageComponent> _pages = new Dictionary<string, PageComponent>();
        TextMeshProUGUI _indexText;

        HandbookStateManager Handbook()
        {
            MapScene.Add<View.Handlers.ControlsHandler>(); // the pages ask it where the mouse is
            return MapScene.Add<HandbookStateManager>(h =>
            {
                var containers = new List<PageComponentContainer>();
                void Page<T>(string id, int number, PageType type, string parent = null) where T : PageComponent
                {
                    var go = new GameObject(id, typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(Canvas));
                    go.SetActive(false); // closed pages wake when first opened
                    go.transform.SetParent(h.transform, false);
                    go.GetComponent<Image>().color = new Color(number / 10f, 0.5f, 0.5f);
                    var page = MapScene.Deserialized(go.AddComponent<T>());
                    page.PageNumber = number;
                    page.PageType = type;
                    page.PageIdentifier = id;
                    if (parent != null) page.ParentChapter = _pages[parent];
                    _pages[id] = page;
                    containers.Add(new PageComponentContainer(id, page, false, type));
                }
                Page<PageComponent>("Birds", 3, PageType.ChapterTitle);
                Page<PageComponent>("Owl", 4, PageType.Content, "Birds");
                Page<PageComponent>("Title", 0, PageType.HandbookTitle);
                Page<PageComponent>("Fish", 5, PageType.ChapterTitle);
                Page<PageComponent>("Trout", 6, PageType.Content, "Fish");
                Page<PageComponent>("Stray", 7, PageType.Content); // in no chapter
                Page<IndexPageComponent>("Contents", 2, PageType.SecondaryIndexPage);
                Page<IndexPageComponent>("Index", 1, PageType.PrimaryIndexPage);
                _indexText = new GameObject("IndexText").AddComponent<TextMeshProUGUI>();
                _pages["Index"].HandbookPageTemplate.Content = _indexText;
                h.AllPages = containers.ToArray();
                h.PageBackground = new GameObject("Background").AddComponent<PageBackground>();
                foreach (var slot in new[] { "currentPageLeft", "currentPageRight", "previousPageLeft", "previousPageRight", "nextPageLeft", "nextPageRight" })
                    MapScene.Set(h.PageBackground, slot, new GameObject(slot).AddComponent<Image>());
                h.NavigationTabs = new NavigationTabComponent[0];
            });
        }

        void AssertOpen(params string[] open)
        {
            foreach (var pair in _pages)
                Assert.True(Array.IndexOf(open, pair.Key) >= 0 == pair.Value.gameObject.activeSelf, pair.Key);
        }

        [Fact]
        public void PagesFollowTheirChaptersAndTurnBySpreads()
        {
            var handbook = Handbook();

            Assert.Equal("-<link=\"Birds\">Birds</link>" + Environment.NewLine + "-<link=\"Fish\">Fish</link>" + Environment.NewLine,
                _indexText.text);
            Assert.Equal(4, handbook.PageReference["Owl"]);
            Assert.Equal(1, handbook.PageReference["Index"]);
            Assert.False(handbook.PageReference.ContainsKey("Birds"));
            AssertOpen("Title");

            _pages["Title"].OnPointerDown(null); // a right-hand page turns forward
            AssertOpen("Title", "Index", "Contents"); // the title stays up while it turns away
            Assert.Equal(1f, _pages["Index"].GetComponent<Image>().color.a); // the foreground shows during the turn

            handbook.NavigationTabOnClick("Trout");
            Assert.True(_pages["Trout"].gameObject.activeSelf);
            Assert.True(_pages["Fish"].gameObject.activeSelf);
            Assert.False(_pages["Contents"].gameObject.activeSelf);
            Assert.Equal(0.5f, handbook.PageBackground.CurrentPageLeft.color.r, 3); // the spread behind: pages 5 and 6
            Assert.Equal(0.6f, handbook.PageBackground.CurrentPageRight.color.r, 3);
            Assert.Equal(0.4f, handbook.PageBackground.PreviousPageRight.color.r, 3);
            Assert.False(handbook.PageBackground.NextPageLeft.enabled); // page 7 is not in the handbook

            _pages["Fish"].OnPointerDown(null); // a left-hand page turns back
            Assert.True(_pages["Owl"].gameObject.activeSelf);
            Assert.True(_pages["Birds"].gameObject.activeSelf);
            Assert.False(_pages["Trout"].gameObject.activeSelf);
            Assert.False(_pages["Stray"].gameObject.activeSelf);
        }
    }
}
