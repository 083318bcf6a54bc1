using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using View.Handlers;
using View.UiHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>TimeControl: the speed buttons set the recycling speed multiplier.</summary>
    public class ViewTimeControlTests : ViewTest
    {
        [Fact]
        public void ClickingASpeedButtonSetsTheMultiplierAndOnlyItsBorderStaysLit()
        {
            MapScene.Add<ColorHandler>(c => { c.tabSelectedColor = Color.yellow; c.tabDefaultColor = Color.blue; });
            var buttons = new TimeControlButton[3];
            var control = MapScene.Add<TimeControl>(t =>
            {
                for (int i = 0; i < 3; i++)
                {
                    buttons[i] = MapScene.Child<TimeControlButton>(t, "Speed" + (i + 1));
                    MapScene.Set(buttons[i], "buttonBackground", buttons[i].gameObject.AddComponent<Image>());
                    MapScene.Set(buttons[i], "border", MapScene.Child<Image>(buttons[i], "Border"));
                }
                MapScene.Set(t, "timeControlButtons", buttons);
            });
            TimeControl.RecyclingSpeedMultiplier = 3; // left over from an earlier map
            var heard = new List<float>();
            control.ONTimeScaleChanged += s => heard.Add(s);
            Frames(1);
            Assert.Equal(1, TimeControl.RecyclingSpeedMultiplier);
            Image Border(int i) => buttons[i].GetComponentsInChildren<Image>()[1];

            buttons[2].OnPointerClick(null);
            buttons[1].OnPointerEnter(null); // hovering lights a border until the pointer leaves
            buttons[1].OnPointerExit(null);
            buttons[2].OnPointerExit(null);

            Assert.Equal(3, TimeControl.RecyclingSpeedMultiplier);
            Assert.Same(buttons[2], control.SelectedButton);
            Assert.Equal(new[] { false, false, true }, new[] { Border(0).enabled, Border(1).enabled, Border(2).enabled });
            Assert.Equal(Color.yellow, buttons[2].GetComponent<Image>().color);
            Assert.Equal(Color.blue, buttons[0].GetComponent<Image>().color);

            buttons[1].OnPointerClick(null);
            Assert.Equal(2, TimeControl.RecyclingSpeedMultiplier);
            Assert.Equal(new[] { 3f, 2f }, heard);
            TimeControl.RecyclingSpeedMultiplier = 1;
        }
    }
}
