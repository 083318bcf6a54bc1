/*
 * Runs a hands-off showcase mode. StartAppreciation hides the cursor and tile highlight and starts
 * a coroutine loop. Each pass fades to black, cuts the camera to a point of interest, then slowly
 * orbits toward a nearby point while fading back in. Any button press calls StopAppreciation,
 * which stops both coroutines and restores the canvases, highlight, cursor and camera control.
 * After 60 seconds in one session, the appreciate achievement is evaluated, at most once for this
 * component's lifetime.
 */
namespace View.UiHelpers
{
    using System.Collections;
    using System.Collections.Generic;
    using Config;
    using Framework;
    using UnityEngine;
    using Controller;
    using Controller.Map;
    using Handlers.Selection;
    using Model;
    using Utils;
    using UnityEngine.InputSystem;
    using UnityEngine.InputSystem.Utilities;
    using External;

    public class Appreciate : MonoBehaviour
    {
        /// <summary>
        /// Non-null exactly while appreciation runs; guards against starting twice and makes
        /// stopping a no-op otherwise.
        /// </summary>
        private Coroutine _routine;
        
        private Coroutine _panRoutine;

        /// <summary>
        /// Base hold time per shot; each shot picks 0.9 to 1.2 times this.
        /// </summary>
        [SerializeField]
        private float holdDuration = 8f;
        
        /// <summary>
        /// Keeps sampled environment points this many tiles away from the map border.
        /// </summary>
        [SerializeField]
        private int edgePadding = 5;

        [SerializeField]
        private float fadeDuration = 2f;

        private bool _isAppreciating;
        public bool IsAppreciating => _isAppreciating;

        private float _appreciateTimer;

        private bool _hasTriedToPingAchievement;
        
        public void StartAppreciation()
        {
            // Ignored while a run is already active.
            if (_routine == null)
            {
                _isAppreciating = true;
                _appreciateTimer = 0f;
                MonoSingleton<SelectionHandler>.Instance.DisableTileHighlight();
                Cursor.visible = false;
                _routine = StartCoroutine(AppreciationRoutine());
            }
        }

        private void Update()
        {
            if (!_isAppreciating)
            {
                return;
            }
            
            _appreciateTimer += Time.deltaTime;
            // The achievement flag is never reset, so evaluation happens only once even across
            // several sessions.
            if (_appreciateTimer >= 60f && !_hasTriedToPingAchievement)
            {
                _hasTriedToPingAchievement = true;
                MonoSingleton<AchievementsHandler>.Instance.EvaluateAppreciateCondition();
            }
            
            // Any button on any device ends the session; StopAppreciation checks _routine, so
            // extra calls do nothing.
            InputSystem.onAnyButtonPress.CallOnce(_ =>
            {
                StopAppreciation();
            });
        }

        private IEnumerator AppreciationRoutine()
        {
            while (_isAppreciating)
            {
                MonoSingleton<Global.GlobalCanvas>.Instance.FadeToColor(Color.black, fadeDuration);
                yield return new WaitForSeconds(fadeDuration);
                MonoSingleton<Controller.EndingScreenHandler>.Instance.fullCanvasGroup.alpha = 0f;

                var poi = GetPointOfInterest();
                MonoSingleton<CameraController>.Instance.CutToPoint(poi);

                // With holdDuration 8 the shot lasts 7.2 to 9.6 seconds. The pan runs for that
                // plus 0.9 fade durations, so it continues into the next fade to black.
                var holdTime = Random.Range(holdDuration * 0.9f, holdDuration * 1.2f);
                // Pans to a random point 1 to 3 units from the point of interest on a horizontal
                // circle.
                _panRoutine = StartCoroutine(MonoSingleton<CameraController>.Instance.MoveCameraToPoint(holdTime + fadeDuration * 0.9f, 
                    RandomUtils.OnCircle(poi, Random.Range(1f, 3f), Vector3.up), 0f, lockCursor: false)); // make sure the cursor visibility will stay as it is
                MonoSingleton<Global.GlobalCanvas>.Instance.FadeFromColor(Color.black, fadeDuration);
                yield return new WaitForSeconds(holdTime);
            }
        }

