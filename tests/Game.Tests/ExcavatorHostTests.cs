using System.IO;
using Global;
using Model;
using Model.State;
using Xunit;

namespace Game.Tests
{
    /// <summary>The excavator's sweep from the host's start (host/play/excavator.txt): its placement clip's FireProjectile
    /// event runs the sweep, which erupts the fissures its bed crosses.</summary>
    public class ExcavatorHostTests : EngineTest
    {
        [Fact]
        public void OnThePolarVolcanoTheDrillAndTheLaserEruptTheFissuresTheirBedsCrossAndAGeothermalPlantStandsByTheLava()
        {
            // The drill's bed crosses the fissure at 23,26, the laser's starts on the one at 47,27; a third excavator faces
            // the sea, with no bed to sweep.
            var input = Path.Combine(Repository(), "host", "play", "excavator.txt");
            var summary = Host.Program.Run("--input", input, "--frames", "8900", "--dt", "0.05", "--data", DataPath);

            Assert.Contains("mission=PolarVolcano tier=2 ", summary);
            Assert.Contains("buildings=BurntBuilding:7,Excavator:3,Fissure:7,GeothermalPlant:1,LavaSource:2,ResearchCenter:1 ", summary);
            Assert.EndsWith("errors=0 exceptions=0", summary);
            var map = CampaignStateManager.Instance.GameState.mapState;
            Assert.Equal(Type.LavaSource, map.GetTile(47, 27).type);
            Assert.Equal(Type.GeothermalPlant, map.GetTile(20, 25).type);
            // The save made when the laser was placed: the drill's fissure a lava source, its lava in the dug bed.
            var saved = GameManager.Instance.Platform.LoadFile<GameState>(Path.Combine(GameManager.Instance.Platform.SavesDirectory, "autosave.save"));
            saved.Deserialize();
            Assert.Equal(Type.LavaSource, saved.mapState.GetTile(23, 26).type);
            Assert.All(new[] { 22, 24, 25 }, x => Assert.Equal(Type.Lava, saved.mapState.GetTile(x, 26).type));
        }
    }
}
