/*
 * Shows how many buildings draw a resource from one provider, set against its connection limit.
 * While a selected building would connect to it on a valid tile, the count previews one more in
 * green. Populate sets the icon from the first provided resource and captures the limit. SetText,
 * run every frame by the base Update, reads the selection handler to build the preview.
 */
using Data;
using Framework;
using Model;
using Model.Buildings;
using Model.Buildings.Interfaces;
using Model.Helpers;
using UnityEngine;
using UnityEngine.UI;

using Utils;
using View.Buildings;
using View.Handlers.Selection;


namespace View.UiHelpers.BuildingIndicators
{
    public class ConnectivityIndicator : BaseBuildingIndicator
{
    private Model.Buildings.Building _resourceProvidingBuilding;
    private IHasHasConnectivityLimit _connectivityLimit;

    public override void Populate(ViewBuilding vB, Vector3 ofs)
    {
        base.Populate(vB, ofs);

        _resourceProvidingBuilding = vB.UnderlyingBuilding;

        // If the building provides nothing or lacks the limit interface, _connectivityLimit stays
        // null and SetText leaves the text unchanged.
        if (_resourceProvidingBuilding.ProvidedResources.Count > 0 && _resourceProvidingBuilding is IHasHasConnectivityLimit)
        {
            _connectivityLimit = _resourceProvidingBuilding as IHasHasConnectivityLimit;

            Resource resource = vB.UnderlyingBuilding.ProvidedResources[0];
            icon.sprite = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetIconForResource(resource).sprite;

            SetText();
        }
    }

    protected override void SetText()
    {
        if (_resourceProvidingBuilding != null && _connectivityLimit != null)
        {
            ViewBuilding viewBuilding = MonoSingleton<SelectionHandler>.Instance.CurrentlySelectedBuilding;

            var nearbyBuildingAdjustment = (IsOtherBuildingInRangeOfOurBuilding(viewBuilding)
                && MonoSingleton<SelectionHandler>.Instance.BuildingAllowedOnTile) ? 1 : 0;
            var connectionCount = _connectivityLimit.GetCurrentConnectionCount() + nearbyBuildingAdjustment;
            // Example: with two current connections, a limit of four and a placeable selected
            // building that would draw from this one, the text is "<color=green>3</color>/4";
            // otherwise it is "2/4".
            var highlightedConnectionCount = nearbyBuildingAdjustment > 0 ? $"<color=green>{connectionCount}</color>" : connectionCount.ToString();

            text.text = $"{highlightedConnectionCount}/{_resourceProvidingBuilding.ConnectedBuildingLimit}";
        }
    }

    /// <summary>
    /// No building is held in the frame one is placed (the indicators go at the frame's end), so
    /// none is in range then.
    /// </summary>
    private bool IsOtherBuildingInRangeOfOurBuilding(ViewBuilding other)
    {
        var resourceType = _resourceProvidingBuilding.ProvidedResources[0];

        // Unity's bool conversion makes a null or destroyed selection count as out of range. Here
        // "in range" means this building is the one chosen as provider for the first resource.
        return other && ConnectivityHelper.CalculateResourceProviderForBuilding(other.UnderlyingBuilding, resourceType) == _resourceProvidingBuilding;
    }
}
}