        /// <summary>
        /// When animal groups exist, about half the shots target an animal; otherwise always the
        /// environment.
        /// </summary>
        private Vector3 GetPointOfInterest() // animal or anywhere
        {
            if (MonoSingleton<AnimalController>.Instance.AnimalState.GroupCount > 0)
            {
                if (Random.value > 0.5f)
                {
                    return GetAnimalPointOfInterest();
                }
                else
                {
                    return GetEnvironmentalPointOfInterest();
                }
            }
            else
            {
                return GetEnvironmentalPointOfInterest();
            }
        }

        /// <summary>
        /// Falls back to the environment when no group is at least adequately happy or its view has
        /// no animals; height is flattened to 0.
        /// </summary>
        private Vector3 GetAnimalPointOfInterest()
        {
            
            var animalGroup = MonoSingleton<AnimalController>.Instance.AnimalState.GetRandomGroupWithHappinessAdequateOrBetter();
            if (animalGroup == null)
            {
                return GetEnvironmentalPointOfInterest();
            }

            var viewAnimalGroup = MonoSingleton<AnimalController>.Instance.GetViewAnimalGroup(animalGroup);
            if (viewAnimalGroup == null || viewAnimalGroup.Animals.Count <= 0)
            {
                return GetEnvironmentalPointOfInterest();
            }

            return RandomUtils.Choose(viewAnimalGroup.Animals).transform.position.WithY(0);
        }

        /// <summary>
        /// Samples ten random points and keeps the one whose radius-5 circle holds the most
        /// distinct tile types. Ties keep the earlier point because the test is strict, and the -1
        /// start accepts the first sample. With padding 5, coordinates run from 5 to MapSize - 6,
        /// since the integer Random.Range excludes its upper bound.
        /// </summary>
        private Vector3 GetEnvironmentalPointOfInterest()
        {
            var numTests = 10; // how many tests to make
            var bestScore = -1;
            var bestPoint = Vector2Int.zero;
            
            for (var i = 0; i < numTests; i++)
            {
                var point = new Vector2Int(Random.Range(this.edgePadding, GameConstants.MapSize - this.edgePadding),
                    Random.Range(this.edgePadding, GameConstants.MapSize - this.edgePadding));
                
                var set = new HashSet<Model.Type>();
                
                // get all tiles within a radius of the point
                foreach (var coord in CartesianUtils.GetFilledCircle(5, point))
                {
                    var tile = MonoSingleton<MapController>.Instance.GetGameplayTile(coord.x, coord.y);
                    
                    // count how many different types there are
                    set.Add(tile.type);
                }
                
                if (set.Count > bestScore)
                {
                    bestPoint = point;
                    bestScore = set.Count;
                }
            }
            
            return new Vector3(bestPoint.x, 0, bestPoint.y);
        }

        /// <summary>
        /// Restores state only if a run is active: fade tweens are killed first, then the ending
        /// and fullscreen canvas alphas, highlight, cursor, lock state and camera control are
        /// reset.
        /// </summary>
        private void StopAppreciation()
        {
            if (_routine != null)
            {
                MonoSingleton<Global.GlobalCanvas>.Instance.KillFadeCanvasTweens();
                _isAppreciating = false;
                print("Stop appreciation".Red());
                StopCoroutine(_routine);
                if (_panRoutine != null)
                {
                    StopCoroutine(_panRoutine);
                    _panRoutine = null;
                }
                MonoSingleton<Controller.EndingScreenHandler>.Instance.fullCanvasGroup.alpha = 1f;
                MonoSingleton<Global.GlobalCanvas>.Instance.fullscreenCanvasGroup.alpha = 0f;
                MonoSingleton<SelectionHandler>.Instance.TryEnableTileHighlight();
                Cursor.visible = true;
                CameraController.SetDefaultCursorLockState();
                MonoSingleton<CameraController>.Instance.IsCameraBeingControlled = false;
                _routine = null;
            }
        }
    }
}
