/*
 * Visual side of a shade pillar. It shifts the model toward a higher neighbouring tile, builds a
 * shade cloth mesh for each of the model's shade triangles, and hangs catenary cords to other
 * connected pillars. Each cloth is registered on all three corner pillars, so whichever corner is
 * destroyed first removes it. While selected, it draws straight highlight lines to pillars it
 * could connect to. When loading from a save, connecting waits until the map controller reports it
 * is initialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Controller.Map;
using DG.Tweening;
using Framework;
using Model;
using Model.Buildings;
using Model.Buildings.Tier2;
using UnityEngine;
using Utils;
using View.Effects.TileAnims;
using View.Handlers;
using View.Tiles.Gameplay;

namespace View.Buildings
{
    public class ViewShadePillar : MonoBehaviour, IExtraSelectionVisuals, ICallOnPlace, Interfaces.IUpdateTileOnChange
    {
        [SerializeField] private LineRenderer highlightLineRendererPrefab;

        [SerializeField] private LineRenderer shadeCordPrefab;
        [SerializeField] private ViewShadeCloth shadeClothPrefab;
        [SerializeField] private Transform clampPivot;
        
        [SerializeField] private Transform flagRoot;

        /// <summary>
        /// Shared with other pillars: the same cloth instance appears in the list of each of its
        /// three corners.
        /// </summary>
        [NonSerialized] public List<ViewShadeCloth> shadeCloths;

        private ViewBuilding _viewBuilding;
        private List<LineRenderer> _lineRenderers;

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
            _lineRenderers = new List<LineRenderer>();
            shadeCloths = new List<ViewShadeCloth>();
        }

        public void LoadPillar()
        {
            UpdateOnTileChange(_viewBuilding.GetRootTile);
        }

        /// <summary>
        /// The argument is ignored; the root tile is looked up again. Only the first higher
        /// four-neighbour applies, and the model shifts 0.25 toward it. The clamp turns 0° for +z,
        /// 180° for −z, 90° for +x and 270° for −x. With no higher neighbour, nothing changes.
        /// </summary>
        public void UpdateOnTileChange(GameplayTile gameplayTile)
        {
            var buildingModel = _viewBuilding.buildingModel.transform;
            var rootTile = MonoSingleton<MapController>.Instance.GetGameplayTile(_viewBuilding.X, _viewBuilding.Z);

            foreach (var data in rootTile.GetFourAdjNeighbourTiles())
            {
                if (data.neighbour.height > rootTile.height)
                {
                    if (data.deltaX == 0 && data.deltaZ == 1)
                    {
                        buildingModel.localPosition = new Vector3(0,0,0.25f);
                        clampPivot.rotation = Quaternion.Euler(0,0,0);
                        return;
                    }

                    if (data.deltaX == 0 && data.deltaZ == -1)
                    {
                        buildingModel.localPosition = new Vector3(0, 0, -0.25f);
                        clampPivot.rotation = Quaternion.Euler(0,180f,0);
                        return;
                    }

                    if (data.deltaX == 1 && data.deltaZ == 0)
                    {
                        buildingModel.localPosition = new Vector3(0.25f, 0, 0);
                        clampPivot.rotation = Quaternion.Euler(0,90,0);
                        return;
                    }

                    if (data.deltaX == -1 && data.deltaZ == 0)
                    {
                        buildingModel.localPosition = new Vector3(-0.25f, 0, 0);
                        clampPivot.rotation = Quaternion.Euler(0,270,0);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Drops destroyed cloths from the list, then shrinks the flag to 1% while any cloth
        /// remains and restores full size otherwise.
        /// </summary>
        private void RefreshFlagState()
        {
            shadeCloths.RemoveAll(shadeCloth => !shadeCloth);
            if (shadeCloths.Count > 0) flagRoot.localScale = Vector3.one * 0.01f; 
            else flagRoot.localScale = Vector3.one;
        }

        /// <summary>
        /// One two-point world-space line per pillar that this one could connect to, running
        /// between their power cable points. The debug line is visible in the editor for 10
        /// seconds.
        /// </summary>
        public void ShowExtraHighlights()
        {
            var underlyingShadePillar = (ShadePillar)_viewBuilding.UnderlyingBuilding;
            _lineRenderers = new List<LineRenderer>();

            var pillars = underlyingShadePillar.GetShadePillarsCanConnectTo(false);
            foreach (var shadePillar in pillars)
            {
                var otherView = MonoSingleton<MapController>.Instance.GetViewBuildingAt(MonoSingleton<MapController>.Instance.GetGameplayTile(shadePillar.x, shadePillar.z));
                var lr = Instantiate(highlightLineRendererPrefab);
                lr.positionCount = 2;
                lr.useWorldSpace = true;
                lr.SetPosition(0, _viewBuilding.powerCablePoint.position);
                lr.SetPosition(1, otherView.powerCablePoint.position);
                _lineRenderers.Add(lr);
                
                Debug.DrawLine(_viewBuilding.powerCablePoint.position, otherView.powerCablePoint.position, Color.green, 10);
                
            }
        }

        /// <summary>
        /// Destroys each highlight line and resets the list.
        /// </summary>
        public void HideExtraHighlights()
        {
            foreach (var lr in _lineRenderers)
            {
                Destroy(lr.gameObject);
            }
            
            _lineRenderers = new List<LineRenderer>();
        }

        /// <summary>
        /// During a load, other pillars' views may not be reachable through the map yet, so
        /// connecting waits for `WaitTillInitialized`.
        /// </summary>
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            if (isLoadingFromSave)
            {
                StartCoroutine(WaitTillInitialized());
                return;
            }
            
            ConnectToNeighbouringPillars();
        }

        private void ConnectToNeighbouringPillars()
        {
            try
            {
                var our = (ShadePillar) _viewBuilding.UnderlyingBuilding;
                var addedPillars = new HashSet<ShadePillar>();

                foreach (var triangle in our.shadeTriangles)
                {
                    // Each triangle point is mapped to the view on its tile; the point's `y` is
                    // used as the map's `z`.
                    var sc = Instantiate(shadeClothPrefab);
                    var firstCorner = MonoSingleton<MapController>.Instance.GetViewBuildingAt(MonoSingleton<MapController>.Instance.GetGameplayTile(triangle.points[0].x, triangle.points[0].y));
                    var secondCorner = MonoSingleton<MapController>.Instance.GetViewBuildingAt(MonoSingleton<MapController>.Instance.GetGameplayTile(triangle.points[1].x, triangle.points[1].y));
                    var thirdCorner = MonoSingleton<MapController>.Instance.GetViewBuildingAt(MonoSingleton<MapController>.Instance.GetGameplayTile(triangle.points[2].x, triangle.points[2].y));
                    
                    // Only the first corner's anchor is raised to 4.7 above that pillar's base;
                    // the other two corners use their cable points as they are.
                    sc.BuildShadeMesh(firstCorner.powerCablePoint.position.WithY(4.7f + firstCorner.transform.position.y), secondCorner.powerCablePoint.position, thirdCorner.powerCablePoint.position, sc.Segments);
                    sc.AnimateShadeMeshConstruction();
                    
                    // Adding the cloth to all three corners lets any of their `OnDestroy` calls
                    // destroy it.
                    firstCorner.GetComponent<ViewShadePillar>().shadeCloths.Add(sc);
                    secondCorner.GetComponent<ViewShadePillar>().shadeCloths.Add(sc);
                    thirdCorner.GetComponent<ViewShadePillar>().shadeCloths.Add(sc);

                    // Pillars already joined by a cloth are recorded here, so the cord loop below
                    // skips them.
                    addedPillars.Add((ShadePillar)firstCorner.UnderlyingBuilding);
                    addedPillars.Add((ShadePillar)secondCorner.UnderlyingBuilding);
                    addedPillars.Add((ShadePillar)thirdCorner.UnderlyingBuilding);
                }
                    
                foreach (var connectedPillar in our.ConnectedPillars(MonoSingleton<MapController>.Instance.MapState))
                {
                    if (connectedPillar == null) continue;
                    if (addedPillars.Contains(connectedPillar)) continue;
                    var ourView = MonoSingleton<MapController>.Instance.GetViewBuildingAt(MonoSingleton<MapController>.Instance.GetGameplayTile(our.x, our.z));
                    var connectedView = MonoSingleton<MapController>.Instance.GetViewBuildingAt(MonoSingleton<MapController>.Instance.GetGameplayTile(connectedPillar.x, connectedPillar.z));
                    
                    // The cord is parented to this pillar. Its points come from the cloth prefab's
                    // catenary calculation, using the same raised start height.
                    var shadeCord = Instantiate(shadeCordPrefab, transform);
                    shadeCord.useWorldSpace = true;
                    var positions = shadeClothPrefab.CalcCaternary(ourView.powerCablePoint.position.WithY(4.7f + ourView.transform.position.y), connectedView.powerCablePoint.position, shadeClothPrefab.Segments);
                    shadeCord.positionCount = positions.Length;
                    shadeCord.SetPositions(positions);
                }
            }
            catch (Exception e)
            {
                // A failure is logged instead of thrown, so the rest of placement still runs.
                Debug.LogError(e);
            }
        }


        private IEnumerator WaitTillInitialized()
        {
            // Polls every 0.5 until the controller exists and reports `Initialized`.
            while (MonoSingleton<MapController>.Instance == null || !MonoSingleton<MapController>.Instance.Initialized)
            {
                yield return new WaitForSeconds(0.5f);
            }

            print("Waiting until initialized");

            ConnectToNeighbouringPillars();
        }

        /// <summary>
        /// Destroys each cloth that still exists. Other corners keep stale references, which
        /// `RefreshFlagState` removes through its destroyed-object check.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var shadeCloth in shadeCloths)
            {
                if (shadeCloth) {
                    Destroy(shadeCloth.gameObject);
                }
            }
        }
    }
}
