/*
 * Drives the mission's animal goal popup, a single shared panel with one nav icon per animal
 * present in the mission. For the chosen animal it shows a habitat hint, a title and one row per
 * past guess. Start builds the icons once and hides the panel, and Update refreshes the icons and
 * the scan button every frame. Show and RefreshCurrentAnimal both go through ClickNavButton, which
 * rebuilds the guess rows and records the selected animal. Hide respects the pin unless it is
 * forced. Scanning selects a new AnimalLure ability, and the scan button is only usable once an
 * AnimalObservatory is placed.
 */
using System.Collections.Generic;
using System.Linq;
using Framework;
using Controller;
using Data;
using Global;
using Lib.InteractionModes;
using UnityEngine.Serialization;
using Model;
using Model.Abilities;
using Model.State;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using View.Animals;
using View.Handlers;
using View.Handlers.Selection;
using View.HandbookPrototype;
using View.UiHelpers.Panels;
using Object = UnityEngine.Object;

namespace View.UiHelpers.AnimalInterface
{
    public class AnimalGoalPopup : MonoSingleton<AnimalGoalPopup>, IPointerExitHandler
    {
        [SerializeField] private AnimalNavIcon animalDisplayEntryPrefab;
        [SerializeField] private AnimalGuessRow guessRowPrefab;
        [SerializeField] private AnimalPingResult scanResultPrefab;

        [SerializeField] public Transform listParent;

        [SerializeField] private Transform guessesParent;
        [SerializeField] private StringLookup hintText;
        [SerializeField] private StringLookup titleText;
        [SerializeField] private TextMeshProUGUI spawnReqsText;
        [SerializeField] private RectTransform arrow;
        [SerializeField] private Image pinImage;
        [SerializeField] private Sprite pin;
        [SerializeField] private Sprite pinned;
        [FormerlySerializedAs("unpinnedColour")] 
        [SerializeField] private Color pinnedColour;
        [SerializeField] private Transform tier3Normal;
        [SerializeField] private Transform tier3City;
        [SerializeField] private Vector3 pingResultOffset;
        
        [SerializeField] public Button scanButton;
        [SerializeField] private GameObject scanButtonShout;
        
        /// <summary>
        /// When true, Hide(false) leaves the popup open; any hide that gets through resets it to
        /// false.
        /// </summary>
        private bool _pinned;
        /// <summary>
        /// Set by PressScanButton and never cleared, so after the first scan the shout object stays
        /// off for the life of this component.
        /// </summary>
        private bool _scanPressedOnce;
        private UiTweener _uiTweener;
        /// <summary>
        /// Built in Populate from Start; Update, Show and SetAnimalTypeAsPresent all read it, and
        /// Show indexes its first entry, so the mission must list at least one animal.
        /// </summary>
        private List<AnimalNavIcon> _navButtons;
        /// <summary>
        /// AnimalType.Undiscovered marks that nothing has been chosen yet: Show then falls back to
        /// the first icon, and OpenInHandbook does nothing.
        /// </summary>
        private AnimalType _selectedAnimalType;
        public AnimalType SelectedAnimalType => _selectedAnimalType;
        private StringsController stringsController;

        /// <summary>
        /// A missing tweener counts as hidden, so this can be read before Awake without throwing.
        /// </summary>
        public bool IsHidden => _uiTweener == null || _uiTweener.IsHidden;

        /// <summary>
        /// Syncronous component initialization. Runs before Start.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            _uiTweener = GetComponent<UiTweener>();
            _selectedAnimalType = AnimalType.Undiscovered;
            stringsController = Controller.StringsController.Instance;
        }

        private void Start()
        {
            var _ = Instance;
            Populate();
            // Starts hidden, so the first Show gets past its IsHidden guard.
            _uiTweener.Hide(false, false);
            _pinned = false;
            UpdatePinColour();
            // Coastal City missions parent the popup under tier3City, every other mission under
            // tier3Normal; making it the last sibling draws it above the other children of that
            // container.
            transform.SetParent(GameController.Instance.Mission == Mission.CoastalCity ? tier3City : tier3Normal);
            transform.SetAsLastSibling();
        }

