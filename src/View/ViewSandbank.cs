/*
 * Plays a sandbank's placement animation and, once the clip ends, re-syncs the building's tiles
 * and restores shadow casting for landscape at zero-height corners. Awake caches the components,
 * PlaceBuilding starts the clip, and Invoke delays UnlockTiles by the clip's length.
 */
using Controller.Map;
using Controller;
using UnityEngine;
using View.Buildings;
using View.Tiles;
using Utils;
using Model;
using Type = Model.Type;

namespace View
{
    public class ViewSandbank : MonoBehaviour, ICallOnPlace
    {
        ViewBuilding _vb;
        Animation _animation;

        void Awake()
        {
            _vb = GetComponent<ViewBuilding>();
            _animation = GetComponentInChildren<Animation>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            PlayAnim();
        }

        /// <summary>
        /// The delay equals the clip length, so unlocking happens exactly when the animation
        /// finishes.
        /// </summary>
        void PlayAnim()
        {
            _animation.Play();
            var waitTime = _animation.clip.length;
            Invoke(nameof(UnlockTiles), waitTime);
        }

        /// <summary>
        /// Visits every tile of the footprint from the building's origin, x up to Footprint.x and z
        /// up to Footprint.y, and repaints its world shader as beach.
        /// </summary>
        void UpdateBeachTexture()
        {
            for (int x = 0; x < _vb.UnderlyingBuilding.Footprint.x; x++)
            {
                for (int z = 0; z < _vb.UnderlyingBuilding.Footprint.y; z++)
                {
                    MonoSingleton<MapController>.Instance
                        .GetGameplayTile(_vb.X + x, _vb.Z + z).TileWorldShaderHelper.UpdateWorldShaders(Type.Beach);
                }
            }
        }

        void UnlockTiles()
        {
            MonoSingleton<MapSyncController>.Instance.ManuallySyncBuildingTiles(_vb.UnderlyingBuilding, false);

            // Turn back on the shadow of the environment for the tiles surrounding the building vicinity.
            foreach (var vert in MonoSingleton<MapController>.Instance.GetGameplayTile(_vb.UnderlyingBuilding.x, _vb.UnderlyingBuilding.z).Cell.cornerVerts.Values)
            {
                // Only corners lying at height zero are restored; Approximately tolerates float
                // error.
                if (Mathf.Approximately(vert.position.y, 0f))
                {
                    foreach (var r in vert.LandscapeTile.Visuals.GetComponentsInChildren<Renderer>())
                    {
                        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;    
                    }
                }
            }
        }
    }
}
