/*
 * Short-lived icon marking one climate change. Init sets the icon, border colour and sign, plays a
 * matching sound, then runs a tween that waits, pops in, drifts, shrinks and destroys the object.
 * Meanwhile Start and Update keep the icon over the world point that lay under its first screen
 * position.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Framework;
using SoundManager;

using Model.Buildings;
using Model.Buildings.Interfaces;
using Model.Helpers;


namespace View.UiHelpers.Climate
{
    public class ClimateImpactIndicatorIcon : MonoBehaviour
    {
        public Image icon;
        public Image border;

        public TMPro.TextMeshProUGUI sign;
        public Transform toTween;

        Vector3 _startPos;

        public void Init(Data.ClimateImpact.ClimatePair climatePair)
        {
            icon.sprite = climatePair.climateParameter.icon;
            // Only temperature and humidity have sounds. A change of exactly zero matches neither
            // branch, so border, sign and sound stay as they were.
            if (climatePair.f > 0)
            {
                border.color = Color.green;
                sign.text = "<color=green>+</color>";
                if (climatePair.climateParameter == ClimateParameter.Temperature)
                    ScriptableObjectSingleton<Data.AudioHolder>.Instance.climatePipHot.Play();
                else if (climatePair.climateParameter == ClimateParameter.Humidity)
                    ScriptableObjectSingleton<Data.AudioHolder>.Instance.climatePipWet.Play();
            }
            else if (climatePair.f < 0)
            {
                border.color = Color.red;
                sign.text = "<color=red>-</color>";
                if (climatePair.climateParameter == ClimateParameter.Temperature)
                    ScriptableObjectSingleton<Data.AudioHolder>.Instance.climatePipCold.Play();
                else if (climatePair.climateParameter == ClimateParameter.Humidity)
                    ScriptableObjectSingleton<Data.AudioHolder>.Instance.climatePipDry.Play();
            }

            // Timing: 2 s hidden, a 0.2 s pop with OutBack overshoot 1.2, a 2 s linear move and a
            // 0.5 s shrink. The object is destroyed 1 s after the sequence ends, about 5.7 s in
            // all.
            toTween.SetScale(0.001f);
            var seq = DOTween.Sequence();
            seq.AppendInterval(2f);
            seq.Append(toTween.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack, 1.2f));
            // DOLocalMove targets an absolute local position, here 30 units along the transform's
            // up direction.
            seq.Append(toTween.DOLocalMove(toTween.up * 30f, 2f).SetEase(Ease.Linear));
            seq.Append(toTween.DOScale(Vector3.zero, 0.5f));
            seq.OnComplete(() => Destroy(gameObject, 1f));
            seq.Play();
        }

        void Start()
        {
            // Captured once so Update can re-project it every frame and keep the icon over the
            // same world spot while the camera moves.
            _startPos = Camera.main.ScreenToWorldPoint(transform.position);
        }

        void Update()
        {
            transform.position = Camera.main.WorldToScreenPoint(_startPos);
        }
    }


}
