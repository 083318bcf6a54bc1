using System.IO;
using System.Linq;
using Controller;
using Global;
using Model;
using Model.Buildings;
using Model.Buildings.Tier1;
using Model.Commands;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using View.Handlers;
using View.UiHelpers.Climate;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>The climate goal list: an accordion item notices its goal being met, records it in the profile and saves.</summary>
    public class UiClimateGoalTests : ViewTest
    {
        static T Part<T>(Component parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        static ClimateAccordionItem Item(GameController game)
        {
            MapScene.Add<ColorHandler>();
            MapScene.Add<External.AchievementsHandler>();
            BootWiring.Strings("Ui.Hello\tHello\n");
            var accordion = MapScene.Add<ClimateAccordion>(a =>
            {
                var go = new GameObject("Accordion", typeof(RectTransform));
                go.transform.SetParent(a.transform, false);
                MapScene.Set(a, "startExpanded", true);
                MapScene.Set(a, "notificationPanel", Part<LayoutElement>(a, "Notifications"));
                MapScene.Set(a, "listMasker", Part<LayoutElement>(a, "Masker"));
                MapScene.Set(a, "itemHolder", Part<Image>(a, "Items").rectTransform);
                a.arrowImage = Part<Image>(a, "Arrow").rectTransform;
            });
            var item = Part<ClimateAccordionItem>(accordion, "Item");
            MapScene.Deserialized(item);
            foreach (var f in new[] { "border", "pin", "strikeThrough", "tick", "flash" }) MapScene.Set(item, f, Part<Image>(item, f));
            foreach (var f in new[] { "rewardText", "descriptionText", "requirementText" })
            {
                var text = Part<TextMeshProUGUI>(item, f);
                text.font = Resources.Load<TMP_FontAsset>("Fonts/Placeholder-Medium");
                MapScene.Set(item, f, text);
            }
            Sounds();
            var sound = Framework.ScriptableObjectSingleton<Data.AudioHolder>.Instance.undoSound;
            foreach (var f in new[] { "completionSound", "pinSound", "unpinSound" }) MapScene.Set(item, f, sound);
            item.Init(game.GameState.MissionData.climateData.climateConditions.Single(c => c.keyWhenTrue == "SpawnOverheadBirds"));
            return item;
        }

        [Fact]
        public void MeetingAClimateGoalRecordsItInTheProfileAndAutosaves()
        {
            var game = MapScene.MainScene(MapScene.Grid(Type.Soil));
            Frames(1);
            var item = Item(game);
            var tick = (Image)typeof(ClimateAccordionItem).GetField("tick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(item);
            var completed = CampaignStateManager.Instance.PlayerProfileState.metaProgressState
                .GetMissionCompletionData(Mission.TemperateRiver, true).climateCompleted;
            Frames(2);
            Assert.Empty(completed); // humidity 20%: the goal wants over 40%
            Assert.False(tick.enabled);

            var irrigator = (Irrigator)Type.Irrigator.CreateBuilding(30, 30);
            irrigator.SetRotation(4); // 260 tiles of greenery: humidity 46%
            game.ExecuteCommand(new Command(irrigator, true));
            foreach (var save in Directory.GetFiles(DataPath, "autosave.save", SearchOption.AllDirectories)) File.Delete(save);
            Frames(1);

            Assert.Equal(new[] { "SpawnOverheadBirds" }, completed);
            Assert.True(tick.enabled);
            Assert.NotEmpty(Directory.GetFiles(DataPath, "autosave.save", SearchOption.AllDirectories));
            Assert.True(CampaignStateManager.Instance.LoadAndAssignPlayerProfile("test"));
            Assert.Contains("SpawnOverheadBirds", CampaignStateManager.Instance.PlayerProfileState.metaProgressState
                .GetMissionCompletionData(Mission.TemperateRiver, true).climateCompleted);
        }
    }
}
