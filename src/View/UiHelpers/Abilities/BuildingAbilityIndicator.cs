/*
 * Shows a bobbing icon above a building that has a power. Create builds the ability and takes its
 * icon, and Update follows the building on screen with a small vertical sine bob. The component
 * subscribes to the static handbook event in Awake and unsubscribes in OnDestroy. It hides while
 * the handbook is open and shows again when the handbook closes. Hide does nothing in tutorial
 * video recording mode; otherwise it animates out and destroys the object.
 */
using Controller;
using Framework;
using Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using View.Handlers;
using View.Handlers.Selection;
using View.HandbookPrototype;
using View.Buildings;
using Model.Abilities;

namespace View.UiHelpers.Abilities
{
    public class BuildingAbilityIndicator : MonoBehaviour
    {
        [SerializeField] private Image buttonImage;

        private ViewBuilding _targetBuilding;
        private Camera _mainCam;
        private UiTweener _uiTweener;
        
        private Ability _ability;

        void Awake()
        {
            _uiTweener = GetComponent<UiTweener>();
            HandbookHandler.HandbookOpened += OnHandbookOpened;
        }

        public void Create(ViewBuilding targetBuilding, Model.Power power)
        {
            _ability = AbilityFactory.CreateAbility(power, targetBuilding);
            _targetBuilding = targetBuilding;
            _mainCam = Camera.main;
            buttonImage.sprite = _ability.Data.icon;
        }

        private void Update()
        {
            // Update tween position
            if (_targetBuilding != null)
            {
                // Camera.main may not be available yet, so it is looked up again until found.
                if (_mainCam == null)
                {
                    _mainCam = Camera.main;
                }

                if (_mainCam != null)
                {
                    // Uses the same anchor-or-centre tracking as the hover, plus a bob.
                    // Sin(time*5)*5 swings between -5 and +5 screen units, with a period of 2π/5,
                    // about 1.26 seconds.
                    transform.position = _mainCam.WorldToScreenPoint(
                        _targetBuilding.abilityAnchor != null 
                        ? _targetBuilding.abilityAnchor.position
                        : _targetBuilding.GetCentre()
                        ).PlusY(Mathf.Sin(Time.time * 5) * 5);
                }
            }
        }

        private void OnDestroy()
        {
            // The event is static, so without this a destroyed indicator would still be called
            // whenever the handbook opens.
            HandbookHandler.HandbookOpened -= OnHandbookOpened;
        }

        public void Hide()
        {
            // During tutorial video recording, the indicator stays on screen and is never
            // destroyed by this call.
            if (Controller.GameController.LoadMode == Lib.LoadMode.TutorialVideoRecording)
            {
                return;
            }
            
            _uiTweener.Hide(false, false);
            // Half a second lets the hide animation finish before removal.
            Destroy(gameObject, 0.5f);
        }

        private void OnHandbookOpened(bool open)
        {
            if (open)
            {
                _uiTweener.Hide(false, false);
            }
            else
            {
                _uiTweener.Show();
            }
        }
    }
}
