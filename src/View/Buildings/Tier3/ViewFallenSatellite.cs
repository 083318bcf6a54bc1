/*
 * Plays a falling arrival for a newly placed building. The camera moves to it, and the model is
 * set to Y 30 and tweened to world Y 0 over 12 seconds with OutSine easing, while the root sways
 * along X. On landing the sway stops and a landing clip hands over to a queued water idle.
 * Buildings loaded from a save skip the sequence.
 */
using DG.Tweening;
using Framework;
using UnityEngine;

namespace View.Buildings.Tier3
{
    public class ViewFallenSatellite : MonoBehaviour, ICallOnPlace
    {
        [SerializeField]
        private GameObject buildingModel;

        [SerializeField]
        private Animation anim;
        
        private ViewBuilding _viewBuilding;

        private bool _isFalling;
        private Vector3 _startPos;

        private float _sequenceTimeStart;

        private float _oscillationTimer;

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
            _startPos = transform.localPosition;
        }

        private void Update()
        {
            if (_isFalling)
            {
                _oscillationTimer -= Time.deltaTime;

                // sin(t + π/2) - 1 equals cos(t) - 1, so the offset runs from 0 to -2 before
                // doubling; the starting timer of 12 gives about -0.16, then -0.31 along X.
                var x = Mathf.Sin(_oscillationTimer + Mathf.PI/2) - 1;

                transform.localPosition = _startPos.PlusX(x * 2f);
            }
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            if (isLoadingFromSave)
            {
                _isFalling = false;
                return;
            }
            
            PlayFallingSequence();
        }

        private void PlayFallingSequence()
        {
            CoroutineUtils.StartCoroutine(
                Utils.MonoSingleton<CameraController>.Instance.MoveCameraToPoint(
                    2, _viewBuilding.GetCentre(), 8, true));

            buildingModel.transform.SetY(30);
            _isFalling = true;
            _sequenceTimeStart = Time.time;
            _oscillationTimer = 12;

            var fallSequence = DOTween.Sequence();
            fallSequence.Append(buildingModel.transform.DOMoveY(0, 12).SetEase(Ease.OutSine));
            // Clearing the flag freezes the sway at its last offset once the drop tween ends.
            fallSequence.AppendCallback(() => _isFalling = false);
            fallSequence.AppendCallback(()
                =>
            {
                anim.Play("Landing");
                anim.PlayQueued("Water Idle");
            });
            fallSequence.Play();
        }
    }
}
