/*
 * A power that deselects itself as soon as it is selected and toggles the seedbank satellite
 * uplink panel between shown and hidden.
 */
using System.Collections.Generic;
using Framework;
using Utils;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using UnityEngine;
using View.UiHelpers;
using View.UiHelpers.SeedbankSatellitePanel;

namespace Lib.Powers
{
    public class SeedbankUplink : Power
    {
        public override void SelectPower()
        {
            base.SelectPower();
            MonoSingleton<SelectionHandler>.Instance.DeselectCurrentPower();
            print("press power");

            if (MonoSingleton<SeedbankSatelliteUplink>.Instance.IsHidden)
                MonoSingleton<SeedbankSatelliteUplink>.Instance.Show();
            else
                MonoSingleton<SeedbankSatelliteUplink>.Instance.Hide();
        }

        /// <summary>
        /// Returns an empty set, so no tiles are highlighted, and PollInput reads no input.
        /// </summary>
        public override HashSet<GameplayTile> GetHighlightTiles()
        {
            return new HashSet<GameplayTile>();
        }

        public override void PollInput()
        {
        }
    }
}
