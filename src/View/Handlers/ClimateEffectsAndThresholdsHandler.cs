/*
 * Turns climate-system events into visible and monetary rewards. Each frame it pays out climate
 * conditions queued on the climate blackboard, spawns overhead birds on a timer while a blackboard
 * flag is set, and in the polar region starts the aurora once its flag is set. A building that
 * lands in its ideal climate range gets an indicator, then a resource tornado and a currency
 * command after a further second, with the amount from GetIdealBuildingValue. Every payout reads
 * the old currency, executes a Command with a currency delta and then animates the UI count from
 * that old amount.
 */
using System.Collections;
using System.Collections.Generic;
using Config;
using Controller;
using Controller.Map;
using Data;
using Data.Climate;
using DG.Tweening;
using Framework;
using Lib;
using Model;
using Model.Buildings;
using Model.Buildings.Interfaces;
using Model.Buildings.Tier2;
using Model.Commands;
using UnityEngine;
using Utils;
using View.Animals;
using View.Buildings;
using View.Effects;
using View.Effects.TileAnims;
using View.Tiles.Gameplay;
using Random = UnityEngine.Random;

namespace View.Handlers
{
    public class ClimateEffectsAndThresholdsHandler : MonoSingleton<ClimateEffectsAndThresholdsHandler>
    {

        /// <summary>
        /// Seconds until the next bird flock. Starting at 0 means the first flock spawns on the
        /// first frame the SpawnOverheadBirds flag is set.
        /// </summary>
        private float _birdSpawnTimer = 0f;

        /// <summary>
        /// Cached aurora effect. While it is non-null no new effect is started, so the aurora is
        /// started at most once.
        /// </summary>
        ParticleSystem _aurora;

        private void Update()
        {
            if (GameController.Instance.GameState.climateState.ClimateBlackboard.toPayOut.Count > 0)
            {
                // Each queued name is added to paidOutThresholds before its coroutine starts, so a
                // name queued again later is not paid twice. The payout itself happens 5 seconds
                // later.
                foreach (var thresh in GameController.Instance.GameState.climateState.ClimateBlackboard.toPayOut)
                {
                    if (!GameController.Instance.GameState.climateState.ClimateBlackboard.paidOutThresholds.Contains(thresh))
                    {
                        GameController.Instance.GameState.climateState.ClimateBlackboard.paidOutThresholds.Add(thresh);
                        StartCoroutine(PayOutThreshold(thresh, 5f));
                    }

                }
                // The queue is cleared after the loop rather than inside it, so the collection is
                // not changed while it is being enumerated.
                GameController.Instance.GameState.climateState.ClimateBlackboard.toPayOut.Clear();
            }


            if (GameController.Instance.GameState.climateState.ClimateBlackboard.GetValue("SpawnOverheadBirds"))
            {
                _birdSpawnTimer -= Time.deltaTime;
                // The timer is reset inside SpawnBirdsOnTimer, not here.
                if (_birdSpawnTimer < 0)
                {
                    SpawnBirdsOnTimer();
                }
            }

            if (GameController.Instance.Region == Region.Polar)
            {
                if (GameController.Instance.GameState.climateState.ClimateBlackboard.GetValue("Aurora"))
                {
                    if (_aurora == null)
                    {
                        // Placed at the map's centre on x and four fifths of the way along z, at
                        // height 0. For example, if MapSize were 100 the effect would sit at (50,
                        // 0, 80).
                        _aurora = ParticleEffectsHandler.Instance.PlayAuroraEffect(new Vector3(GameConstants.MapSize/2f, 0f, GameConstants.MapSize*4/5f));
                    }
                }
            }
        }

        private void SpawnBirdsOnTimer()
        {
            // With int arguments Random.Range excludes its upper bound, so the next flock comes
            // after 30 to 44 whole seconds.
            _birdSpawnTimer = Random.Range(30, 45);
            AnimalController.Instance.SpawnOverheadBirds();
        }

