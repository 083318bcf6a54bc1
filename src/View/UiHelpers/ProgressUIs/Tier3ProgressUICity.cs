/*
 * Draws the city's tier-3 goal ring, which has four quarter segments: seedbank, recycling, animals
 * and rocket. Each segment has its own material copy, with shader properties for progress and for
 * a projected preview, plus a centred icon, a completion tick and a hover target. Create must run
 * first, because it fills the dictionaries that Update, Project and HideProjection index by
 * progression type. The owner calls Update every frame to ease each segment toward the real
 * game-state progress. Create also starts a coroutine that polls every half second until all four
 * goals and the recyclers are ready, and then reveals the launch button.
 */
using System.Collections;
using System.Collections.Generic;
using Config;
using Controller;
using Controller.Map;
using Data;
using DG.Tweening;
using Framework;
using Lib.Recyclers;
using Model;
using Model.State;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.Handlers;
using View.Handlers.Selection;
using View.UiHelpers.AnimalInterface;
using View.UiHelpers.Panels;

namespace View.UiHelpers.ProgressUIs
{
    /// <summary>
    /// This class is not a MonoBehaviour, so Unity never calls its Update method, and the owner has
    /// to call it.
    /// </summary>
    [System.Serializable]
    public class Tier3ProgressUICity : ITier3ProgressionUI
    {
        /// <summary>
        /// The property IDs are cached once so that the per-frame SetFloat and GetFloat calls avoid
        /// string lookups.
        /// </summary>
        private static readonly int Progress = Shader.PropertyToID("_Progress");
        private static readonly int PreviewOffset = Shader.PropertyToID("_PreviewOffset");
        /// <summary>
        /// This field hides the name UnityEngine.Color inside the class, which is why colour values
        /// below are written fully qualified.
        /// </summary>
        private static readonly int Color = Shader.PropertyToID("_Color");
        private static readonly int ColorBg = Shader.PropertyToID("_ColorBg");
        private static readonly int PreviewCol = Shader.PropertyToID("_PreviewCol");
        private static readonly int Divisions = Shader.PropertyToID("_Divisions");
        public Transform uiParent;
        public CanvasScaler canvasScaler;
        public Image lineDivider;
        public Image segment;
        public Image tick;
        [SerializeField] private Button launchButton;
        [SerializeField] private GameObject animalButton;
        [SerializeField] private AnimalGoalPopup animalGoalPopup;
        private Dictionary<ProgressionState.Tier3ProgressionType, Image> _progressSegments;
        private Dictionary<ProgressionState.Tier3ProgressionType, Image> _ticks;

        private int _offset;
        private IEnumerator _launchRoutine;

        public void Create(ProgressionState progressionState)
        {
            _progressSegments = new Dictionary<ProgressionState.Tier3ProgressionType, Image>();
            _ticks = new Dictionary<ProgressionState.Tier3ProgressionType, Image>();

            // The 45° offset rotates every segment, divider and collider, so the quarters meet on
            // the diagonals rather than on the axes.
            _offset = 45;
            CreateSegment(ProgressionState.Tier3ProgressionType.Seedbank, progressionState, 0);
            CreateSegment(ProgressionState.Tier3ProgressionType.Recycling, progressionState, 1);
            // Rocket takes index 3 and Animals takes index 2, so a quarter's position comes from
            // idx and not from the order of these calls.
            CreateSegment(ProgressionState.Tier3ProgressionType.Rocket, progressionState, 3);
            CreateSegment(ProgressionState.Tier3ProgressionType.Animals, progressionState, 2);

            for (var i = 0; i < 4; i++)
            {
                var line = Object.Instantiate(lineDivider, uiParent);
                // The four dividers end up at 135°, 225°, 315° and 405°.
                line.rectTransform.rotation = Quaternion.Euler(0, 0, i * 90 + 90 + _offset);
            }

            animalGoalPopup.transform.SetAsLastSibling();
            _launchRoutine = LaunchButtonCheck();
            // Because the class is not a MonoBehaviour, the coroutine is started through the
            // StartCoroutine extension on the enumerator.
            _launchRoutine.StartCoroutine();
        }

