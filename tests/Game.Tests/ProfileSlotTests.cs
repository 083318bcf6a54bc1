using System.IO;
using Global;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using View.UiHelpers.Panels;
using Xunit;

namespace Game.Tests
{
    /// <summary>The main menu's profile slots (ProfileSelectSaveSlot): blank, existing or unreadable; a blank one makes a profile.</summary>
    public class ProfileSlotTests : EngineTest
    {
        public ProfileSlotTests()
        {
            BootWiring.BootObjects();
            BootWiring.Strings("Ui.MenuContent.ProfileSelect.NewProfile\tNew profile\nUi.MenuContent.ProfileSelect.ProfileWithNumber\tProfile {0}\n");
        }

        /// <summary>The label shown on a text's object (its lookup may have swapped the text component for a right-to-left one).</summary>
        static string Shown(TextMeshProUGUI text) => text.gameObject.GetComponent<TextMeshProUGUI>().text;

        sealed class Slot
        {
            public ProfileSelectSaveSlot Component;
            public GameObject New, Existing, Error;
            public TextMeshProUGUI NewText, Name;
        }

        /// <summary>Three slots under one panel; a slot's sibling index is its save name.</summary>
        static Slot[] Slots()
        {
            var panel = new GameObject("Slots");
            var slots = new Slot[3];
            for (int i = 0; i < 3; i++)
            {
                var s = slots[i] = new Slot();
                var go = new GameObject("Slot");
                go.SetActive(false);
                go.transform.SetParent(panel.transform, false);
                s.Component = go.AddComponent<ProfileSelectSaveSlot>();
                GameObject Part(string field)
                {
                    var part = new GameObject(field);
                    part.transform.SetParent(go.transform, false);
                    BootWiring.Set(s.Component, field, part);
                    return part;
                }
                T Text<T>(GameObject parent, string field) where T : Component
                {
                    var c = BootWiring.Child<T>(parent, field);
                    if (c is TextMeshProUGUI tmp) tmp.font = Resources.Load<TMP_FontAsset>("Fonts/Placeholder-Medium");
                    BootWiring.Set(s.Component, field, c);
                    return c;
                }
                s.New = Part("newSlot");
                s.Existing = Part("existingSlot");
                s.Error = Part("errorSlot");
                Part("errorText");
                s.NewText = Text<TextMeshProUGUI>(s.New, "newSlotText");
                s.Name = Text<TextMeshProUGUI>(s.Existing, "existingSlotName");
                Text<TextMeshProUGUI>(s.Existing, "existingSlotLevel");
                Text<TextMeshProUGUI>(s.Existing, "existingSlotPercent");
                Text<Image>(s.Existing, "existingSlotLevelIcon");
                Text<Button>(s.Existing, "existingDeleteButton");
                go.SetActive(true);
            }
            return slots;
        }

        [Fact]
        public void ABlankSlotOffersANewProfileAndMakesIt()
        {
            var slot = Slots()[1];
            slot.Component.Populate();
            Assert.True(slot.New.activeSelf);
            Assert.False(slot.Existing.activeSelf);
            Assert.Equal("New profile", Shown(slot.NewText));

            slot.Component.PressButton();

            Assert.Equal("1", CampaignStateManager.Instance.PlayerProfileState.profileName);
            Assert.True(File.Exists(Path.Combine(DataPath, "1", "profile.settings")));
            Assert.False(slot.New.activeSelf);
            Assert.True(slot.Existing.activeSelf);
            Assert.Equal("Profile 1", Shown(slot.Name));
        }

        [Fact]
        public void EachSlotShowsWhatItsSaveHolds()
        {
            Directory.CreateDirectory(Path.Combine(DataPath, "0"));
            File.WriteAllText(Path.Combine(DataPath, "0", "profile.settings"), "not a profile");
            CampaignStateManager.Instance.CreateAndAssignNewProfile("2");
            var slots = Slots();

            foreach (var slot in slots) slot.Component.Populate();

            Assert.True(slots[0].Error.activeSelf);
            Assert.False(slots[0].New.activeSelf);
            Assert.True(slots[1].New.activeSelf);
            Assert.True(slots[2].Existing.activeSelf);
            Assert.Equal("Profile 2", Shown(slots[2].Name));
        }
    }
}
