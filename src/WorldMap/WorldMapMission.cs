/*
 * Represents one mission region on a spherical world map. The region's direct children serve as
 * render markers. Their centroid, weighted by each marker's x scale and projected onto a sphere of
 * radius SURFACE_HEIGHT centred at the origin, gives the region's territory position. That
 * position anchors a lock icon, which is re-placed every frame in the map-info canvas, and a light
 * beam. Both are spawned from scene-handler prefabs on demand and removed when no longer wanted.
 * Select opens the mission popup, marks this region as selected, hides the beam and, when the
 * region is unlocked, sends the airship to its mission.
 */
using System.Collections.Generic;
using DG.Tweening;
using Framework;
using Model;
using UnityEngine;
using UnityEngine.UI;
using View.UiHelpers;

namespace WorldMap
{
    public class WorldMapMission : MonoBehaviour
    {
        /// <summary>
        /// Radius of the sphere that regions, markers, the lock anchor and the beam are placed on.
        /// </summary>
        public const float SURFACE_HEIGHT = 5;

        private Data.MissionData _missionData;
        
        [SerializeField] private Mission mission;
        
        private List<Transform> renderMarkers;
        
        public Mission Mission => mission;

        public Data.MissionData MissionData
        {
            get
            {
                // A mission value of 0 skips the lookup and yields null. A failed lookup leaves
                // the cache null, so it is retried and logged again on every access.
                if(_missionData == null && mission != 0)
                {
                    _missionData = ScriptableObjectSingleton<Data.MissionConfig>.Instance.GetDataForKey(mission);
                    if(_missionData == null)
                    {
                        Debug.LogError($"Cannot find mission {mission}. Did you forget to add it to MissionConfig?", ScriptableObjectSingleton<Data.MissionConfig>.Instance);
                    }
                }
                
                return _missionData;
            }
        }

        public List<Transform> RenderMarkers => renderMarkers;

        public RegionProgressLabel ProgressLabel { get; private set; }
        
        public bool isInteractable { get; private set; }

        private bool _isLocked;

        public bool isLocked
        {
            get => _isLocked;
            // Every assignment runs UpdateLockState, so the lock icon appears or disappears
            // together with the flag. Repeating the same value changes nothing because of the null
            // checks there.
            private set
            {
                _isLocked = value;
                UpdateLockState();
            }
        }

        private Image _lockImage;

        private RectTransform _canvasRectTransform;
        private RectTransform _lockButtonRectTransform;

        private Transform _lightBeam;

        private void Awake()
        {
            Init();
        }

        public void Init()
        {
            // Only direct children are collected, and any previous list is replaced.
            renderMarkers = new List<Transform>();
            foreach(Transform child in transform)
            {
                renderMarkers.Add(child);
            }
        }

        public void SetProgressLabel(RegionProgressLabel label)
        {
            ProgressLabel = label;
        }
        
        public bool HasValidMapMarkers()
        {
            // A null list is swapped for an empty one and reported as invalid. An existing empty
            // list passes, because the loop has nothing to reject.
            if(renderMarkers == null)
            {
                renderMarkers = new List<Transform>();
                return false;
            }
            
            foreach(var marker in renderMarkers)
            {
                if(marker == null)
                {
                    Debug.LogWarning($"Render marker on {gameObject.name} is null");
                    return false;
                }
            }
            return true;
        }
        
        public void CreateRenderMarkers(Vector3 position, float scale)
        {
            if(renderMarkers == null)
            {
                renderMarkers = new List<Transform>();
            }
            
            var markerObject = new GameObject($"{mission} marker");
            var marker = markerObject.transform;
            
            marker.position = position;
            // Scale 2 gives 0.5 on each axis. The x component later becomes this marker's weight
            // in GetTerritoryPosition and its gizmo radius.
            marker.localScale = 0.25f * scale * Vector3.one;
            // Assigning parent this way keeps the marker's world position.
            marker.parent = transform;
            renderMarkers.Add(marker);
        }