        private void Populate()
        {
            // One nav icon per animal of the mission, in the mission's order.
            _navButtons = new List<AnimalNavIcon>();
            foreach (AnimalType animalType in GameController.Instance.GameState.MissionData.animalsPresent.Keys)
            {
                AnimalNavIcon navButton = Instantiate(animalDisplayEntryPrefab, listParent);
                navButton.Init(animalType);
                _navButtons.Add(navButton);
            }
        }

        private void Update()
        {
            // Runs every frame, even while the popup is hidden.
            RefreshAnimalIcons();
            RefreshScanButton();
        }

        private void RefreshAnimalIcons()
        {
            foreach (AnimalNavIcon b in _navButtons)
            {
                b.RefreshIcon();
            }
        }

        public void ShowScanResult(AnimalRequirementsContext context, AnimalRequirement.RequirementsEvalResult[] resultOfGuess)
        {
            // Spawned on the UI canvas rather than under this popup, so hiding the popup does not
            // remove it.
            AnimalPingResult result = Instantiate<AnimalPingResult>(scanResultPrefab, UIHandler.Instance.uiCanvas.transform);
            result.Init(context, resultOfGuess, pingResultOffset, 10f);
            // Placed at the screen point of the scanned tile's surface plus pingResultOffset; as
            // first sibling it draws behind the canvas's other children.
            result.transform.position = Camera.main.WorldToScreenPoint(context.selectedTile.GetSurfacePosition() + pingResultOffset);
            result.transform.SetAsFirstSibling();
        }
        
        public void RefreshCurrentAnimal()
        {
            // Rebuilds the guess rows for the current selection. If no icon matches the type,
            // every icon is deselected and the guess list stays empty.
            ClickNavButton(_selectedAnimalType);
        }
        
        public void ClickNavButton(AnimalType animalType)
        {
            // Cleared before the search so that a type with no matching icon leaves an empty list.
            guessesParent.DestroyChildren();
            
            foreach (AnimalNavIcon button in _navButtons)
            {
                if (button.AnimalTypeType == animalType)
                {
                    // found this one, it's probably the one we want
                    button.SetSelected(true);
                    
                    int buttonIndex = _navButtons.IndexOf(button);
                    // The arrow's x is 68 plus 101 per icon index; for example, the third icon
                    // (index 2) puts it at 68 + 202 = 270.
                    arrow.anchoredPosition = arrow.anchoredPosition.WithX(68 + (buttonIndex * 101));
                    
                    hintText.UpdateKeyAndRefresh("Animal." + animalType + ".Habitat");
                    // The hint always uses the animal's habitat key, but the real name is shown
                    // only if the player's profile has discovered that animal; otherwise the
                    // undiscovered name key is used.
                    titleText.UpdateKeyAndRefresh(CampaignStateManager.Instance.PlayerProfileState.metaProgressState.AnimalDiscovered(animalType) ? "Animal." + animalType + ".Name" : "Animal.Undiscovered.Name");
                    guessesParent.DestroyChildren();
                    // One row is created per past guess, in the order the game state returns them.
                    List<AnimalGuessesState.AnimalGuess> guesses = GameController.Instance.GameState.animalGuessesState.GetPastGuessesForAnimal(animalType);
                    foreach (AnimalGuessesState.AnimalGuess guess in guesses)
                    {
                        AnimalGuessRow row = Instantiate(guessRowPrefab, guessesParent);
                        row.Init(animalType, guess);
                    }

                    // The selection only changes when a matching icon is found.
                    _selectedAnimalType = animalType;
                }
                else
                {
                    button.SetSelected(false);
                }
            }
            
            // This only happens while the lure is already the selected ability; the first check
            // covers a missing SelectionHandler.
            if (SelectionHandler.Instance && SelectionHandler.Instance.CurrentlySelectedAbility != null && SelectionHandler.Instance.CurrentlySelectedAbility.Data.abilityType == Power.AnimalLure)
            {
                // to stop scan panel from closing
                AnimalLure.OverrideClosingPanel = true;
                // Replaces the active lure with a newly created one.
                SelectionHandler.Instance.SelectAbility(AbilityFactory.CreateAbility(Power.AnimalLure, null));
            }
        }

