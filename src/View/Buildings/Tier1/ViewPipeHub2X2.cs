/*
 * Shows the attachments of a two-by-two pipe hub. One of four exit pieces is chosen from where the
 * model's pipe exit lies relative to the root tile. On the side two indices round from it, the hub
 * shows a pump when the source is a river, an extension when the tile past the pump holds a pipe,
 * and a junction otherwise. A placement that is neither a save load nor undo-instantiated starts a
 * looping water sound and a coroutine. The coroutine syncs the attached pipe tiles with dust and
 * sound, grows outward along each pipe, then fades the sound. Removal re-syncs attached tiles that
 * are not locked and fades any sound still held.
 */
using System.Collections;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Model;
using Model.Buildings.Tier1;
using SoundManager;
using UnityEngine;
using Utils;
using View.Handlers;
using View.Tiles.Gameplay;

namespace View.Buildings.Tier1
{
    public class ViewPipeHub2X2 : MonoBehaviour, ICallOnPlace, ICallOnRemove
    {
        [SerializeField]
        private GameObject[] pipeExits;
        [SerializeField]
        private GameObject[] pumps;
        [SerializeField]
        private GameObject[] junctions;
        [SerializeField]
        private GameObject[] extensions;
        
        
        private ViewBuilding _viewBuilding;
        /// <summary>
        /// Taken from this view in Awake. UpdateAttachments replaces it with the building found on
        /// the map at the root tile, except in preview.
        /// </summary>
        private PipeHub2X2 _pipeHub;
        private EffectSoundInstance _waterSound;

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
            _pipeHub = (PipeHub2X2)_viewBuilding.UnderlyingBuilding;
        }

