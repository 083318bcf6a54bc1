/*
 * Animates a two-level lock that carries a water recycler boat between a lower and an upper tile.
 * Before placement, Update follows the building's rotation, turning the mesh and finding the
 * bottom and top neighbour tiles. PlaceBuilding stops that and records the water's resting height,
 * which the sequences need. StartLockAnim picks raising or lowering from the boat's tile height.
 * Each coroutine opens the entry gate, floats the boat in and closes the gate, then shifts the
 * water with the boat parented to it. It opens the exit gate, calls ExitLock with the lock's own
 * tile, and closes the gate again.
 */
using System.Collections;
using Controller;
using Controller.Map;
using Data;
using DG.Tweening;
using Framework;
using Lib.Recyclers;
using Model.Buildings.Interfaces;
using SoundManager;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;

namespace View.Buildings.Tier3
{
    public class ViewPoundLock : MonoBehaviour, ICallOnPlace
    {
        [SerializeField]
        private Transform model;
        [SerializeField]
        private Transform bottomGate;
        [SerializeField]
        private Transform topGate;
        [SerializeField]
        public Transform water;
        /// <summary>
        /// Neighbour tiles at the lower and upper ends, set by RotateMesh from the rotation.
        /// </summary>
        [HideInInspector]
        public GameplayTile topTile;
        [HideInInspector]
        public GameplayTile botTile;

        private float _topStartY;
        private float _botStartY;
        /// <summary>
        /// Recorded at placement; this is the low water level, and the high level is one unit above
        /// it.
        /// </summary>
        private float _waterStartY;
        
        /// <summary>
        /// True only until PlaceBuilding, so rotation tracking stops once the lock is placed.
        /// </summary>
        private bool _runUpdate = true;

        private ViewBuilding _viewBuilding;
        /// <summary>
        /// Starts at -1 so the first Update sees a change and turns the mesh.
        /// </summary>
        private int _prevRotation;

        /// <summary>
        /// Looked up on every access, from the map controller at the building's coordinates.
        /// </summary>
        private GameplayTile Gt => MonoSingleton<MapController>.Instance.GetGameplayTile(_viewBuilding.UnderlyingBuilding.x, _viewBuilding.UnderlyingBuilding.z);

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();

            _prevRotation = -1;

            _topStartY = topGate.transform.localPosition.y;
            _botStartY = bottomGate.transform.localPosition.y;
        }

        private void Update()
        {
            if (!_runUpdate)
            {
                return;
            }

            var rotation = _viewBuilding.UnderlyingBuilding.rotation;

            if (rotation != _prevRotation)
            {
                RotateMesh(((IRotatable)_viewBuilding.UnderlyingBuilding).GetRotation() );
            }

            _prevRotation = rotation;
        }

        private void RotateMesh(int rotation)
        {
            // Yaw is the rotation times 90, minus 90: 0 gives -90 degrees and 2 gives 90.
            model.rotation = Quaternion.Euler(0, rotation * 90 - 90, 0); 

            var botTileDelta = Vector2Int.zero;
            var topTileDelta = Vector2Int.zero;

            // For rotations 0 to 3, the bottom and top tiles are opposite neighbours one step away
            // along x or z. Any other value leaves both deltas zero, pointing at the lock's own
            // tile.
            switch (rotation)
            {
                case 0: // down
                    botTileDelta = new Vector2Int(1, 0);
                    topTileDelta = new Vector2Int(-1, 0);
                    break;
                case 2: // up
                    botTileDelta = new Vector2Int(-1, 0);
                    topTileDelta = new Vector2Int(1, 0);
                    break;
                case 1: // right
                    botTileDelta = new Vector2Int(0, -1);
                    topTileDelta = new Vector2Int(0, 1);
                    break;
                case 3: // left
                    botTileDelta = new Vector2Int(0, 1);
                    topTileDelta = new Vector2Int(0, -1);
                    break;
            }

            botTile = MonoSingleton<MapController>.Instance.GetGameplayTile(
                _viewBuilding.UnderlyingBuilding.x + botTileDelta.x,
                _viewBuilding.UnderlyingBuilding.z + botTileDelta.y);

            topTile = MonoSingleton<MapController>.Instance.GetGameplayTile(
                _viewBuilding.UnderlyingBuilding.x + topTileDelta.x,
                _viewBuilding.UnderlyingBuilding.z + topTileDelta.y);
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            _runUpdate = false;

            // Sampled here rather than in Awake, so it reflects the water's height once placed.
            _waterStartY = water.transform.localPosition.y;
        }

        public void LoadLock()
        {
            RotateMesh(((IRotatable)_viewBuilding.UnderlyingBuilding).GetRotation());
        }
        
        public void StartLockAnim(WaterRecycler waterRecycler)
        {
            // A boat on a height-0 tile is at the bottom and must be raised; any other height
            // lowers it.
            if (waterRecycler.CurrentTile.height == 0)
            {
                StartCoroutine(PlayMoveUpLockSequence(waterRecycler));
            }
            else
            {
                StartCoroutine(PlayMoveDownLockSequence(waterRecycler));
            }
        }