        public void Show()
        {
            // Already visible: returns early, so the current selection and guess rows are not
            // rebuilt.
            if (!_uiTweener.IsHidden)
            {
                return;
            }
            
            gameObject.SetActive(true);  
            UpdatePinColour();
            _uiTweener.Show();

            if (_selectedAnimalType == AnimalType.Undiscovered)
            {
                // With nothing chosen yet, the first icon's animal is selected.
                ClickNavButton(_navButtons[0].AnimalTypeType);
            }
            else
            {
                ClickNavButton(_selectedAnimalType);
            }
        }
        
        public bool Hidden()
        {
            return _uiTweener.IsHidden;
        }

        public void Hide(bool forceHideEvenIfPinned)
        {
            if (_uiTweener.IsHidden)
            {
                return;
            }
            // A pinned popup only closes when the caller forces it.
            if (_pinned && !forceHideEvenIfPinned)
            {
                return;
            }
            
            // A forced hide also unpins the popup and destroys the guess rows.
            _pinned = false;
            guessesParent.DestroyChildren();
            _uiTweener.Hide(false, false);
        }
        
        public void TogglePinned()
        {
            // Only flips the state and the pin icon; the popup is neither shown nor hidden here.
            _pinned = !_pinned;
            UpdatePinColour();
        }
        
        private void UpdatePinColour()
        {
            // Pinned uses pinnedColour and the pinned sprite; unpinned uses white and the pin
            // sprite.
            pinImage.color = _pinned ? pinnedColour : Color.white;
            pinImage.sprite = _pinned ? pinned : pin;
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
        }
        
        public void PressScanButton()
        {
            // we need to close the hover panel here so that it doesnt overlap where stuff is about to be scanned
            UIHandler.Instance.HideCurrentAbilityHover();
            UIHandler.Instance.HideCurrentAnimalGroupHover();
            // The override flag is set before the lure is selected, as in ClickNavButton.
            AnimalLure.OverrideClosingPanel = true;
            SelectionHandler.Instance.SelectAbility(AbilityFactory.CreateAbility(Power.AnimalLure, null));
            _scanPressedOnce = true;
            // The flag was just set, so this always hides the shout.
            scanButtonShout.SetActive(!_scanPressedOnce);
            // In touch mode it also switches to the touch placement mode and shows the selected
            // animal's portrait in the touch UI.
            if (SelectionHandler.Instance.IsInTouchMode)
            {
                GameController.Instance.ChangeInteractionMode<TouchPlaceBuildingInteractionMode>(true);
                TouchUIHandler.Instance.SetUpAnimalPortraitIcon(Instance.SelectedAnimalType);
            }
        }
        
        private void RefreshScanButton()
        {
            // Re-checked every frame: the button is usable only once an AnimalObservatory is among
            // the placed special buildings.
            scanButton.interactable = GameController.Instance.SpecialBuildingsPlaced.Contains(Type.AnimalObservatory);
            SetButtonState(scanButton);
            
            // The shout shows only while scanning is available and the button has never been
            // pressed.
            scanButtonShout.SetActive(!_scanPressedOnce && scanButton.interactable);
        }

        private void SetButtonState(Button b)
        {
            ColorBlock cb = b.colors;
            // Interactable buttons get the selected-tab border and fill colours, and others get
            // the default-tab colours, applied to both the ColorBlock's normal colour and the
            // Image tint.
            cb.normalColor = b.interactable ? ColorHandler.Instance.tabSelectedBorderColor : ColorHandler.Instance.tabDefaultBorderColor;
            b.colors = cb;
            b.GetComponent<Image>().color = b.interactable ? ColorHandler.Instance.tabSelectedColor : ColorHandler.Instance.tabDefaultColor;
        }

        public void SetAnimalTypeAsPresent(AnimalType type)
        {
            // Expects an icon for this type; with none, Find returns null and the call throws a
            // NullReferenceException.
            _navButtons.Find(x => x.AnimalTypeType == type).SetIsPresent(true);
        }

        public void OpenInHandbook()
        {
            // Nothing chosen yet, so there is no page to open.
            if (_selectedAnimalType == AnimalType.Undiscovered)
            {
                return;
            }
            
            HandbookHandler.Instance.OpenToAnimalPage(_selectedAnimalType);
        }
    }
}