        private void CreateSegment(ProgressionState.Tier3ProgressionType progressionType,
            ProgressionState progressionState,
            int idx, bool isButton = false)
        {
            var newSegment = Object.Instantiate(segment, uiParent);
            newSegment.rectTransform.rotation = Quaternion.Euler(0, 0, idx * 90 + _offset);
            // Each segment gets its own copy of the template material, so setting progress on one
            // segment does not change the others.
            newSegment.material = new Material(segment.material);
            // The initial fill is the real progress, so UpdateProgress begins easing from the
            // current value and not from zero.
            newSegment.material.SetFloat(Progress, progressionState.GetProgressForTier3City(progressionType));
            newSegment.material.SetFloat(PreviewOffset, 0f);
            newSegment.material.SetInt(Divisions, 4);
            newSegment.raycastTarget = false;

            var colors = MonoSingleton<ColorHandler>.Instance.GetColorsForTier3City(progressionType);
            if (colors.HasValue)
            {
                newSegment.material.SetColor(Color, colors.Value.fGColor);
                newSegment.material.SetColor(ColorBg, colors.Value.bGColor);
                newSegment.material.SetColor(PreviewCol, colors.Value.prevColor);
            }

            _progressSegments[progressionType] = newSegment;

            //========================================================================
            // icons

            var go = new GameObject(progressionType + " icon");

            var iconImage = go.AddComponent<Image>();
            iconImage.sprite =
                ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetCityTier3ProgressionSprite(
                    progressionType);

            var iconSize = 42;
            iconImage.rectTransform.SetLocalWidth(iconSize);
            iconImage.rectTransform.SetLocalHeight(iconSize);

            // Set the sprite's parent to the UI canvas
            iconImage.transform.SetParent(uiParent);
            iconImage.raycastTarget = false;

            if (colors.HasValue)
            {
                iconImage.color = isButton ? UnityEngine.Color.white : colors.Value.fGColor;
            }

            // With _offset = 45 this reduces to -idx * 90. For idx 0 that gives (0, 42), at the
            // top; idx 1 gives (-42, 0), idx 2 gives (0, -42) and idx 3 gives (42, 0).
            var angle = -(idx * 90 - 45) - _offset;
            var x = iconSize * Mathf.Sin(angle * Mathf.Deg2Rad);
            var y = iconSize * Mathf.Cos(angle * Mathf.Deg2Rad);
            iconImage.rectTransform.localPosition = new Vector3(x, y);


            // The tick is placed at the icon's world position shifted by PlusY(-5), and it stays
            // hidden until UpdateProgress finds that the goal is reached.
            var tickInstance =
                Object.Instantiate(tick, iconImage.transform.position.PlusY(-5), Quaternion.identity, uiParent)
                    .GetComponent<Image>();

            tickInstance.enabled = false;
            tickInstance.raycastTarget = false;
            _ticks[progressionType] = tickInstance;


            if (isButton)
            {
                // This overwrites the serialized animalButton with a fresh instance of the
                // holder's tier3AnimalsButton, centred in the ring. The icon is then moved just
                // after it in sibling order, so the icon draws above the button.
                animalButton = Object.Instantiate(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.tier3AnimalsButton,
                    uiParent).gameObject;
                animalButton.transform.localPosition = Vector3.zero;
                go.transform.SetSiblingIndex(animalButton.transform.GetSiblingIndex() + 1);

                var goalHover = animalButton.AddComponent<GoalSegmentOnHover>();
                goalHover.toScale = newSegment.transform;
                goalHover.useTier3 = true;
                goalHover.progressionType = progressionType;
            }
            else
            {
                var newColliderObject = new GameObject(progressionType + " collider");
                // This clear, sprite-less Image keeps the default raycast target, so it acts as an
                // invisible hit area for GoalSegmentOnHover. Hovering it scales the matching
                // segment.
                var newCollider = newColliderObject.AddComponent<Image>();
                var hoverIdentify = newColliderObject.AddComponent<GoalSegmentOnHover>();
                hoverIdentify.toScale = newSegment.transform;
                hoverIdentify.useTier3 = true;
                hoverIdentify.progressionType = progressionType;

                newCollider.sprite = null;
                newCollider.color = UnityEngine.Color.clear;
                // This gives a 105 px square. Its pivot is the top-left corner placed at the
                // ring's centre, and it is rotated idx * 90 + 135°, matching that segment's
                // quarter.
                var colliderSize = 52 * 2 + 1;
                newCollider.rectTransform.pivot = new Vector2(0, 1);
                newCollider.rectTransform.SetLocalWidth(colliderSize);
                newCollider.rectTransform.SetLocalHeight(colliderSize);
                newCollider.rectTransform.rotation = Quaternion.Euler(0, 0, idx * 90 + 90 + _offset);
                newCollider.transform.SetParent(uiParent);
                newCollider.rectTransform.localPosition = new Vector3(0, 0);
            }
        }

        public void Update()
        {
            UpdateProgress(ProgressionState.Tier3ProgressionType.Seedbank);
            UpdateProgress(ProgressionState.Tier3ProgressionType.Rocket);
            UpdateProgress(ProgressionState.Tier3ProgressionType.Animals);
            UpdateProgress(ProgressionState.Tier3ProgressionType.Recycling);
        }

