/*
 * Works out what a captured frame contains. It tests animal and building renderers against the
 * camera's frustum planes, and reads the tile under a fixed screen point. It then gathers the
 * on-map tiles within a radius around that tile and picks the most frequent one.
 * FindContentOfFrameCapture gathers these results and the current mission key into a new
 * CapturedImageData. Herds are collected from the animals found, not searched separately.
 */
using System.Collections.Generic;
using System.Linq;
using Model;
using UnityEngine;
using Utils;
using View.Animals;
using View.Buildings;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;

namespace Photography
{
    public class Detector : MonoBehaviour
    {

        RaycastHit raycastHit;

        Ray raycast;
        /// <summary>
        /// Screen point passed to SelectionHandler to pick the center tile; it is fixed and does
        /// not follow the camera's pixel size.
        /// </summary>
        Vector2 centerPointOffset = new Vector2(600, 500);
        float offsetValue = 0.1f;

        /// <summary>
        /// Radius, in tiles, of the filled circle used to gather tiles around the center.
        /// </summary>
        int surroundingGameplayTileSearchRange = 2;

        void Awake() {}

        /**
         * Detect where tiles within the camera are located
         */
        public CapturedImageData FindContentOfFrameCapture(UnityEngine.Camera camera)
        {
            var imageData = new CapturedImageData();

            // The planes come from the camera's state at call time. During a capture, that state
            // includes the narrowed orthographic size.
            var cameraPlanes = GeometryUtility.CalculateFrustumPlanes(camera);

            // Animals in the view
            var animalsInView = FindAnimalsInCameraView(cameraPlanes);

            // Buildings in the view
            var buildingsInView = GetBuildingsInCameraPlanes(cameraPlanes);

            //Center fo camera view tile
            var centerOfView = GetGamePlayTileAtCenterOfCamera();

            var titlesInViewFromCenter = FindAllTilesInView(centerOfView);
            var gameplayTilesInPicture = GetMostCommonGameplayTile(titlesInViewFromCenter);

            imageData.Animals = animalsInView;
            imageData.Buildings = buildingsInView;
            imageData.CenterFocusGameplayTile = centerOfView;
            imageData.Herds = new List<Herd>();
            // Each distinct herd is kept once, in the order its first animal appeared.
            foreach (var animal in animalsInView)
            {
                if (!imageData.Herds.Contains(animal.CurrentHerd))
                {
                    imageData.Herds.Add(animal.CurrentHerd);
                }
            }
            imageData.MissionKey = MonoSingleton<Controller.GameController>.Instance.GameState.missionKey;
            imageData.PrimaryMajorityGameplayTile = gameplayTilesInPicture;

            return imageData;
        }



        private List<GameplayTile> FindAllTilesInView(GameplayTile center)
        {
            List<GameplayTile> nearbyTiles = new List<GameplayTile>();
            // A missing center tile yields an empty list, which makes GetMostCommonGameplayTile
            // return null.
            if (center == null) {
                return nearbyTiles;
            }
                
            // Tile X and Z become the x and y of the grid cell.
            var circle = CartesianUtils.GetFilledCircle(surroundingGameplayTileSearchRange, new Vector2Int(center.X, center.Z));
            
            foreach (var cell in circle)
            {
                var tile = Controller.Map.MapController.Instance.GetGameplayTile(cell.x, cell.y);
                // Cells off the map, where no tile is returned, are dropped.
                if (tile != null)
                {
                    nearbyTiles.Add(tile);
                }
            }
            return nearbyTiles;
        }

        private List<Type> GetBuildingsInCameraPlanes(Plane[] planes)
        {
            var buildingsHashSet = Controller.Map.MapController.Instance.Buildings;
            // Distinct makes sure each building entry is tested once. Several buildings of the
            // same type still add that type once each.
            var uniqueBuildings = buildingsHashSet.Distinct().ToList();

            var buildings = new List<Type>();
            foreach (var viewBuilding in uniqueBuildings)
            {
                // Only the first Renderer found in the building's children is tested, and
                // buildings without one are skipped.
                var rend = viewBuilding.gameObject.GetComponentInChildren<Renderer>();
                if (rend == null)
                    continue;

                if (IsInCameraPlanes(planes, rend))
                {
                    buildings.Add(viewBuilding.type);
                }
            }
            return buildings;
        }

        private List<Animal> FindAnimalsInCameraView(Plane[] planes)
        {
            var herds = AnimalsHandler.Instance.Herds;
            var animals = new List<Animal>();
            foreach (var herd in herds)
            {
                foreach (var animal in herd.animals)
                {
                    var renderer = animal.AnimalRenderer;
                    // Animals without a renderer can't be bounds-tested and are skipped.
                    if (renderer == null)
                    {
                        continue;
                    }

                    if (IsInCameraPlanes(planes, renderer))
                    {
                        animals.Add(animal);
                    }
                }
            }
            return animals;
        }

        private GameplayTile GetGamePlayTileAtCenterOfCamera()
        {
            return View.Handlers.Selection.SelectionHandler.Instance.GetGameplayTile(centerPointOffset);
        }

        private GameplayTile GetMostCommonGameplayTile(List<GameplayTile> titlesInViewFromCenter)
        {
            if (titlesInViewFromCenter.Count == 0)
            {
                return null;
            }
            // OrderByDescending is stable, so when counts tie, the tile whose group appeared first
            // in the list wins.
            return titlesInViewFromCenter.GroupBy(i => i)
                .OrderByDescending(i => i.Count())
                .Select(grp => grp.Key)
                .First();
        }

        bool IsInCameraPlanes(Plane[] planes, Renderer obj)
        {
            // True when the renderer's bounding box lies inside or crosses the frustum, even
            // partly; occlusion is not considered.
            return GeometryUtility.TestPlanesAABB(planes, obj.bounds);
        }
    }
}
