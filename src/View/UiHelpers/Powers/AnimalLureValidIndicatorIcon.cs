/*
 * Shows a cursor-following indicator while an animal lure is being placed, and tints it green or
 * orange depending on whether the lure can be placed there and whether it is far enough from other
 * herds. Init must run before the first Update, because Update reads the lure on every frame.
 * Start records the pointer and adds one icon for each animal in the current region. Update then
 * moves the indicator to either the touch position or the pointer position. It repaints the
 * indicator only when the lure's answer changes, and it tracks what is currently shown in two bool
 * flags.
 */
using System.Collections.Generic;
using Controller;
using Data;
using DG.Tweening;
using Framework;
using Lib.Powers;
using Model;
using Shapes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;
using View.Handlers;
using View.Handlers.Selection;

namespace View.UiHelpers.Powers
{
    public class AnimalLureValidIndicatorIcon : MonoBehaviour
    {
        public Image animalIcon;
        public Image invalidIcon;
        public Image border;

        public Transform iconContainer;
        public GameObject animalSpecificIconPrefab;
        /// <summary>
        /// Start fills this with one icon per entry of the region's animal dictionary, and the list
        /// stays empty when the region has no animals.
        /// </summary>
        private List<AnimalLureAnimalIcon> animalSpecificIcons;

        public Transform toTween;

        public Image distanceIndicatorArrow;
        public GameObject distanceArrowInvalidIcon;

        private AnimalLureOld animalLure;
        private Pointer pointer;

        /// <summary>
        /// This is a fraction of screen width, so on a 1920 px wide screen the indicator sits 48 px
        /// to the right of the point it follows.
        /// </summary>
        private const float MinorPositionOffset = 0.025f;

        /// <summary>
        /// This starts false, so Init always paints one of the two states explicitly instead of
        /// relying on this default.
        /// </summary>
        private bool _currentlyShowingValid;
        private bool _currentlyShowingTooClose;

        /// <summary>
        /// In touch mode this is added before the screen-width offset, so the indicator ends up 25
        /// + 48 = 73 px right of the touch point on a 1920 px screen.
        /// </summary>
        private Vector2 touchOffset = new Vector2(25, 0);

        public void Init(AnimalLureOld animalLure)
        {
            Debug.Log("Being initiated!");
            this.animalLure = animalLure;

            if (animalLure.ValidTarget())
            {
                SetValid();
            }
            else
            {
                SetInvalid();
            }

            // The arrow always starts out positive, and the first Update repaints it if the lure
            // is already too close to another herd.
            SetDistanceArrowIndicatorPositive();
        }

        private void SetValid()
        {
            invalidIcon.gameObject.SetActive(false);
            border.color = Color.green;
            animalIcon.color = new Color(0.3f, 1, 0.6f, 1);
            _currentlyShowingValid = true;
        }

        private void SetInvalid()
        {
            invalidIcon.gameObject.SetActive(true);
            border.color = Color.red;
            animalIcon.color = new Color(1, 0.5f, 0.3f, 1);
            _currentlyShowingValid = false;
        }

        private void SetDistanceArrowIndicator()
        {
            // The flag check means the arrow's colour and icon are set only on a transition, not
            // on every frame.
            if (animalLure.SufficientDistanceToOtherHerds())
            {
                if (_currentlyShowingTooClose)
                {
                    SetDistanceArrowIndicatorPositive();
                }
            }
            else
            {
                if (!_currentlyShowingTooClose)
                {
                    SetDistanceArrowIndicatorNegative();
                }
            }
        }

        private void SetDistanceArrowIndicatorPositive()
        {
            distanceArrowInvalidIcon.SetActive(false);
            distanceIndicatorArrow.color = new Color(0.3f, 1, 0.6f, 1);
            _currentlyShowingTooClose = false;
        }

        private void SetDistanceArrowIndicatorNegative()
        {
            distanceArrowInvalidIcon.SetActive(true);
            distanceIndicatorArrow.color = new Color(1, 0.5f, 0.3f, 1);
            _currentlyShowingTooClose = true;
        }

        private void Start()
        {
            pointer = Pointer.current;

            transform.position = new Vector3(pointer.position.x.ReadValue() + Screen.width * MinorPositionOffset,
                pointer.position.y.ReadValue(), 0);

            // The template is deactivated so that it does not show as an icon itself, and each
            // clone is reactivated after it is instantiated.
            animalSpecificIconPrefab.SetActive(false);

            animalSpecificIcons = new List<AnimalLureAnimalIcon>();
            foreach (var animalData in MonoSingleton<AnimalsHandler>.Instance.animalsInCurrentRegion)
            {
                var animalIcon = Instantiate(animalSpecificIconPrefab, transform.position, Quaternion.identity,
                    iconContainer);
                animalIcon.SetActive(true);
                var animalIconComponent = animalIcon.GetComponent<AnimalLureAnimalIcon>();
                // Each icon receives the dictionary key as its animal type and the value as its
                // config.
                animalIconComponent.Init(animalData.Key, animalData.Value);
                animalSpecificIcons.Add(animalIconComponent);
            }
        }

        private void MoveHighlightToCenter()
        {
            var center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            transform.position = center;
        }

        private void Update()
        {
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                var positionToUse = MonoSingleton<TouchPlacementHandler>.Instance.PointerPositionInitialOffset +
                                    touchOffset;
                // The Vector2 converts implicitly to the Vector3 parameter with z = 0.
                transform.position = GetOffsetPosition(positionToUse);
            }
            else
            {
                var mousePosition = new Vector2(pointer.position.x.ReadValue(), pointer.position.y.ReadValue());
                transform.position = GetOffsetPosition(mousePosition);
            }

            // Like SetDistanceArrowIndicator, this compares the lure's answer with
            // _currentlyShowingValid so that SetValid or SetInvalid runs only when the result
            // flips.
            if (animalLure.ValidTarget())
            {
                if (!_currentlyShowingValid)
                {
                    SetValid();
                }
            }
            else
            {
                if (_currentlyShowingValid)
                {
                    SetInvalid();
                }
            }

            SetDistanceArrowIndicator();
        }

        private Vector3 GetOffsetPosition(Vector3 startingPosition)
        {
            return new Vector3(startingPosition.x + Screen.width * MinorPositionOffset, startingPosition.y, 0);
        }
    }

    public class AnimalLureAnimalIcon : MonoBehaviour
    {
        public Image animalIcon;
        public Image iconCover;
        public GameObject textHolder;
        public TMPro.TextMeshProUGUI percentageText;

        public Transform toTween;

        public GameObject activeAnimalIndicator;

        private AnimalConfig _config;
        private AnimalType _animalTypeType;

        /// <summary>
        /// Sets the icon sprite from the shared prefab holder for the given type, and keeps the
        /// type and config for later use.
        /// </summary>
        public void Init(AnimalType animalTypeType, AnimalConfig config)
        {
            _config = config;
            animalIcon.sprite = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.GetAnimalIconAuto(animalTypeType);
            _animalTypeType = animalTypeType;
        }
    }
}