        private void LateUpdate()
        {
            // The beam is hidden during the end-game sequence and shown again after it.
            if(_lightBeam != null)
            {
                _lightBeam.gameObject.SetActive(!Utils.MonoSingleton<WorldMapSceneHandler>.Instance.InEndGameSequence);
            }
            
            // A missing lock icon means the region is unlocked, so there is nothing to position.
            if(!_lockImage)
            {
                return;
            }

            if(!_canvasRectTransform)
            {
                _canvasRectTransform =
                    Utils.MonoSingleton<WorldMapSceneHandler>.Instance.mapInfoCanvas.GetComponent<RectTransform>();
            }

            var territoryPosition = GetTerritoryPosition();
            // The world-space centroid is converted to a screen point and then to canvas-local
            // coordinates, so the icon follows the region as the camera or planet moves.
            var screenPoint = RectTransformUtility.WorldToScreenPoint(Utils.MonoSingleton<WorldMapSceneHandler>.Instance.MainCamera, territoryPosition);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _canvasRectTransform,
                screenPoint,
                Utils.MonoSingleton<WorldMapSceneHandler>.Instance.MainCamera,
                out var point);

            _lockButtonRectTransform.anchoredPosition = point;

            // Both vectors are directions from the planet centre. A dot product above 0.65
            // (roughly 49 degrees apart) counts as facing the camera.
            var shouldBeEnabled = Vector3.Dot(territoryPosition.normalized,
                                      Utils.MonoSingleton<WorldMapSceneHandler>.Instance.MainCamera.transform.position.normalized) >
                                  0.65f;

            // While ShakeLock's tweens run, the icon's visibility is left unchanged.
            if(DOTween.IsTweening(_lockImage))
            {
                return;
            }

            if(!_lockImage.enabled & shouldBeEnabled)
            {
                _lockImage.enabled = true;
                return;
            }

            if(_lockImage.enabled && !shouldBeEnabled)
            {
                _lockImage.enabled = false;
            }
        }

        public void SetInteractable(bool interactable)
        {
            isInteractable = interactable;
        }

        public void SetLocked(bool locked)
        {
            isLocked = locked;
        }
        
        private void UpdateLockState()
        {
            if(isLocked)
            {
                if(_lockImage == null)
                {
                    // worldPositionStays is false, so the icon takes its layout relative to the
                    // canvas.
                    _lockImage = Instantiate(
                        Utils.MonoSingleton<WorldMapSceneHandler>.Instance.lockImage, 
                        Utils.MonoSingleton<WorldMapSceneHandler>.Instance.mapInfoCanvas.transform,
                        false
                    );

                    _lockButtonRectTransform = _lockImage.GetComponent<RectTransform>();
                }
            }
            else
            {
                if(_lockImage != null)
                {
                    _lockImage.SmartDestroy();
                    // Clearing the reference stops LateUpdate from placing the icon and lets a
                    // later lock create a fresh one.
                    _lockImage = null;
                }
            }
        }

        public void ShakeLock()
        {
            if(_lockImage)
            {
                // Running tweens are killed and scale and colour are reset first, so repeated
                // shakes do not stack. The icon then punches by 0.4 over 0.3 seconds and fades to
                // grey.
                _lockImage.transform.DOKill();
                _lockImage.transform.localScale = Vector3.one;
                _lockImage.transform.DOPunchScale(Vector3.one * 0.4f, 0.3f, 10, 1);
                _lockImage.DOKill();
                _lockImage.color = Color.white;
                _lockImage.DOColor(new Color(0.6f, 0.6f, 0.6f), 0.3f);
            }
        }
        
        public void SetGreenery(float greenery, bool immediate = true)
        {
            // Greenery is stored by the planet controller, keyed by this region's mission.
            Utils.MonoSingleton<PlanetController>.Instance.SetMapGreenery(mission, greenery, immediate);
        }
        
        public void Select()
        {
            // Non-interactable regions ignore selection entirely.
            if(!isInteractable)
                return;
            
            Utils.MonoSingleton<WorldMapSelectionHandler>.Instance.MissionInfoPopup.Show(MissionData);
            Utils.MonoSingleton<WorldMapSelectionHandler>.Instance.SetSelectedRegion(this);

            SetLightBeam(false);
            
            if(!isLocked)
            {
                Utils.MonoSingleton<WorldMapSceneHandler>.Instance.MoveAirshipTo(mission);
            }
        }
        