        private IEnumerator PlayMoveUpLockSequence(WaterRecycler waterRecycler)
        {
            waterRecycler.boat.Play("Boat Idle");

            if (Mathf.Approximately(water.transform.position.y, _waterStartY))
            {
                MoveWaterDown(false);
            }

            yield return new WaitForSeconds(0.25f);

            // Lowering the bottom gate opens the chamber to the boat waiting below.
            MoveBottomGateDown();

            yield return new WaitForSeconds(0.5f);

            var dT = 0f;

            var startPos = waterRecycler.transform.position;
            
            // Moves the boat over 0.7 seconds onto the water surface plus 0.25, reaching halfway
            // at 0.35 seconds.
            while (dT < 0.7f)
            {
                waterRecycler.boat.Play("Boat Move");

                dT += Time.deltaTime;
                // Vector3.Lerp clamps, so the last frame lands on the target even when dT passes
                // 0.7.
                waterRecycler.transform.position = Vector3.Lerp(startPos, water.transform.position.PlusY(0.25f), dT / 0.7f);
                waterRecycler.RotateToFaceMovement(water.transform.position);
                
                yield return null;
            }
            
            waterRecycler.boat.Play("Boat Idle");

            MoveBottomGateUp();

            yield return new WaitForSeconds(0.5f);

            // True parents the boat to the water so it rides the 0.5-second rise, then unparents
            // it when the tween completes.
            MoveWaterUp(true);

            yield return new WaitForSeconds(0.5f);

            // The boat now sits at the upper level, so the top gate opens for its exit.
            MoveTopGateDown();

            yield return new WaitForSeconds(0.5f);
            
            // Called while the exit gate is open; the gate closes half a second later.
            waterRecycler.ExitLock(Gt);

            yield return new WaitForSeconds(0.5f);

            MoveTopGateUp();
        }

        private IEnumerator PlayMoveDownLockSequence(WaterRecycler waterRecycler)
        {
            waterRecycler.boat.Play("Boat Idle");

            // Water at its resting low level is raised first, so the top gate opens onto a full
            // chamber.
            if (Mathf.Approximately(water.transform.localPosition.y, _waterStartY))
            {
                MoveWaterUp(false);
            }

            yield return new WaitForSeconds(0.25f);

            MoveTopGateDown();

            yield return new WaitForSeconds(0.5f);

            var dT = 0f;

            var startPos = waterRecycler.transform.position;
            
            while (dT < 0.7f)
            {
                waterRecycler.boat.Play("Boat Move");

                dT += Time.deltaTime;
                waterRecycler.transform.position = Vector3.Lerp(startPos, water.transform.position.PlusY(0.25f), dT / 0.7f);
                waterRecycler.RotateToFaceMovement(water.transform.position);
                
                yield return null;
            }
            
            waterRecycler.boat.Play("Boat Idle");

            MoveTopGateUp();

            yield return new WaitForSeconds(0.5f);

            MoveWaterDown(true);

            yield return new WaitForSeconds(0.5f);

            // The lowered water now matches the bottom level, so the bottom gate opens for the
            // exit.
            MoveBottomGateDown();

            yield return new WaitForSeconds(0.5f);
            
            waterRecycler.ExitLock(Gt);

            yield return new WaitForSeconds(0.5f);

            MoveBottomGateUp();
        }

        private void MoveBottomGateDown()
        {
            // The bottom gate sinks 1.25 units below its starting height over 0.5 seconds; each
            // gate move also plays a positional sound at that gate.
            bottomGate.DOLocalMoveY(_botStartY - 1.25f, 0.5f);
            
            ScriptableObjectSingleton<AudioHolder>.Instance.poundLockSounds.gateDown.Play(bottomGate.position);
        }

        private void MoveBottomGateUp()
        {
            bottomGate.DOLocalMoveY(_botStartY, 0.5f);
            
            ScriptableObjectSingleton<AudioHolder>.Instance.poundLockSounds.gateUp.Play(bottomGate.position);
        }
        
        private void MoveTopGateDown()
        {
            // The top gate drops only 0.25 units, against 1.25 for the bottom gate.
            topGate.DOLocalMoveY(_topStartY - 0.25f, 0.5f);
            
            ScriptableObjectSingleton<AudioHolder>.Instance.poundLockSounds.gateDown.Play(topGate.position);
        }

        private void MoveTopGateUp()
        {
            topGate.DOLocalMoveY(_topStartY, 0.5f);
            
            ScriptableObjectSingleton<AudioHolder>.Instance.poundLockSounds.gateUp.Play(topGate.position);
        }

        private void MoveWaterDown(bool parentBoat)
        {
            if (parentBoat)
            {
                // Parents the GameController's water recycler to the water so it moves with the
                // level; OnComplete releases it to the scene root.
                Utils.MonoSingleton<GameController>.Instance.waterRecycler.transform.parent = water;
            }
            
            water.DOLocalMoveY(_waterStartY, 0.5f).OnComplete(() =>
            {
                if (parentBoat)
                {
                    Utils.MonoSingleton<GameController>.Instance.waterRecycler.transform.parent = null;
                }
            });
            
            ScriptableObjectSingleton<AudioHolder>.Instance.poundLockSounds.waterDown.Play(water.position);
        }

        private void MoveWaterUp(bool parentBoat)
        {
            if (parentBoat)
            {
                Utils.MonoSingleton<GameController>.Instance.waterRecycler.transform.parent = water;
            }
            
            // The high level is one unit above the resting height recorded at placement.
            water.DOLocalMoveY(_waterStartY + 1, 0.5f).OnComplete(() =>
            {
                if (parentBoat)
                {
                    Utils.MonoSingleton<GameController>.Instance.waterRecycler.transform.parent = null;
                }
            });
            
            ScriptableObjectSingleton<AudioHolder>.Instance.poundLockSounds.waterUp.Play(water.position);
        }
    }
}
