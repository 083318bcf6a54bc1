/*
 * Shows floating text over a building, and only for an ideal climate range does it fill the text,
 * with the ideal-range label and the building's bonus value. Init then pops the text in, drifts it
 * and destroys it. Start records a world point from the object's screen position, and Update
 * reprojects that point so the text stays over the same spot as the camera moves.
 */
using Controller;
using DG.Tweening;
using Framework;
using Model;
using Model.Buildings;
using Model.Buildings.Interfaces;
using TMPro;
using UnityEngine;
using Utils;
using View.Handlers;

namespace View.UiHelpers.Climate
{
    public class ClimateEffectivenessIndicatorText : MonoBehaviour
    {
        public TextMeshProUGUI text;
        public RectTransform toTween;

        private Vector3 _startPos;
        public void Init(Building building, float delay)
        {
          
            // The cast expects a building that implements IHasClimateEffectivenessRange. The label
            // comes from the third entry of the building's effectiveness ranges.
            if (((IHasClimateEffectivenessRange)building).ClimateRange == ClimateEffectivenessRange.Ideal)
            {
                var key = building.BuildingData.GetClimateEffectivenessRanges()[2].textKey;
                
                text.text = "<ideal>" + MonoSingleton<StringsController>.Instance.GetStringOrDefault(key, false) +
                            "</ideal>" + $"+{ClimateEffectsAndThresholdsHandler.GetIdealBuildingValue(building)} <sprite name=\"resourcesTextSprite\" tint=1>";

                text = MonoSingleton<StringsController>.Instance.SetUpFont(text, false);
                
            }
            
           

            // The sequence waits for delay, pops in over 0.2 s, moves 35 units along its up axis
            // over 3 s, shrinks over 0.5 s, then destroys the object.
            toTween.SetScale(0.001f);
            DG.Tweening.Sequence seq = DG.Tweening.DOTween.Sequence()
                .AppendInterval(delay)
                .Append(toTween.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack, 1.2f))
                .Append(toTween.DOLocalMove(toTween.up * 35f, 3.0f).SetEase(Ease.Linear))
                .Append(toTween.DOScale(Vector3.zero, 0.5f)).OnComplete((() =>
                {
                    Destroy(gameObject);
                }));

            seq.Play();
        }

        private void Start()
        {
            _startPos = Camera.main.ScreenToWorldPoint(transform.position);
        }

        private void Update()
        {
            transform.position = Camera.main.WorldToScreenPoint(_startPos);
        }
    }
}