        public void MoveOntoSphereSurface()
        {
            MoveTransformOntoSphereSurface(transform);

            if(renderMarkers == null) return;
            
            foreach(var marker in renderMarkers)
            {
                MoveTransformOntoSphereSurface(marker);
            }
        }

        private void MoveTransformOntoSphereSurface(Transform trf)
        {
            // The point at radius SURFACE_HEIGHT along the same direction. For example, (0,0,10)
            // becomes (0,0,5). The position is written only when it is off by more than 0.001
            // units.
            var normalizedPosition = trf.position.normalized * SURFACE_HEIGHT;
            if((trf.position - normalizedPosition).sqrMagnitude > 1e-6f)
            {
                trf.position = normalizedPosition;
            }
        }

        /// <summary>
        /// Drawing gizmos also snaps the region and its markers onto the sphere, so objects move in
        /// the editor just by being drawn.
        /// </summary>
        private void OnDrawGizmos()
        {
            // Gizmos to show where the RenderMarkers are.
            MoveTransformOntoSphereSurface(transform);
            
            Gizmos.color = new Color(0.4f, 0.31f, 0.74f, 0.2f);
            Gizmos.DrawWireSphere(transform.position, transform.localScale.x);

            Gizmos.color = new Color(0.99f, 0.54f, 0.13f, 0.2f);
            
            if(renderMarkers == null) return;
            
            if(renderMarkers.Count > 0)
            {
                for(var i = 0; i < renderMarkers.Count; i++)
                {
                    var marker = renderMarkers[i];
                    
                    // The colour is set before the null check, so each hue stays tied to its list
                    // index.
                    Gizmos.color = Color.HSVToRGB(i * 0.1f, 1, 1).WithAlpha(0.2f);
                    
                    if(marker == null) continue;
                    MoveTransformOntoSphereSurface(marker);
                    
                    Gizmos.DrawWireSphere(marker.position, marker.localScale.x);
                }
            }
        }
        
        /// <summary>
        /// Gets the centroid of all render markers owned by this WorldMapMission, encoded in world space. It is mapped to the planet's surface.
        /// </summary>
        public Vector3 GetTerritoryPosition()
        {
            Vector3 sum = Vector3.zero;
            var weights = 0f;
            // Markers at (5,0,0) with weight 1 and (0,5,0) with weight 3 give a sum of (5,15,0).
            // Divided by the total weight of 4 this is (1.25,3.75,0), and rescaling to radius 5
            // yields about (1.58,4.74,0). The result is pulled toward the heavier marker and
            // lifted back onto the surface.
            foreach(var marker in renderMarkers)
            {
                var position = marker.position;
                var weight = marker.localScale.x;
                sum += position * weight;
                weights += weight;
            }

            var mean = sum / weights;
            return mean.normalized * SURFACE_HEIGHT;
        }

        public void OnMissionUpdated(Mission mission)
        {
            // Only the GameObject name follows the argument; the serialized mission field keeps
            // its value.
            gameObject.name = mission.ToString();
        }

        public void SetLightBeam(bool shown)
        {
            // Whether a beam instance exists is the only record of whether the beam is shown.
            var currentlyShown = _lightBeam != null;
            
            if(shown != currentlyShown)
            {
                if(shown)
                {
                    // The beam is parented to the region's parent, not to the region itself.
                    _lightBeam = Instantiate(
                        Utils.MonoSingleton<WorldMapSceneHandler>.Instance.lightBeamPrefab,
                        transform.parent
                    );
                    
                    _lightBeam.position = GetTerritoryPosition();
                    // Looking along its own position from the origin points the beam's forward
                    // axis straight out from the planet.
                    _lightBeam.rotation = Quaternion.LookRotation(_lightBeam.position);
                }
                else
                {
                    _lightBeam.gameObject.SmartDestroy();
                    _lightBeam = null;
                }
            }
        }
    }

}
