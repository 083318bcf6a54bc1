using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Controller.Map;
using UnityEngine;
using View.Handlers;
using View.Tiles.Gameplay;
using View.Tiles.Landscape;
using View.Tiles.New.Landscape;
using Xunit;
using Shape = View.Handlers.HighlightShapeComponent.HighlightShape;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>HighlightHandler: outline pieces per tile corner, picked by which of the corner's four cells are highlighted,
    /// pooled by HighlightPoolHandler and cached for the allowed colour.</summary>
    public class ViewHighlightTests : ViewTest
    {
        static HashSet<GameplayTile> Tiles(params (int x, int z)[] at) =>
            new HashSet<GameplayTile>(at.Select(p => MapController.Instance.GetGameplayTile(p.x, p.z)));

        static string Shapes(Transform parent) => string.Join(" ", parent.Cast<Transform>()
            .GroupBy(t => t.GetComponent<HighlightShapeComponent>().highlightShape).OrderBy(g => g.Key).Select(g => $"{g.Key}:{g.Count()}"));

        [Fact]
        public void EachCornerGetsThePieceForItsHighlightedCellsAndAllowedPiecesAreCached()
        {
            MapScene.Live(MapScene.Grid(Type.Wasteland));
            var highlights = Highlights();
            Frames(1);

            var block = Tiles((10, 10), (11, 10), (10, 11), (11, 11));
            highlights.HighlightTiles(Color.green, block);
            highlights.HighlightTiles(Color.green, block); // cached: nothing added
            Assert.Equal("Square:1 Convex:4 Straight:4", Shapes(m_Cached));

            // An L of three tiles (an inner corner) and a diagonal pair (a crossing corner).
            highlights.HighlightTiles(Color.red, Tiles((20, 20), (21, 20), (20, 21), (30, 30), (31, 31)));
            Assert.Equal("Concave:1 Convex:11 Straight:2 Cross:1", Shapes(m_NonCached));
            Assert.Equal(9, m_Cached.childCount);

            highlights.ClearNonCachedTileHighlights();
            Assert.Equal(0, m_NonCached.childCount);
            Assert.Equal(9, m_Cached.childCount);
            highlights.ClearTileHighlightsInclCache();
            Assert.Equal(0, m_Cached.childCount);
            highlights.HighlightTiles(Color.green, block); // the cache went with them
            Assert.Equal(9, m_Cached.childCount);
            AssertNoExceptionsFrom("Highlight");
        }
    }
}
