/*
 * When selection asks for extra visuals, finds the building that supplies Power to this one and
 * draws a world-space line between the two buildings' cable points. Hiding the visuals destroys
 * every line drawn since the last hide.
 */
using System.Collections.Generic;
using UnityEngine;
using Model.Buildings;
using Model.Helpers;
using Controller.Map;
using Utils;

namespace View.Buildings
{
	/// <summary>
	/// If controlled, will handle displaying the power cable indicator when a power gob is highlighted.
	/// </summary>
	public class PowerCableIndicator : MonoBehaviour, IExtraSelectionVisuals
	{
		[SerializeField] private LineRenderer highlightLineRendererPrefab;
		/// <summary>
		/// Holds the lines made by ShowExtraHighlights so that HideExtraHighlights can destroy
		/// them.
		/// </summary>
		private List<LineRenderer> _lineRenderers;
		private ViewBuilding _viewBuilding;

		private void Awake()
		{
			_viewBuilding = GetComponent<ViewBuilding>();
			_lineRenderers = new List<LineRenderer>();
		}

		public void ShowExtraHighlights()
		{
			_lineRenderers = new List<LineRenderer>();
			Building providerBuilding = ConnectivityHelper.CalculateResourceProviderForBuilding(_viewBuilding.UnderlyingBuilding, Model.Resource.Power);

			// With no power provider, nothing is drawn.
			if (providerBuilding == null)
			{
				return;
			}

			// The provider's view is looked up through the gameplay tile at its model coordinates.
			ViewBuilding providerViewBuilding = MonoSingleton<MapController>.Instance.GetViewBuildingAt( MonoSingleton<MapController>.Instance.GetGameplayTile(providerBuilding.x, providerBuilding.z) );
			
			LineRenderer lr = Instantiate(highlightLineRendererPrefab);
			lr.positionCount = 2;
			lr.useWorldSpace = true;
			lr.SetPosition(0, _viewBuilding.powerCablePoint.position);
			lr.SetPosition(1, providerViewBuilding.powerCablePoint.position);
			_lineRenderers.Add(lr);

			// Also draws a green debug line that lasts 10 seconds.
			Debug.DrawLine(_viewBuilding.powerCablePoint.position, providerViewBuilding.powerCablePoint.position, Color.green, 10f);
		}

		public void HideExtraHighlights()
		{
			foreach ( var l in _lineRenderers )
			{
				Destroy(l.gameObject);
			}
			_lineRenderers = new List<LineRenderer>();
		}
	}
}