        /// <summary>
        /// With preview true the cached model is kept, because the map lookup is skipped.
        /// </summary>
        public void UpdateAttachments(bool preview = false)
        {
            var viewBuilding = MonoSingleton<MapController>.Instance.GetViewBuildingAt(MonoSingleton<MapController>.Instance.GetGameplayTile(_viewBuilding.X, _viewBuilding.Z));
            if(viewBuilding != null && !preview)
                _pipeHub = (PipeHub2X2)viewBuilding.UnderlyingBuilding;

            Vector2Int exitCoords = _pipeHub.PipeExitCoords;
            Vector2Int pumpCoords = _pipeHub.PumpCoords;
            
            Vector2Int rootCoords = new Vector2Int(_viewBuilding.X, _viewBuilding.Z);
            Vector2Int exitDir = exitCoords - rootCoords;
            Vector2Int pumpDir = pumpCoords - rootCoords;

            // Default is 3. Exit x at -1 or less gives 0, exit y at 2 or more gives 1, and exit x
            // at 2 or more gives 2; later tests override earlier ones. For example, root (10,10)
            // with exit (12,11) gives exitDir (2,1) and index 2. Exit (10,8) gives (0,-2) and
            // stays 3.
            int activeRotationIndex = 3;
            if (exitDir.x < -0.5f)
                activeRotationIndex = 0;
            if (exitDir.y > 1.5f)
                activeRotationIndex = 1;
            if (exitDir.x > 1.5f)
                activeRotationIndex = 2;

            // Tile one step from PumpCoords, chosen per exit side. For example, index 0 (exit at
            // negative x) checks PumpCoords + (1,0).
            Vector2Int neighbourAngleOffset;
            switch (activeRotationIndex)
            {
                case 0: 
                    neighbourAngleOffset = pumpCoords + new Vector2Int(1, 0);
                    break;
                case 1: 
                    neighbourAngleOffset = pumpCoords + new Vector2Int(0, -1);
                    break;
                case 2: 
                    neighbourAngleOffset = pumpCoords + new Vector2Int(-1, 0);
                    break;
                default: 
                    neighbourAngleOffset = pumpCoords + new Vector2Int(0, 1);
                    break;
            }
        
            // May be null. A null tile falls through to the junction branch.
            Model.Tile neighbourTile = MonoSingleton<MapController>.Instance.MapState.GetTile(neighbourAngleOffset);
            
            //Disable all and activate the next one as indicated
            for (int i = 0; i < pipeExits.Length; i++)
            {
                // Only the active exit is enabled. For the x-side indices 0 and 2, its local z is
                // 1 when exitDir.y is at least 1. For indices 1 and 3, its local x is 1 when
                // exitDir.x is at least 1.
                pipeExits[i].SetActive(i == activeRotationIndex);
                if(i == activeRotationIndex)
                {
                    if(i == 0 || i == 2)
                    {
                        pipeExits[activeRotationIndex].transform.SetLocalZ(exitDir.y > 0.5f ? 1 : 0);
                        continue;
                    }
                    pipeExits[activeRotationIndex].transform.SetLocalX(exitDir.x > 0.5f ? 1 : 0);
                }
            }

            // Index for the pump, extension or junction. Each branch below hides the other two
            // sets and enables only the piece at this index.
            int otherRotation = MathUtils.WrapIndex(activeRotationIndex + 2, 4);

            //This is the one
            if (_pipeHub.SourceIsRiver)
            {
                //Disable all junctions
                foreach (GameObject tx in junctions)
                    tx.SetActive(false);

                //Disable all extension
                foreach (GameObject tx in extensions)
                    tx.SetActive(false);

                //Disable all and activate the next one as indicated
                for (int i = 0; i < pumps.Length; i++)
                {
                    // A river source takes priority over any pipe found on the neighbour tile.
                    pumps[i].SetActive(i == otherRotation);
                    if(i == otherRotation)
                    {
                        if(i == 0 || i == 2)
                        {
                            pumps[otherRotation].transform.SetLocalZ(pumpDir.y > 0.5f ? 1 : 0);
                            continue;
                        }
                        pumps[otherRotation].transform.SetLocalX(exitDir.x > 0.5f ? 1 : 0);
                    }
                }
            }
            //We have a pipe connected in the exit
            else if (neighbourTile != null && neighbourTile.isPipe > 0)
            {
                //Disable all pumps
                foreach (GameObject tx in pumps)
                    tx.SetActive(false);

                //Disable all junctions
                foreach (GameObject tx in junctions)
                    tx.SetActive(false);

                //Disable all and activate the next one as indicated
                for (int i = 0; i < extensions.Length; i++)
                {
                    // Used when the tile past the pump holds any pipe, that is, isPipe above 0.
                    extensions[i].SetActive(i == otherRotation);
                    if(i == otherRotation)
                    {
                        if(i == 0 || i == 2)
                        {
                            extensions[otherRotation].transform.SetLocalZ(pumpDir.y > 0.5f ? 1 : 0);
                            continue;
                        }
                        extensions[otherRotation].transform.SetLocalX(exitDir.x > 0.5f ? 1 : 0);
                    }
                }
            }
            //We have a junction
            else
            {
                //Disable all pumps
                foreach (GameObject tx in pumps)
                    tx.SetActive(false);

                //Disable all extension
                foreach (GameObject tx in extensions)
                    tx.SetActive(false);

                //Disable all and activate the next one as indicated
                for (int i = 0; i < junctions.Length; i++)
                {
                    // Fallback when the source is not a river and the neighbour tile is missing or
                    // has no pipe.
                    junctions[i].SetActive(i == otherRotation);
                    if(i == otherRotation)
                    {
                        if(i == 0 || i == 2)
                        {
                            junctions[otherRotation].transform.SetLocalZ(pumpDir.y > 0.5f ? 1 : 0);
                            continue;
                        }
                        junctions[otherRotation].transform.SetLocalX(exitDir.x > 0.5f ? 1 : 0);
                    }
                }
            }
        }
        
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            // Attachments refresh on every placement. Sound and animation are skipped when loading
            // or when the model is marked undo-instantiated.
            UpdateAttachments();
            if (!isLoadingFromSave && !_pipeHub.isUndoInstantiated) {
                // If the clip is missing or Play returns null, _waterSound stays null; later uses
                // go through ?. or a null check.
                _waterSound = ScriptableObjectSingleton<AudioHolder>.Instance.pipeHubWaves?.Play()?.SetLooping(true);
                StartCoroutine(CreatePipes());
            }
        }

     private IEnumerator CreatePipes()
    {
        // These coords are Vector2Int, so their y holds the map z coordinate.
        if (_pipeHub.attachedPipeCoords != null && _pipeHub.attachedPipeCoords.Count != 0)
        {
            foreach (var comingPipeTile in _pipeHub.attachedPipeCoords)
            {
                MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(comingPipeTile);
                GameplayTile comingPipeGameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(comingPipeTile);
                MonoSingleton<ParticleEffectsHandler>.Instance.PlayDustPoof(
                    comingPipeGameplayTile.transform.position,
                    (int)particleMaterialIndexes.pavement
                );
                ScriptableObjectSingleton<AudioHolder>.Instance.pipeHubPipe.Play();
                // The pipe visuals are switched on after each tile's sync, one tile every 0.1 s.
                comingPipeGameplayTile.CellVisuals.UpdatePipe(true);
                yield return new WaitForSeconds(0.1f);
            }

            //Grow it until we hit the next hub
            for (int range = 0; range <= _pipeHub.Range; range++)
            {
                foreach (var comingPipeTile in _pipeHub.attachedPipeCoords)
                {
                    GameplayTile comingPipeGameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(comingPipeTile);
                    if (comingPipeGameplayTile != null)
                    {
                        Vector2Int dir = new Vector2Int(0, range);
                        if (comingPipeGameplayTile.UnderlyingTile.isPipe == 1)
                            dir = new Vector2Int(range, 0);

                        if (MonoSingleton<MapController>.Instance.GetGameplayTile(comingPipeTile.x + dir.x, comingPipeTile.y + dir.y)!=null)
                        {
                            MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(comingPipeTile.x + dir.x, comingPipeTile.y + dir.y));
                        }
                        if (MonoSingleton<MapController>.Instance.GetGameplayTile(comingPipeTile.x - dir.x, comingPipeTile.y - dir.y) != null)
                        {
                            MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(comingPipeTile.x - dir.x, comingPipeTile.y - dir.y));
                        }
                    }
                }

                yield return new WaitForSeconds(0.15f);
            }
        }

        // Runs even when there were no attached pipes. Clearing the reference stops RemoveBuilding
        // from fading the sound a second time.
        yield return new WaitForSeconds(0.5f);
        _waterSound?.FadeOutAndDestroy(1.5f);
        _waterSound = null;
    }


    public void RemoveBuilding()
    {
        //Sync the tiles its connected to so they get updated
        if (_pipeHub is { attachedPipeCoords: not null })
        {
            foreach (Vector2Int comingPipeTile in _pipeHub.attachedPipeCoords)
            {
                // Locked tiles are left alone.
                if (MonoSingleton<MapSyncController>.Instance.IsTileLocked(comingPipeTile)) continue;
                MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(comingPipeTile);
            }
        }
        // The reference is not cleared here.
        if(_waterSound != null)   
            _waterSound.FadeOutAndDestroy(1.5f);
    }
    }
}
