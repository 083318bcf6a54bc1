/*
 * Shows the airship building in stages by Tier3 recycling progress, and recycles the stations next
 * to it. Start registers this with GameController and sets the stages, and Update rechecks them
 * once a second. A stage that switches on plays dust and a 0.25 s bright flash.
 * RecycleAdjacentRecyclingStations collects distinct stations next to any covered tile, plus the
 * air recycler's building outside CoastalCity. It then recycles each one with a command, a sync, a
 * poof, a sound and resources sent toward this building.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Data;
using DG.Tweening;
using Framework;
using Model;
using Model.Buildings;
using Model.Commands;
using Model.Helpers;
using OneLine;
using SoundManager;
using UnityEngine;
using Utils;
using View.Handlers;
using View.Tiles.Gameplay;

namespace View.Buildings.Tier3
{
    public class ViewAirshipBuilding : MonoBehaviour
    {
        /// <summary>
        /// Order stages by ascending percentToEnable. Each stage covers its value up to the next
        /// stage's value, and the last covers its value and above.
        /// </summary>
        [SerializeField, OneLineWithHeader] private CompletionStage[] stages;
        private ViewBuilding _vb;
        [SerializeField] private ParticleSystem tierDust;

        [System.Serializable]
        struct CompletionStage
        {
            public float percentToEnable;
            public GameObject gameObject;
        }
        
        void Awake()
        {
            _vb = GetComponent<ViewBuilding>();
        }

        void Start()
        {
            EnableCorrectStages();
            GameController.Instance.viewAirshipBuilding = this;
        }

        /// <summary>
        /// Starts at 1, so the first timed recheck comes a second after Start's own check.
        /// </summary>
        private float _timer = 1f;
        
        // Update is called once per frame
        void Update()
        {
            _timer -= Time.deltaTime;
            if (_timer <= 0f)
            {
                _timer = 1f;
                EnableCorrectStages();
            }
        }

        private void EnableCorrectStages()
        {
            for (var index = 0; index < stages.Length; index++)
            {
                // Remaining fraction is 1 - count/100, floored at 0. E.g. a count of 40 gives 0.6,
                // which with stages at 0, 0.5 and 1 enables only the 0.5 stage. A count of 0 gives
                // 1, which enables the last stage.
                var percentRemaining = 1 - (GameController.Instance.GameState.progressionState.Tier3RecyclingCount / 100f);
                percentRemaining = Mathf.Max(0, percentRemaining);
                // For the last index the first test short-circuits, so stages[index + 1] is never
                // read past the end.
                if ((index == stages.Length - 1 && percentRemaining >= stages[index].percentToEnable) ||
                    (percentRemaining >= stages[index].percentToEnable && percentRemaining < stages[index + 1].percentToEnable))
                {
                    // Dust and flash fire only when a stage goes from inactive to active, not on
                    // every recheck.
                    if (!stages[index].gameObject.activeInHierarchy)
                    {
                        tierDust.Play();
                        FlashBuildingRoutine(stages[index].gameObject);
                    }
                    stages[index].gameObject.SetActive(true);
                }
                else
                {
                    stages[index].gameObject.SetActive(false);
                }
            }
        }
        private static readonly int Preview = Shader.PropertyToID("_Preview");

        private void FlashBuildingRoutine(GameObject tier)
        {
            Renderer[] meshes = tier.GetComponentsInChildren<Renderer>(true);
            // One property block is shared by all the stage's renderers. Preview goes from 2 to 0
            // over 0.25 s and is reapplied on each tween update; passing null at the end removes
            // the override.
            MaterialPropertyBlock mbp = new MaterialPropertyBlock();
            var previewBrightness = 2f;
            mbp.SetFloat(Preview, 2f);
            foreach (Renderer mesh in meshes)
            {
                mesh.SetPropertyBlock(mbp);
            }
            
            DOTween.To(() => previewBrightness, x => previewBrightness = x, 0f, 0.25f)
                .OnUpdate(() =>
                {
                    mbp.SetFloat(Preview, previewBrightness);
                    foreach (Renderer mesh in meshes)
                    {
                        mesh.SetPropertyBlock(mbp);
                    }
                })
                .OnComplete(() =>
                {
                    foreach (Renderer mesh in meshes)
                    {
                        mesh.SetPropertyBlock(null);
                    }
                });
        }
        
        public void RecycleAdjacentRecyclingStations()
        {
            // A set, so a station that touches several covered tiles is recycled once.
            var neighbours = new HashSet<Building>();
            // Walks every tile of the footprint from the building origin; e.g. a 2x3 footprint
            // checks 6 tiles with 4 neighbours each.
            for (var x = 0; x < _vb.UnderlyingBuilding.Footprint.x; x++)
            {
                for (var z = 0; z < _vb.UnderlyingBuilding.Footprint.y; z++)
                {
                    foreach (var neighbour in MonoSingleton<MapController>.Instance.MapState
                                 .GetTile(_vb.UnderlyingBuilding.x + x, _vb.UnderlyingBuilding.z + z)
                                 .Get4Neighbours())
                    {
                        if (neighbour.type.IsRecyclingStation())
                        {
                            neighbours.Add(MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(neighbour));
                        }
                    }
                }
            }

            // The air recycler's building joins the list and its object is hidden before the
            // recycling loop runs.
            if (MonoSingleton<GameController>.Instance.Mission != Model.Mission.CoastalCity && MonoSingleton<GameController>.Instance.airRecycler)
            {
                neighbours.Add(MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(MonoSingleton<GameController>.Instance.airRecycler.HomeTile.UnderlyingTile));
                MonoSingleton<GameController>.Instance.airRecycler.gameObject.SetActive(false);
            }

            foreach (var building in neighbours)
            {
                var tile = MonoSingleton<MapController>.Instance.MapState.GetTile(building.x, building.z);
                var gameplayTile =
                    MonoSingleton<MapController>.Instance.GetGameplayTile(building.x, building.z);
                // The view building is looked up before the recycle command runs, and its position
                // is still used for the poof and the resources afterward.
                var viewBuilding =
                    MonoSingleton<MapController>.Instance.GetViewBuildingAt(gameplayTile);
                var newCommand = new Command(RecyclingHelper.RecycleBuildingAtTile(tile));
                MonoSingleton<GameController>.Instance.ExecuteCommand(newCommand);
                MonoSingleton<MapSyncController>.Instance.ManuallySyncBuildingTiles(building, false);
                // The poof is sized by the longer footprint side; e.g. 2x3 gives 3.
                var sizeOfBuilding = Mathf.Max(building.Footprint.x, building.Footprint.y);
                MonoSingleton<ParticleEffectsHandler>.Instance.PlayBuildingRecyclePoof(viewBuilding.transform.position, sizeOfBuilding);
                AudioHolder.Instance.generalRecycle.Play();
                MonoSingleton<ResourceTornadoHandler>.Instance.SendResourcesFromAtoBLots(viewBuilding.GetCentre().PlusY(0.5f), _vb.GetCentre().PlusY(0.5f));
            }
        }
    }
}
