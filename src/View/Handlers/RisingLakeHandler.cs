/*
 * Runs the one-time rising-lake event on the TropicalCaldera map. Once progression tier 2 is
 * reached and weather is playing, a 12-second countdown starts a DOTween sequence that spawns and
 * raises the lake mesh, converts the queued tiles in ten timed batches through game commands,
 * restores building placement and autosaves. Progress is kept in climateState: hasPlayedRisingLake
 * is set when the sequence starts and hasReplacedLakeFloor when the tiles are done, so a game
 * loaded between the two flags gets the lake at full height and replays only the tile batches. In
 * tutorial video recording the handler stays alive on any mission, and TutorialVideoSpawnLake
 * places a scaled-down lake.
 */
using System.Collections;
using System.Collections.Generic;
using Controller;
using UnityEngine;
using Utils;
using Controller.Map;
using DG.Tweening;
using Framework;
using Global;
using Lib;
using Model;
using Model.Commands;
using Model.Abilities;
using View.Audio;
using View.Buildings.Nature;
using View.Tiles.Gameplay;

namespace View.Handlers
{
    public class RisingLakeHandler : MonoSingleton<RisingLakeHandler>
    {
        public GameObject lakePrefab;
        /// <summary>
        /// Lets the first Update take a one-time copy of the tile list and restore a lake from a
        /// loaded game.
        /// </summary>
        private bool _firstFrame = true;
        /// <summary>
        /// Countdown to the sequence, where float.MaxValue means not armed. The first frame the
        /// conditions hold sets it to 12, later such frames subtract deltaTime, and the 200 cut-off
        /// in Update tells the two states apart.
        /// </summary>
        private float _startTimer = float.MaxValue;

        /// <summary>
        /// Stops a second sequence from being built while one runs; _s is the running sequence,
        /// which CheckIfCanStartRisingLake pauses and its coroutine resumes.
        /// </summary>
        private bool _isSequencePlaying;
        private Sequence _s;

        /// <summary>
        /// Number of one-second batches the tile conversion is split into; ReplaceLakeTiles sizes
        /// each batch from it.
        /// </summary>
        private int tileChangeBuckets = 10;
        /// <summary>
        /// Working copy of MapState.tilesToReplaceWithLake; ReplaceLakeTiles removes each entry it
        /// handles from this copy, not from the MapState list.
        /// </summary>
        private List<Vector2Int> tilesToReplace;
        /// <summary>
        /// Starting count, kept so the batch size does not shrink as the list empties.
        /// </summary>
        private int numerOfTilesToReplace;
        
