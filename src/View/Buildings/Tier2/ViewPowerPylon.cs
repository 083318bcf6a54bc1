/*
 * While the pylon's selection highlight is shown, draws a line from its power cable point to the
 * cable point of the building that supplies its power. ShowExtraHighlights asks ConnectivityHelper
 * for the power provider and finds that provider's ViewBuilding through the gameplay tile at its
 * coordinates. It then instantiates one world-space line renderer with two points.
 * HideExtraHighlights destroys every renderer in the list and starts a fresh list.
 */
using System.Collections.Generic;
using Controller.Map;
using Model.Buildings;
using Model.Helpers;
using UnityEngine;
using Utils;
using Resource = Model.Resource;

namespace View.Buildings.Tier2
{
    public class ViewPowerPylon : MonoBehaviour, IExtraSelectionVisuals
    {
        [SerializeField] private LineRenderer highlightLineRendererPrefab;
        List<LineRenderer> _lineRenderers;

        ViewBuilding _viewBuilding;

        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
            _lineRenderers = new List<LineRenderer>();
        }

        public void ShowExtraHighlights()
        {
            var underlyingBuilding = (Model.Buildings.Tier2.PowerPylon)_viewBuilding.UnderlyingBuilding;
            _lineRenderers = new List<LineRenderer>();

            // Check out power pylon's power source
            var resourceProviderForBuilding =
                ConnectivityHelper.CalculateResourceProviderForBuilding(underlyingBuilding, Resource.Power);
            
            var viewBuildingAt = MonoSingleton<MapController>.Instance
                .GetViewBuildingAt(MonoSingleton<MapController>.Instance.GetGameplayTile(resourceProviderForBuilding.x,
                    resourceProviderForBuilding.z));
            
            var lineRenderer = Instantiate(highlightLineRendererPrefab);
            lineRenderer.positionCount = 2;
            lineRenderer.useWorldSpace = true;
            lineRenderer.SetPosition(0, _viewBuilding.powerCablePoint.position);
            lineRenderer.SetPosition(1, viewBuildingAt.powerCablePoint.position);
            _lineRenderers.Add(lineRenderer);

            // Also draws a green line in the editor Scene view that lasts 10 seconds.
            Debug.DrawLine(_viewBuilding.powerCablePoint.position, viewBuildingAt.powerCablePoint.position, Color.green, 10);
        }

        public void HideExtraHighlights()
        {
            foreach (var lineRenderer in _lineRenderers)
            {
                Destroy(lineRenderer.gameObject);
            }
            _lineRenderers = new List<LineRenderer>();
        }
    }
}
