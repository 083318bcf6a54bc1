/*
 * Displays an animal's icon and, after the pointer rests on it, shows the animal's name in the
 * shared hover popup. RefreshIcon makes the icon nearly transparent when the animal is discovered,
 * an AnimalsHandler exists and the animal is not among its active animals. Hover tracking starts
 * in OnPointerEnter and ends in OnPointerExitFunctions. Both do nothing while the pause menu is
 * shown or in the WorldMap scene, and in touch mode a pointer exit leaves hovering untouched.
 */
using System.Linq;
using Controller;
using Data;
using DG.Tweening;
using Framework;
using Model;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Global;
using Lib;
using Menus;
using UnityEngine.SceneManagement;
using Utils;
using View.Handlers;
using View.Handlers.Selection;

namespace View.UiHelpers.AnimalInterface
{
    public class AnimalPortraitIcon : TouchablePopUp
    {
        [SerializeField] protected Image icon;
        [SerializeField] protected AnimalType animalType;
        [SerializeField] private float hoverDurationToShowInfo;

        /// <summary>
        /// Static and shared by all portraits, so moving quickly from one portrait to another skips
        /// the wait.
        /// </summary>
        private static float _timeSinceLastHovered;

        private bool _isHovering;
        /// <summary>
        /// Counts down in seconds, but only on frames where the pointer moved less than 1 unit, so
        /// moving the mouse holds the timer.
        /// </summary>
        private float _hoverTime;
        private RectTransform _rectTransform;

        private Vector3 _prevMousePos;
        
        public void Init(AnimalType type)
        {
            animalType = type;
            RefreshIcon();
        }


        public void RefreshIcon()
        {
            var curIcon = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.GetAnimalIcon(animalType, true);
            icon.sprite = curIcon;
            var c = icon.color;

            // Example: a discovered animal missing from ActiveAnimals gets alpha 0.01. An
            // undiscovered animal, an active one, or a scene without AnimalsHandler gets full
            // alpha.
            if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.AnimalDiscovered(animalType) && MonoSingleton<AnimalsHandler>.Instance &&
                !MonoSingleton<AnimalsHandler>.Instance.ActiveAnimals.Contains(animalType))
                c.a = 0.01f;
            else c.a = 1f;
            
            icon.color = c;
        }

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            if (_isHovering && !MonoSingleton<PauseMenu>.Instance.IsShown)
            {
                if (Vector2.Distance(MonoSingleton<ControlsHandler>.Instance.GetMousePosition(), _prevMousePos) < 1f)
                {
                    _hoverTime -= Time.deltaTime;
                }

                // Once the timer is negative, the popup is shown again on every hovering frame.
                if (_hoverTime < 0)
                {
                    string discovered =
                        MonoSingleton<StringsController>.Instance.GetStringOrDefault(
                            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState
                                .AnimalDiscovered(animalType)
                                ? $"Animal.{animalType}.Name"
                                : "Animal.Undiscovered.Name");
                    
                    // The popup sits 10 units above the icon, scaled by the canvas scaler's y
                    // scale; at a scale of 1.5 that is 15 units.
                    MonoSingleton<UIHandler>.Instance.hoverPopup.ShowAtPosition(
                        _rectTransform.position + new Vector3(0, 1) * (10f *
                                                                       MonoSingleton<UIHandler>.Instance.canvasScaler
                                                                           .GetComponent<RectTransform>().localScale.y),
                        discovered,
                        null, 0f, 0f);
                }
                
                
                
                // Stored on every hovering frame so the next frame compares against this frame's
                // position.
                _prevMousePos = MonoSingleton<ControlsHandler>.Instance.GetMousePosition();
            }
            
        }

        protected override void OnPointerExitFunctions()
        {
            if (MonoSingleton<PauseMenu>.Instance.IsShown)
            {
                return;
            }
            
            if (SceneManager.GetActiveScene().name.Equals("WorldMap"))
            {
                return;
            }

            _isHovering = false;
            
            MonoSingleton<UIHandler>.Instance.hoverPopup.Hide();

            // Recorded for the quick re-hover check in OnPointerEnter.
            _timeSinceLastHovered = Time.time;

        }
        
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            if (MonoSingleton<PauseMenu>.Instance.IsShown)
            {
                return;
            }

            if (SceneManager.GetActiveScene().name.Equals("WorldMap"))
            {
                return;
            }

            _isHovering = true;

            // Reset the hover timer if the mouse re-hovers too quickly
            if ((Time.time - _timeSinceLastHovered) < 0.25f)
            {
                // Re-entering any portrait within 0.25 seconds of the last exit shows the name on
                // the first still frame, because one decrement takes the timer below zero.
                _hoverTime = 0;
            }
            else
            {
                // Set the timer to wait before showing the handle info
            _hoverTime = hoverDurationToShowInfo;
            
            }
            
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            // The base exit always runs, with null event data, before the touch-mode check.
            base.OnPointerExit(null);

            // In touch mode the hover state and popup are left as they are after the pointer
            // exits.
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                return;
            }
            
            OnPointerExitFunctions();
        }
    }
}
