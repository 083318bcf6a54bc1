/*
 * Presents a clickable panel for a building's power, with title, description, cost, icon and an
 * activate button. A separate hover tooltip appears while the pointer is over the panel. Create
 * builds the ability, places the panel at the building's centre and replays its entry animation.
 * It also shows the shout marker for powers not yet recorded, and disables the button if the
 * ability cannot activate. PressSelectionButton hands the ability to SelectionHandler, switches to
 * touch placement in touch mode and records the power in a static set. Initialized becomes true
 * 0.1 seconds after Create.
 */
using System.Collections.Generic;
using Controller;
using Framework;
using Lib.InteractionModes;
using Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using View.Handlers;
using View.Handlers.Selection;
using View.Buildings;
using Model.Abilities;
using TMPro;
using View.Effects;
using Global;

namespace View.UiHelpers.Abilities
{
    public class BuildingAbilityPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI descriptionText;
        [SerializeField] private TextMeshProUGUI costText;
        [SerializeField] private Image buttonImage;
        [SerializeField] private GameObject shout;
        [SerializeField] private Button activateButton;
        [SerializeField] private UiTweener hover;
        
        private ViewBuilding _targetBuilding;
        private Camera _mainCam;
        private UiTweener _uiTweener;
        private Ability _ability;

        /// <summary>
        /// Static, so it is shared by every panel and created lazily by whichever of Create or
        /// PressSelectionButton runs first.
        /// </summary>
        private static HashSet<Power> _shownHighlights;
        
        public ViewBuilding TargetBuilding => _targetBuilding;
        public Ability Ability => _ability;
        
        /// <summary>
        /// Set by Init through a delayed Invoke, so it only turns true 0.1 seconds after Create.
        /// </summary>
        private bool _initialized;

        public bool Initialized => _initialized;
        
        void Awake()
        {
            _uiTweener = GetComponent<UiTweener>();
        }

        public void Create(ViewBuilding targetBuilding, Power power)
        {
            _targetBuilding = targetBuilding;
            _mainCam = Camera.main;
            _ability = AbilityFactory.CreateAbility(power, targetBuilding);
            titleText.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Power.Title");
            descriptionText.text = _ability.GetDescription();
            
            costText.text = "<sprite name=resourcesTextSprite>" + _ability.Data.Cost.ToString();
            if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableZenMode)
            {
                costText.text = "";
            }
            
            buttonImage.sprite = _ability.Data.icon;
            
            // Initial placement uses the centre only; Update switches to the ability anchor when
            // the building has one.
            if (_mainCam) transform.position = _mainCam.WorldToScreenPoint(_targetBuilding.GetCentre());

            _uiTweener.Hide(false, false);
            _uiTweener.Show();

            if (_shownHighlights == null)
            {
                _shownHighlights = new HashSet<Power>();
            }

            // The check uses the power argument, while PressSelectionButton fills the set from the
            // ability data's abilityType.
            if (!_shownHighlights.Contains(power))
            {
                shout.SetActive(true);
            }

            // The button is only ever switched off here, never back on, so its state reflects
            // CanActivate at creation time.
            if (!_ability.CanActivate())
            {
                activateButton.interactable = false;
            }
            
            // Init runs once after 0.1 seconds of game time, because Invoke follows the time
            // scale.
            Invoke(nameof(Init), 0.1f);
        }

        private void Init()
        {
            _initialized = true;
        }
        
        public void PressSelectionButton()
        {
            // Order matters: the current ability hover is hidden, the ability is selected, and
            // then in touch mode the interaction mode changes.
            MonoSingleton<UIHandler>.Instance.HideCurrentAbilityHover();
            MonoSingleton<SelectionHandler>.Instance.SelectAbility(_ability);
            
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                MonoSingleton<GameController>.Instance.ChangeInteractionMode<TouchPlaceBuildingInteractionMode>(true);
            }

            if (_shownHighlights == null)
            {
                _shownHighlights = new HashSet<Power>();
            }
            
            // Recording here rather than in Create means the shout keeps appearing on new panels
            // until the player actually presses the button for that power.
            _shownHighlights.Add(_ability.Data.abilityType);
        }

        private void Update()
        {
            // Update tween position
            if (_targetBuilding != null)
            {
                if (_mainCam == null)
                {
                    _mainCam = Camera.main;
                }

                if (_mainCam != null)
                {
                    // Recomputed every frame so the panel follows the building when the camera
                    // moves.
                    transform.position = _mainCam.WorldToScreenPoint(
                        _targetBuilding.abilityAnchor != null 
                            ? _targetBuilding.abilityAnchor.position
                            : _targetBuilding.GetCentre()
                            );
                }
            }
        }

        public void Show()
        {
            _uiTweener.Show();
        }

        public void Hide()
        {
            _uiTweener.Hide(false, false);
            // Half a second lets the hide animation finish before removal.
            Destroy(gameObject, 0.5f);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Debug.Log("BuildingAbilityPanel PointerEnter".Yellow());
            // The tweener is flagged as hidden before Show, so Show treats the tooltip as hidden
            // whatever its current state.
            hover.IsHidden = true;
            hover.Show();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Debug.Log("BuildingAbilityPanel PointerEXIT".Yellow());
            hover.Hide(false, false);
        }
    }
}