        private void UpdateProgress(ProgressionState.Tier3ProgressionType progressionType)
        {
            // The material's current Progress value is the eased display state, because no
            // separate field is kept.
            var currentSmooth = _progressSegments[progressionType].material.GetFloat(Progress);
            var realProgress =
                MonoSingleton<GameController>.Instance.GameState.progressionState
                    .GetProgressForTier3City(progressionType);

            if (realProgress >= 1f)
            {
                _ticks[progressionType].enabled = true;
            }
            else
            {
                _ticks[progressionType].enabled = false;
            }

            // The display rises by at most 0.2 per second, so a full fill from 0 takes 5 s, and a
            // step from 0.5 at deltaTime 0.1 gives 0.52. Min also means that if the real progress
            // falls below the display, the display drops to it at once.
            var newSmooth = Mathf.Min(currentSmooth + .2f * Time.deltaTime, realProgress);
            _progressSegments[progressionType].material.SetFloat(Progress, newSmooth);
        }

        public void Project(GameState projectedState)
        {
            ProjectProgress(ProgressionState.Tier3ProgressionType.Recycling, projectedState);
            ProjectProgress(ProgressionState.Tier3ProgressionType.Animals, projectedState);
            ProjectProgress(ProgressionState.Tier3ProgressionType.Seedbank, projectedState);
            ProjectProgress(ProgressionState.Tier3ProgressionType.Rocket, projectedState);
        }

        private void ProjectProgress(ProgressionState.Tier3ProgressionType progressionType, GameState projectedState)
        {
            var currentState =
                MonoSingleton<GameController>.Instance.GameState.progressionState.GetProgressForTier3City(
                    progressionType);

            var changeInState =
                projectedState.progressionState.GetProgressForTier3City(progressionType) - currentState;

            // The preview offset is the projected change divided by 4. For example, a move from
            // 0.5 to 0.7 sets 0.05, and a negative change gives a negative offset.
            _progressSegments[progressionType].material.SetFloat(PreviewOffset, changeInState / 4);
        }

        public void HideProjection()
        {
            foreach (var pSeg in _progressSegments)
            {
                // Resetting every segment's offset to 0 clears whatever Project set.
                pSeg.Value.material.SetFloat(PreviewOffset, 0);
            }
        }

        public Button LaunchButton()
        {
            return launchButton;
        }

        public GameObject AnimalButton()
        {
            return animalButton;
        }

        public AnimalGoalPopup AnimalGoalPopup()
        {
            return animalGoalPopup;
        }

        private IEnumerator LaunchButtonCheck()
        {
            // The loop ends as soon as the button is active, or when it no longer exists, so no
            // polling continues after launch is enabled.
            while (launchButton && !launchButton.gameObject.activeSelf)
            {
                TryEnableLaunchButton();
                yield return new WaitForSeconds(.5f);
            }
        }

        private void TryEnableLaunchButton()
        {
            // All four city goals must be complete and the recyclers must be ready. The activeSelf
            // check stops these side effects from running twice.
            if (MonoSingleton<GameController>.Instance.GameState.progressionState.CityTier3Progress.rocketProgress >= 1
                && MonoSingleton<GameController>.Instance.GameState.progressionState.CityTier3Progress.seedbankProgress
                >= 1
                && MonoSingleton<GameController>.Instance.GameState.progressionState.CityTier3Progress
                    .animalHappinessProgress >= 1
                && MonoSingleton<GameController>.Instance.GameState.progressionState.CityTier3Progress.recyclingProgress
                >= 1
                && MonoSingleton<GameController>.Instance.AreRecyclersReadyToLeave()
                && !launchButton.gameObject.activeSelf)
            {
                launchButton.gameObject.SetActive(true);
                launchButton.transform.SetAsLastSibling();
                // While the launch button is showing, building placement is turned off, the undo
                // button is hidden and the selection is cleared.
                MonoSingleton<GameController>.Instance.CurrentInteractionMode.SetBuildingPlacementState(false, false);
                MonoSingleton<UIHandler>.Instance.undoButton.Hide(false, false);
                MonoSingleton<SelectionHandler>.Instance.DeselectAll();

                if (animalButton)
                {
                    animalButton.gameObject.SetActive(false);
                }

                if (MonoSingleton<GameController>.Instance.airRecycler)
                {
                    var e = MonoSingleton<GameController>.Instance.airRecycler;
                    e.gameObject.SetActive(false);
                    MonoSingleton<ParticleEffectsHandler>.Instance.PlayBuildingRecyclePoof(e.transform.position, 1);
                    // The air recycler is hidden with a poof effect, and resources fly from it to
                    // the surface of the tile at map coordinates (MapSize / 2, MapSize / 2), which
                    // uses integer division.
                    MonoSingleton<ResourceTornadoHandler>.Instance.SendResourcesFromAtoB(e.transform.position,
                        MonoSingleton<MapController>.Instance.GetGameplayTile(GameConstants.MapSize / 2,
                            GameConstants.MapSize / 2).GetSurfacePosition());
                }
            }
        }
    }
}