        /// <summary>
        /// After the delay, pays the reward of the first climate condition whose keyWhenTrue
        /// matches the name. The break stops the search there, so at most one reward is paid per
        /// call; if nothing matches, nothing happens.
        /// </summary>
        private IEnumerator PayOutThreshold(string conditionName, float delay)
        {
            yield return new WaitForSeconds(delay);

            foreach (var condition in GameController.Instance.GameState.MissionData.climateData.climateConditions)
            {
                if (condition.keyWhenTrue == conditionName)
                {
                    // Read before ExecuteCommand so the UI count can animate from the pre-reward
                    // total up by the reward.
                    int oldCurrencyAmount = GameController.Instance.GameState.currency;
                    Command command = new Command(new List<Delta>())
                    {
                        currencyDelta = condition.resourceRewardWhenCompleted
                    };
              
                    GameController.Instance.ExecuteCommand(command);
                    UIHandler.Instance.CountDownUpBy(oldCurrencyAmount, 0, condition.resourceRewardWhenCompleted, timeDown: 1f, timeUp: 1f, delay: 0f);
                    ClimateInterfaceHandler.Instance.SendResourceTornadoFromBottomRight();
                    break;
                }
            }

        }

        /// <summary>
        /// Does nothing unless the interaction mode enables the climate panel and the building is
        /// in its ideal range. The cast requires the building to implement
        /// IHasClimateEffectivenessRange. The indicator appears after delay and the currency payout
        /// one second after that. In tutorial video recording mode only the indicator is skipped;
        /// the payout still runs.
        /// </summary>
        public void PlayClimateAnimForBuilding(ViewBuilding viewBuilding, float delay)
        {
            
            
            //all commands with ideal climate range will happen after a delay so the player can see the tiles earn their bask
            

            if (!GameController.Instance.CurrentInteractionMode.ClimatePanelEnabled()) return;
           
            Building b = viewBuilding.UnderlyingBuilding;


            if (((IHasClimateEffectivenessRange)b).ClimateRange == ClimateEffectivenessRange.Ideal)
            {
                if (GameController.LoadMode != LoadMode.TutorialVideoRecording)
                {
                    ClimateInterfaceHandler.Instance.CreateClimateEffectivenessRangeIndicator(b,
                        viewBuilding.GetCentre().PlusY(2f), delay);
                }

                StartCoroutine(CreateLeafTornadoAndChangeCurrency(viewBuilding, delay + 1f, GetIdealBuildingValue(viewBuilding.UnderlyingBuilding)));
            }

           
        }

        /// <summary>
        /// Shade pillar variant: it needs at least one shade triangle as well as the ideal range.
        /// It also plays a tile wave outward from the pillar over its ideal coordinates, starting
        /// at 60% of the delay. Unlike PlayClimateAnimForBuilding it checks neither the climate
        /// panel mode nor the recording mode, and the cast requires a ShadePillar.
        /// </summary>
        public void PlayShadePillarClimateAnims(ViewBuilding viewBuilding, float delay)
        {
            
            
            Building b = viewBuilding.UnderlyingBuilding;
            
            ClimateEffectivenessRange range = ((IHasClimateEffectivenessRange)b).ClimateRange;

            if (((ShadePillar)b).shadeTriangles.Count > 0&& range == ClimateEffectivenessRange.Ideal)
            {
                List<Vector2Int> idealCoords = ((IHasClimateEffectivenessRange)b).IdealCoords;
                PlayCircleTweenAnim(new Vector2Int(b.x, b.z), idealCoords, delay * 0.6f);
                ClimateInterfaceHandler.Instance.CreateClimateEffectivenessRangeIndicator(b,
                    viewBuilding.GetCentre().PlusY(2f), delay);
                StartCoroutine(CreateLeafTornadoAndChangeCurrency(viewBuilding, delay + 1f, GetIdealBuildingValue(viewBuilding.UnderlyingBuilding)));
            }

        }

