/*
 * Plays a one-time satellite balloon launch when the seedbank uplink is placed, and refreshes the
 * utility panel's ability buttons on placement, when the launch ends and on removal. The launch is
 * a DOTween sequence that holds the balloon, plays its animation, lifts it away, then destroys it
 * and queues the building's idle clip.
 */
using Framework;
using Global;
using UnityEngine;
using Utils;
using ViewBuilding = View.Buildings.ViewBuilding;

namespace View.Buildings.Tier3
{
    using DG.Tweening;
    using View.Handlers;
    using View.UiHelpers.Panels;

    public class ViewSeedbankUplink : MonoBehaviour, ICallOnPlace, ICallOnRemove
    {
        [SerializeField]
        private GameObject satelliteBalloonPrefab;
        [SerializeField]
        private Transform launchLocation;
        [SerializeField]
        private Animation buildingAnim;

        private ViewBuilding _viewBuilding;
        
        /// <summary>
        /// Static, so it is shared by every uplink: once any uplink has launched a balloon, later
        /// placements only refresh the buttons.
        /// </summary>
        private static bool _hasPlayedBalloonAnim;

        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            if (isLoadingFromSave || _hasPlayedBalloonAnim)
            {
                EnableAbilityButton();
                return;
            }

            // No launch when the UI already has a seedbank uplink power.
            if (UIHandler.Instance.GetPower(Model.Power.SeedbankUplink))
            {
                return;
            }
            
            LaunchSatelliteBalloon();
        }

        public void LaunchSatelliteBalloon()
        {
            var playerProfileState = CampaignStateManager.Instance.PlayerProfileState;
            var seedBankState = playerProfileState.seedbankState;
            // A full seedbank skips the whole launch, including the camera move and setting the
            // flag.
            if (seedBankState.IsSeedbankFull())
            {
                return;
            }

            CoroutineUtils.StartCoroutine(CameraController.Instance.MoveCameraToPoint(1.5f, _viewBuilding.GetCentre(),
                10f));
            
            _hasPlayedBalloonAnim = true;
            
            // The balloon waits one unit below the launch point with its animation stopped, until
            // the first callback moves it up and plays it.
            var balloon = Instantiate(satelliteBalloonPrefab, launchLocation.transform.position - Vector3.up, Quaternion.identity);
            var anim = balloon.GetComponent<Animation>();
            anim.Stop();
            var seq = DOTween.Sequence();
            
            seq.AppendInterval(2f);
            seq.AppendCallback(() =>
            {
                balloon.transform.position = launchLocation.transform.position;
                anim.Play();
                anim.PlayQueued("Idle");
            });
            // Timeline: a 2 s hold, 5.6 s of animation, then an 8 s ease-in rise to world y 70,
            // about 15.6 s in all before cleanup.
            seq.AppendInterval(5.6f);
            seq.Append(balloon.transform.DOMoveY(70f, 8f).SetEase(Ease.InQuad));
            seq.AppendCallback(() =>
            {
                Destroy(balloon);
                EnableAbilityButton();
                QueueIdle();
            });
            seq.Play();
        }

        private void EnableAbilityButton()
        {
            // Enabling and disabling both just refresh the panel's buttons.
            UtilityPanel.Instance.RefreshButtons();
        }

        private void QueueIdle()
        {
            buildingAnim.PlayQueued("satelliteUplinkIdle");
        }

        private void DisableAbilityButton()
        {
            UtilityPanel.Instance.RefreshButtons();
        }

        public void RemoveBuilding()
        {
            DisableAbilityButton();
        }
    }
}
