/*
 * Controls a mission launch button hidden behind a hinged cover. Start shows the mission's icon
 * from MissionConfig. Enable swings the cover open to -115° on X over 0.5 s, and Disable closes it
 * over 0.3 s. Both take an optional delay.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace View.UiHelpers.SeedbankSatellitePanel
{
    public class SatelliteBalloonLaunchButton : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private Transform cover;
        public Model.Mission mission;
        
        private bool _interactable;

        private void Awake()
        {
            _interactable = false;
        }

        private void Start()
        {
            // The mission must be set before Start, because GetDataForKey is looked up with it
            // here.
            icon.sprite = Framework.ScriptableObjectSingleton<Data.MissionConfig>.Instance.GetDataForKey(mission).missionIcon;
        }

        public void Enable(float delay = 0f)
        {
            _interactable = true;
            cover.DOLocalRotateQuaternion(Quaternion.Euler(-115f, 0, 0), .5f).SetDelay(delay);
        }
        
        public void Disable(float delay = 0f)
        {
            _interactable = false;
            cover.DOLocalRotateQuaternion(Quaternion.Euler(0, 0, 0), .3f).SetDelay(delay);
        }

        public void PressButton()
        {
            
        }
    }
}