        /// <summary>
        /// The command runs even if the view building was destroyed during the wait. Only the
        /// tornado and the count-up need the object to still exist, which the Unity null check on
        /// viewBuilding tests.
        /// </summary>
        private IEnumerator CreateLeafTornadoAndChangeCurrency(ViewBuilding viewBuilding, float delay,
            int amt)
        {
            yield return new WaitForSeconds(delay);

            int oldCurrencyAmount = GameController.Instance.GameState.currency;
            Command command = new Command(new List<Delta>())
            {
                currencyDelta = amt
            };
            
            GameController.Instance.ExecuteCommand(command);

            if (viewBuilding)
            {
                ResourceTornadoHandler.Instance.SendResourceBackToCurrencyPointLots(viewBuilding.GetCentre(),
                    viewBuilding.GetCentre().PlusY(3));
                UIHandler.Instance.CountDownUpBy(oldCurrencyAmount, 0, amt, 0f, .5f, 1);
            }
        }
        

        /// <summary>
        /// Rounds a fifth of the cost to the nearest multiple of 5, and shade pillars get three
        /// times that. For example, cost 130 gives 26, then 26 / 5 = 5.2, which rounds to 5, so the
        /// value is 25, or 75 for a shade pillar.
        /// </summary>
        public static int GetIdealBuildingValue(Building building)
        {
            int val = 5 * Mathf.RoundToInt(building.Cost * 0.2f / 5f);
            if (building.Type == Type.ShadePillar)
            {
                return val * 3;
            }
            
            return val;
        }



        /// <summary>
        /// Copies the ideal coordinates into a set before passing them to the outward tile wave.
        /// </summary>
        private void PlayCircleTweenAnim(Vector2Int origin, List<Vector2Int> idealCoords, float delay, int maxSize = 0)
        {
            TileAnimCircleTween.CreateTileWaveOutwards(origin, new HashSet<Vector2Int>(idealCoords), delay, maxSize);
        }


        /// <summary>
        /// Grows resource-giving vegetation with a plant poof on each coordinate in list order,
        /// pausing 0.02 to 0.05 seconds between them so they pop up one after another.
        /// </summary>
        private IEnumerator PlayRandomPopupAnims(List<Vector2Int> idealCoords, float delay, ViewBuilding building)
        {
            yield return new WaitForSeconds(delay);
            foreach (var coord in idealCoords)
            {
                CreateIdealVegetationAtCoords(coord, true, building);
                ParticleEffectsHandler.Instance.PlayPlantPoof(coord.ToVector3XZ(), 0);
                yield return new WaitForSeconds(Random.Range(0.02f, 0.05f));
            }
        }

        /// <summary>
        /// Picks a random ideal greenery prefab for the mission's region and returns early if none
        /// is found. The instance is parented under the tile's decorator, offset from the tile
        /// position by half of RandomUtils.InsideUnitCircleOnPlane(Vector3.up). It then receives
        /// its coordinates, the building and whether to grant resources when its growth completes.
        /// </summary>
        public void CreateIdealVegetationAtCoords(Vector2Int coord, bool giveResources = false, ViewBuilding building = null)
        {
            var gameplayTile = MapController.Instance.GetGameplayTile(coord.x, coord.y);
            
            
            VegetationGrowAnim vegetation = ScriptableObjectSingleton<PrefabHolder>.Instance.GetRandomIdealGreeneryVegetationForRegion(GameController.Instance.GameState.MissionData.Region);

            if (vegetation == null) return;
            
            VegetationGrowAnim veg = Instantiate(
                vegetation, gameplayTile.transform.position + RandomUtils.InsideUnitCircleOnPlane(Vector3.up) * 0.5f, Quaternion.identity,
                gameplayTile.CellVisuals.TileDecorator.transform);

            veg.coords = coord;
            veg.giveResourcesWhenComplete = giveResources;
            veg.building = building;

        }
    }
}
