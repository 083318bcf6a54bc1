/*
 * While the pointer is over this goal segment, it shows a localized progress popup and grows
 * toScale to 1.1 over 0.25 seconds. On exit it shrinks toScale back to its start scale over 0.4
 * seconds. The popup text comes from one of four branches: tier 3 animal group counts, tier 3
 * coastal city progress per type, tier 3 recycling progress, or tier 2 progress for type. Only one
 * DOTween sequence is alive at a time, because each handler kills the running one before starting
 * its own.
 */
using Controller;
using DG.Tweening;
using Framework;
using Model;
using Model.State;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;
using View.Handlers;
using View.Handlers.Selection;

namespace View.UiHelpers.Panels
{
    public class GoalSegmentOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] public string key;
        [SerializeField] public Vector2 offset;
        [SerializeField] private float pivotX;
        [SerializeField] private float pivotY = 0.5f;

        [SerializeField] public Transform toScale;

        [SerializeField] public Type type;

        [SerializeField] public ProgressionState.Tier3ProgressionType progressionType;

        public bool useTier3;

        private float _startScale;

        private Sequence _sequence;

        /// <summary>
        /// Replaces any offset set in the Inspector with (65, 0) and fixes the rest scale at 1.
        /// </summary>
        private void Awake()
        {
            _startScale = 1;
            offset = new Vector2(65, 0);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // In touch mode the exit handler returns early and never hides the popup, so the
            // previous popup is hidden here before a new one is shown.
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                MonoSingleton<UIHandler>.Instance.hoverPopup.Hide();
            }

            string toFormat = "";
            string finalString = "";

            // Puts the smaller percent sign before the number for Turkish and after it otherwise,
            // e.g. "<size=75%>%</size>45" versus "45<size=75%>%</size>".
            string formatStringStart = MonoSingleton<StringsController>.Instance.IsTurkish ? "<size=75%>%</size>" : "";
            string formatStringEnd = MonoSingleton<StringsController>.Instance.IsTurkish ? "" : "<size=75%>%</size>";

            if (useTier3)
            {
                toFormat = MonoSingleton<StringsController>.Instance.GetStringOrDefault(
                    $"Ui.PopupPanels.{progressionType}"
                );

                // Animal goals show a count instead of a percentage, so 3 happy groups out of 5
                // gives "3/5".
                if (progressionType == ProgressionState.Tier3ProgressionType.Animals)
                {
                    finalString = string.Format(toFormat, $"{MonoSingleton<GameController>.Instance.GameState.progressionState.Tier3HappyAnimalGroupsCurrent}/" +
                                                          $"{MonoSingleton<GameController>.Instance.GameState.progressionState.Tier3HappyAnimalGroupsTarget}");
                }
                else if (MonoSingleton<GameController>.Instance && MonoSingleton<GameController>.Instance.Mission == Mission.CoastalCity)
                {
                    // Progress is a fraction floored to a whole percent, so 0.456 shows 45.
                    finalString = string.Format(toFormat, $"{formatStringStart}{Mathf.FloorToInt(MonoSingleton<GameController>.Instance.GameState.progressionState.GetProgressForTier3City(progressionType) * 100)}{formatStringEnd}");
                }
                else
                {
                    finalString = string.Format(toFormat, $"{formatStringStart}{Mathf.FloorToInt(MonoSingleton<GameController>.Instance.GameState.progressionState.Tier3RecyclingProgress * 100)}{formatStringEnd}");
                }
            }
            else
            {
                toFormat = MonoSingleton<StringsController>.Instance.GetStringOrDefault($"Ui.PopupPanels.{key}");
                // Two arguments go into the format: the building type's localized name, then its
                // tier 2 progress rounded, so 0.456 shows 46 here.
                finalString = string.Format(toFormat, $"{MonoSingleton<StringsController>.Instance.GetStringOrDefault($"Type.{type}.Name")}",
                    $"{formatStringStart}{Mathf.RoundToInt(MonoSingleton<GameController>.Instance.GameState.progressionState.Tier2Progress(type) * 100)}{formatStringEnd}");
            }

            // The offset is multiplied by the length of the canvas scaler's localScale vector. A
            // scale of (1, 1, 1) has length about 1.73, which turns (65, 0) into roughly (112.6,
            // 0).
            MonoSingleton<UIHandler>.Instance.hoverPopup.ShowAtPosition(transform.position + (Vector3)offset * MonoSingleton<UIHandler>.Instance.canvasScaler.GetComponent<RectTransform>().localScale.magnitude, 
                finalString,
                pivotX: this.pivotX,
                pivotY: this.pivotY);

            // Stops an unfinished exit tween, so the two tweens don't both drive the scale.
            if (_sequence != null)
            {
                _sequence.Kill();
                _sequence = null;
            }

            if (toScale)
            {
                _sequence = DOTween.Sequence();
                // Snaps to the start scale when the sequence begins, so the grow always starts
                // from 1, even if the shrink was cut off halfway.
                _sequence.OnStart(() =>
                {
                    toScale.SetScale(_startScale);
                });
                _sequence.Append(toScale.DOScale(1.1f, 0.25f).SetEase(Ease.InOutSine));
                // Clears the field when the tween finishes, so the next handler has nothing to
                // kill.
                _sequence.OnComplete(() => { _sequence = null; });
                _sequence.Play();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // In touch mode the popup stays up after the pointer leaves, and the segment keeps its
            // enlarged scale.
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode) return;

            MonoSingleton<UIHandler>.Instance.hoverPopup.Hide();

            if (_sequence != null)
            {
                _sequence.Kill();
                _sequence = null;
            }

            if (toScale)
            {
                _sequence = DOTween.Sequence();
                _sequence.Append(toScale.DOScale(_startScale, 0.4f).SetEase(Ease.InOutSine));
                _sequence.OnComplete(() => { _sequence = null; });
                _sequence.Play();
            }
        }
    }
}