        void Start()
        {
            // Tutorial recording gets an empty list instead of null so the first Update can copy
            // it, and it skips the mission check below.
            if(GameController.LoadMode == LoadMode.TutorialVideoRecording)
            {
                if(MapController.Instance.MapState.tilesToReplaceWithLake == null)
                {
                    MapController.Instance.MapState.tilesToReplaceWithLake = new List<Vector2Int>();
                }

                return;
            }
            
            if(GameController.Instance.Mission != Mission.TropicalCaldera)
            {
                Destroy(this.gameObject);
                // Destroy waits for the frame's end: without this the first Update still copies the null tile list.
                enabled = false;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (_firstFrame)
            {
                _firstFrame = false;

                tilesToReplace = new List<Vector2Int>(MapController.Instance.MapState.tilesToReplaceWithLake);
                numerOfTilesToReplace = tilesToReplace.Count;

                
                // The game was saved after the sequence started: show the finished lake, and if
                // the floor flag was never set, run the tile batches again without the intro.
                if (GameController.Instance.GameState.climateState.hasPlayedRisingLake)
                {
                    ImmediateSpawnLake();
                    if (!GameController.Instance.GameState.climateState.hasReplacedLakeFloor)
                    {
                        FinishInterruptedRisingLake();
                    }
                }
            }

            // Called on every frame these conditions hold until the lake has played; unlike the
            // sequence trigger it keys off WeatherCycleTimer rather than whether weather is
            // playing.
            if (CheckConditionsForRisingLakeMusic() &&
                !GameController.Instance.GameState.climateState.hasPlayedRisingLake)
            {
                MusicController.Instance.PlayCalderaFillingTrack();
            }
            
            if (CheckConditionsForRisingLake())
            {
                // Example: the conditions first hold, so the timer becomes 12; at 60 fps it
                // reaches 0 after about 720 frames on which the conditions hold, then it is reset
                // and the sequence starts. Frames where the conditions fail leave the timer where
                // it is, so the count resumes rather than restarting.
                if(_startTimer < 200f)
                {
                    _startTimer -= Time.deltaTime;
                    if(_startTimer <= 0f)
                    {
                        _startTimer = float.MaxValue;
                        // Starting sets hasPlayedRisingLake, so the conditions fail from then on
                        // and the countdown cannot fire again.
                        StartRisingLakeSequence();
                    }
                }
                else
                {
                    _startTimer = 12f;
                }
            }

           
        }

        private bool CheckConditionsForRisingLake()
        {
            return GameController.Instance.Mission == Mission.TropicalCaldera &&
                   !GameController.Instance.GameState.climateState.hasPlayedRisingLake &&
                   GameController.Instance.GameState.progressionState.ProgressionTier >= 2 &&
                   WeatherHandler.Instance.IsWeatherPlaying();
        }

        private bool CheckConditionsForRisingLakeMusic()
        {
            return GameController.Instance.Mission == Mission.TropicalCaldera &&
                   GameController.Instance.GameState.progressionState.ProgressionTier >= 2 &&
                   GameController.Instance.GameState.climateState.WeatherCycleTimer>0f;
        }
        
        /// <summary>
        /// Hides undo and blocks placement, then sets hasPlayedRisingLake up front so a save made
        /// during the sequence is restored through FinishInterruptedRisingLake. Timeline: weather
        /// gate, 1 s, lake rise, 1 s, ten batches 1 s apart, stop and autosave, 2 s, floor flag, 6
        /// s, rain track.
        /// </summary>
        public void StartRisingLakeSequence()
        {
            if(_isSequencePlaying) return;

            UIHandler.Instance.undoButton.Hide(false, false);
            GameController.Instance.CurrentInteractionMode.SetBuildingPlacementState(false, false);
            
            GameController.Instance.GameState.climateState.hasPlayedRisingLake = true;
            _isSequencePlaying = true;
            _s = DOTween.Sequence();
            _s.AppendCallback(CheckIfCanStartRisingLake);
            _s.AppendInterval(1f);
            _s.AppendCallback(StartRisingLake);
            _s.AppendInterval(1f);
            
            for (int i = 0; i < tileChangeBuckets; i++)
            {
                // Every callback works on the same shared list, so each one takes whatever
                // positions are still left.
                _s.AppendCallback(()=>ReplaceLakeTiles(tilesToReplace));
                _s.AppendInterval(1f);
            }

            _s.AppendCallback(StopRisingLake);
            _s.AppendInterval(2f);
            // Also set by StopRisingLake before its autosave.
            _s.AppendCallback(()=>
            {
                GameController.Instance.GameState.climateState.hasReplacedLakeFloor = true;
            });
            _s.AppendInterval(6f);
            _s.AppendCallback(() =>
            {
                Debug.Log("Music: PlayRainTrack");
                MusicController.Instance.PlayRainTrack();
            });
            _s.Play();
        }

        /// <summary>
        /// Pausing from inside the first callback holds the whole timeline until weather plays; the
        /// coroutine resumes it, on its first check if weather is already on or the debug flag is
        /// set.
        /// </summary>
        private void CheckIfCanStartRisingLake()
        {
            //Pause until Caldera weather is on
            _s.Pause();
            StartCoroutine(CanStartRisingLake());
        }

        private IEnumerator CanStartRisingLake()
        {
            while (!debugRunSequence && !WeatherHandler.Instance.IsWeatherPlaying())
            {
                yield return null;
            }
         
            _s.Play();
        }

        private void StartRisingLake()
        {
            // This is the prefab's shared material, so the depth values set here apply to the
            // instance created next and to anything else using that material.
            Material lakeMat = lakePrefab.GetComponent<MeshRenderer>().sharedMaterial;
            
            GameObject lake = Instantiate(lakePrefab);
            // Rises to the same 2.4 height that ImmediateSpawnLake sets directly, over 10 s;
            // _DepthLength eases from 0.025 to 0.001 in the last 2.5 s (7.5 s delay plus 2.5 s).
            lake.transform.DOLocalMoveY(2.4f, 10f);
            lakeMat.SetFloat("_DepthLength", 0.025f);
            lakeMat.DOFloat(0.001f, "_DepthLength", 2.5f).SetDelay(7.5f);
        }

        /// <summary>
        /// Places the lake in its finished state, at full height with the final depth value, for
        /// loaded games and the tutorial video.
        /// </summary>
        private void ImmediateSpawnLake()
        {
            GameObject lake = Instantiate(lakePrefab);
            lake.transform.SetLocalY(2.4f);
            lakePrefab.GetComponent<MeshRenderer>().sharedMaterial.SetFloat("_DepthLength", 0.001f);
            
            if (GameController.LoadMode == LoadMode.TutorialVideoRecording)
            {
                lake.transform.SetLocalX(7f);
                lake.transform.SetLocalZ(8f);
                lake.transform.SetScale(0.3f);
            }
        }

        /// <summary>
        /// Handles a game loaded mid-sequence: no rise animation or weather wait, only the ten
        /// batches, the stop with its autosave, and the floor flag.
        /// </summary>
        private void FinishInterruptedRisingLake()
        {
            if (_isSequencePlaying) return;
            
            GameController.Instance.CurrentInteractionMode.SetBuildingPlacementState(false, false);
            _isSequencePlaying = true;
            _s = DOTween.Sequence();
            
            for (int i = 0; i < tileChangeBuckets; i++)
            {
                _s.AppendCallback(()=>ReplaceLakeTiles(tilesToReplace));
                _s.AppendInterval(1f);
            }

            _s.AppendCallback(StopRisingLake);
            _s.AppendInterval(2f);
            _s.AppendCallback(()=>
            {
                GameController.Instance.GameState.climateState.hasReplacedLakeFloor = true;
            });
            _s.Play();
        }
        
        /// <summary>
        /// Converts one batch of positions from lakeTiles and applies them as a single Command. The
        /// loop runs numerOfTilesToReplace/10 + 2 times, so ten batches cover the whole list: with
        /// 45 tiles each batch picks up to 6, giving 60 picks for 45 positions, and batches stop
        /// picking once the list is empty. An empty batch still executes a Command with no deltas.
        /// </summary>
        public void ReplaceLakeTiles(List<Vector2Int> lakeTiles)
        {
            List<Delta> newDeltas = new List<Delta>();

            for (int i = 0; i <= numerOfTilesToReplace/tileChangeBuckets+1; i++)
            {
                if (lakeTiles.Count > 0)
                {
                    // The picked entry is removed from the list so later picks and batches do not
                    // take it again.
                    Vector2Int pos = lakeTiles.ChooseOne();
                    Tile t = MapController.Instance.MapState.GetTile(pos);

                    lakeTiles.Remove(pos);

                    // Plain ground becomes lake floor and rock or lava becomes ocean rock, while
                    // ocean rock is left as is. Every case continues the loop, so only types not
                    // listed here reach the building check.
                    switch (t.type)
                    {
                        case Model.Type.Wasteland:
                        case Model.Type.Soil:
                        case Model.Type.Greenery:
                        case Model.Type.DryRiverbed:
                        case Model.Type.River:
                        case Model.Type.Ash:
                        {
                            Delta delta = new Delta(t, Model.Type.LakeFloor);
                            newDeltas.Add(delta);
                            continue;
                        }
                        case Model.Type.OceanRock:
                            continue;
                        case Model.Type.Rock:
                        case Model.Type.Lava:
                        case Model.Type.LavaSource:
                        {
                            //Update Model
                            Delta delta = new Delta(t, Model.Type.OceanRock);
                            newDeltas.Add(delta);
                            continue;
                        }    
                    }

                    // Buildings get no delta: only their oldType changes, to ocean rock for a
                    // geothermal plant and lake floor otherwise, while a fissure keeps its type
                    // and only swaps its view effect from smoke to bubbles.
                    if (t.type.IsBuilding())
                    {
                        //Check for Building Specific Edge Cases
                        if (t.type == Type.GeothermalPlant)
                        {
                            t.oldType = Type.OceanRock;
                            continue;
                        }

                        if (t.type == Type.Fissure)
                        {
                            ViewFissure fissure = MapController.Instance.GetGameplayTile(pos).GetComponentInChildren<ViewFissure>();
                            fissure.SwitchSmokeToBubbles();
                            continue;
                        }
                        
                        t.oldType = Type.LakeFloor;
                        continue;
                    }
                    // Any other non-building type also becomes lake floor.
                    Delta d = new Delta(t, Model.Type.LakeFloor);
                    newDeltas.Add(d);
                }
            }
            // One command per batch, run through GameController like the game's other map changes.
            Command c = new Command(newDeltas);
            GameController.Instance.ExecuteCommand(c);
        }

        /// <summary>
        /// Re-enables placement, clears the running guard, and sets the floor flag before
        /// autosaving so the saved game is not treated as interrupted on load.
        /// </summary>
        private void StopRisingLake()
        {
            GameController.Instance.CurrentInteractionMode.SetBuildingPlacementState(true, true);
                
            _isSequencePlaying = false;
            GameController.Instance.GameState.climateState.hasReplacedLakeFloor = true;
            CampaignStateManager.Instance.AutosaveCurrentGameState();
        }

        /// <summary>
        /// Lets CanStartRisingLake skip the weather wait; nothing clears it after use.
        /// </summary>
        private bool debugRunSequence;
        public void DebugStartRisingLakeSequence()
        {
            debugRunSequence = true;
            StartRisingLakeSequence();
        }

        //Called by the TutorialHandler
        public void TutorialVideoSpawnLake()
        {
            ImmediateSpawnLake();
        }
    }
}
