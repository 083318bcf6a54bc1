/*
 * Text-only label over an undersea dredger that shows remaining dredges against the maximum. One
 * is subtracted as a preview whenever the dredge power has a hit building or a selected dredger.
 */
using Framework;
using Lib.Powers;
using Model;

using Model.Buildings.Tier1;
using UnityEngine;
using Utils;
using View.Buildings;
using View.Handlers;

namespace View.UiHelpers.BuildingIndicators
{
    public class DredgeIndicator : BaseBuildingIndicator
    {
        public override void Populate(ViewBuilding vB, Vector3 ofs)
        {
            base.Populate(vB, ofs);

            // This indicator shows no icon, so the base icon object is removed.
            Destroy(icon.gameObject);
            SetText();
        }

        protected override void SetText()
        {
            var dredgePower = (Dredge)MonoSingleton<UIHandler>.Instance.GetPower(Model.Power.Dredge);
            UnderseaDredger underseaDredger = (UnderseaDredger)viewBuilding.UnderlyingBuilding;

            // adjust it based on the other things going on
            var amountChange = 0;
            // Only the power's state is checked, not which dredger is hit or selected, so every
            // dredge label shows the deduction at the same time.
            if (dredgePower.HitBuilding != null || dredgePower.SelectedDredger != null)
            {
                amountChange = -1;
            }

            var generatorDredges = underseaDredger.GetRemainingDredgeCount();

            // Clamped at zero. Example: 2 left of 3 with the preview active gives a green 1/3,
            // while 0 left gives a red 0/3.
            var remainingDredges = Mathf.Max(generatorDredges + amountChange, 0);
            var colorAdjustedValue = string.Empty;
            var maxDredges = underseaDredger.GetMaxDredgeCount();

            if (amountChange == -1)
            {
                colorAdjustedValue = generatorDredges > 0 ? $"<color=green>{remainingDredges}</color>" : $"<color=red>{remainingDredges}</color>";
            }
            else
            {
                colorAdjustedValue = remainingDredges.ToString();
            }

            text.text = MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault("Power.Dredge.RemainingDredges", false) + $" {colorAdjustedValue}/{maxDredges}";
        }
    }
}
