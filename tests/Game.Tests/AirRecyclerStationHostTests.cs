using System.Linq;
using Global;
using Model;
using Xunit;

namespace Game.Tests
{
    /// <summary>The coastal city's air recycler station from the host's start: clicked on a tile of the map, it stands at the
    /// map's south edge, (32, 3), and the tile clicked keeps its ground.</summary>
    public class AirRecyclerStationHostTests : EngineTest
    {
        // On the city at tier 3 (as the lure's test reaches it), the tier-2 tab (the city's bar offers its recyclers from
        // tier 2), the station clicked on the sea at 27,29.
        const string Script = WildlifeLureHostTests.CityAtTier3 + "+10 key Digit2\n+10 button AirRecyclerStationButton\n+3 tile 27 29\n+3 click\n+3 click right\n";

        [Fact]
        public void OnTheCoastalCityTheStationStandsAtTheSouthEdgeAndTheTileClickedKeepsItsGround()
        {
            var summary = RunAndPlay(Script, 700, "MainMenu", 30, Mission.CoastalCity);

            Assert.Contains("mission=CoastalCity tier=3", summary);
            Assert.Contains("AirRecyclerStation:1", summary);
            Assert.EndsWith("errors=0 exceptions=0", summary);
            var map = CampaignStateManager.Instance.GameState.mapState;
            Assert.Contains(map.GetTile(27, 29).type, new[] { Type.Ocean, Type.DirtyOcean });
            Assert.Equal(Type.AirRecyclerStation, map.GetTile(32, 3).type);
            var station = CampaignStateManager.Instance.GameState.AirRecyclerStation;
            Assert.Equal((32, 3), (station.x, station.z));
            Assert.DoesNotContain(Enumerable.Range(0, 64).SelectMany(x => Enumerable.Range(0, 64).Select(z => map.GetTile(x, z))), t => t.type == Type.None);
        }

        [Fact]
        public void OnTheIslandCityTheStationStandsAtTheSouthEdgeTooAndTheTileClickedKeepsItsGround()
        {
            // The island city's bar offers the station on its tier-3 tab; 30,36 is greenery after the cheat's G.
            var script = WildlifeLureHostTests.CityAtTier3 + "+10 key Digit3\n+10 button AirRecyclerStationButton\n+3 tile 30 36\n+3 click\n+3 click right\n";
            var summary = RunAndPlay(script, 700, "MainMenu", 30, Mission.IslandCity);

            Assert.Contains("mission=IslandCity tier=3", summary);
            Assert.Contains("AirRecyclerStation:1", summary);
            Assert.EndsWith("errors=0 exceptions=0", summary);
            var map = CampaignStateManager.Instance.GameState.mapState;
            var station = CampaignStateManager.Instance.GameState.AirRecyclerStation;
            Assert.Equal((32, 3), (station.x, station.z));
            Assert.Same(station, map.GetBuildingAt(map.GetTile(32, 3)));
            Assert.Equal(Type.Greenery, map.GetTile(30, 36).type);
        }
    }
}
