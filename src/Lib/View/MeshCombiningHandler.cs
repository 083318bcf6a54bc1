/*
 * Singleton that holds the active mesh combiners for the current mission. It polls each frame
 * until the map controller reports it is initialized, then builds one combiner per type listed in
 * the mission data. Run starts a merge pass on every combiner unless a tutorial is running or a
 * non-default interaction mode is active. UpdateMeshesAt undoes merges around a changed tile.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Lib.InteractionModes;
using Utils;
using View.Tiles.New.Landscape;

namespace Lib.View
{
    /// <summary>
    /// Temporary class to optimise count of mesh renderers
    /// </summary>
    public class MeshCombiningHandler : MonoSingleton<MeshCombiningHandler>
    {
        [UnityEngine.SerializeField] private MeshCombinerMaterialLookup materialLookup = null;

        List<MeshCombiner> _combiners;
        private bool _initialized;

        private void Update()
        {
            if (!MonoSingleton<MapController>.Instance.Initialized)
            {
                return;
            }
            // If the mission lists no combiners, Init returns before setting the flag. Init then
            // runs again every frame, while Run and UpdateMeshesAt stay inactive.
            if (!_initialized)
            {
                Init();
            }
        }

        void Init()
        {
            MeshCombinerFactory factory = new MeshCombinerFactory(materialLookup, transform);

            //init combiners
            _combiners = new List<MeshCombiner>();
            if (MonoSingleton<GameController>.Instance.GameState.MissionData.meshCombinersToUse == null)
            {
                return;
            }
            
            foreach (MeshCombinerType meshCombinerToUse in MonoSingleton<GameController>.Instance.GameState.MissionData.meshCombinersToUse)
            {
                _combiners.Add(factory.GetMeshCombinerForType(meshCombinerToUse));
            }

            _initialized = true;
        }

        public void Run()
        {
            if (_initialized)
            {
                // Skipped silently, with no pass queued for later. A caller has to call Run again
                // once the tutorial ends.
                if (MonoSingleton<TutorialController>.Instance && MonoSingleton<TutorialController>.Instance.TutorialInProgress)
                {
                    return;
                }

                // Likewise, merging waits until the default interaction mode is active.
                if (MonoSingleton<GameController>.Instance && !(MonoSingleton<GameController>.Instance.CurrentInteractionMode is DefaultInteractionMode))
                {
                    return;
                }

                foreach (MeshCombiner meshCombiner in _combiners)
                {
                    meshCombiner.OptimizeMeshes();
                }
            }
        }

        public void UpdateMeshesAt(LandscapeTile landscapeTile)
        {
            if (!_initialized)
            {
                return;
            }
            // The tile's vert position is projected onto the XZ plane. Each combiner then looks up
            // the rect in its own grid.
            UnityEngine.Vector2 vectorAt = landscapeTile.Vert.position.ToVector2XZ();

            foreach (MeshCombiner meshCombiner in _combiners)
            {
                UnityEngine.Rect? rectForCoordinates = meshCombiner.RectGroup.GetRectForCoordinates(vectorAt);
                // A point outside every rect of a grid leaves that combiner untouched.
                if (rectForCoordinates.HasValue)
                {
                    meshCombiner.TurnOffMeshOptimizationFor(rectForCoordinates.Value, landscapeTile);
                }
            }
        }
    }
}
