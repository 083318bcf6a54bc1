/*
 * Shows one button per animal group in a dock and switches the dock between a herd list and an
 * info panel for a single group, with DOTween size and position animations. AddGroup and
 * RemoveGroup keep the button dictionary and the button children of buttonParent in step. Each
 * then refreshes the happiness tallies, the group count and the element visibility. SetState
 * records the state, tweens the holders and ends in UpdateElementVisibility, which reads the same
 * state. Update then polls the dismiss and relocate controls each frame, but only while the dock
 * is expanded and showing one group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Controller;
using DG.Tweening;
using Framework;
using Sirenix.Utilities;
using RenmeVia.PlatformHandlers;
using TMPro;
using Utils;
using View.Handlers.Selection;
using UnityEngine;
using UnityEngine.UI;
using Utils.UiAnimation;

namespace View.UiHelpers.AnimalInterface
{
    /// <summary>
    /// Scene singleton; the tweener on the same GameObject decides whether the dock counts as
    /// collapsed or expanded.
    /// </summary>
    public class AnimalNeedsDock: MonoSingleton<AnimalNeedsDock>
    {
        /// <summary>
        /// GetSprite returns one of these three sprites, one for each happiness band.
        /// </summary>
        [SerializeField]
        private Sprite poorSprite;
        [SerializeField]
        private Sprite adequateSprite;
        [SerializeField]
        private Sprite idealSprite;
        
        [Header("References")]
        [SerializeField]
        private RectTransform closeButtonHolder;
        [SerializeField]
        private AnimalGroupButton groupButtonPrefab;
        [SerializeField]
        private RectTransform buttonParent;
        [SerializeField]
        private AnimalGroupPanel infoPanel;
        [SerializeField]
        private RectTransform titleLabel;
        [SerializeField]
        private GameObject noneText;
        [SerializeField]
        private GameObject scrollView;
        [SerializeField]
        private GameObject happinessTally;
        [SerializeField]
        private GameObject titleHappinessTally;
        [SerializeField]
        private LayoutElement scrollViewLayoutElement;
        [SerializeField]
        private RectTransform scrollViewHolder;
        [SerializeField]
        private RectTransform infoPanelHolder;
        [SerializeField]
        private GameObject infoPanelButtons;
        [SerializeField]
        private TextMeshProUGUI idealCount;
        [SerializeField]
        private TextMeshProUGUI adequateCount;
        [SerializeField]
        private TextMeshProUGUI poorCount;
        [SerializeField]
        private TextMeshProUGUI titleIdealCount;
        [SerializeField]
        private TextMeshProUGUI titleAdequateCount;
        [SerializeField]
        private TextMeshProUGUI titlePoorCount;
        [SerializeField]
        private TextMeshProUGUI animalGroupCount;
        [SerializeField]
        private Image sortButtonImage;
        [SerializeField]
        private Button nextAnimalButton;
        /// <summary>
        /// Indexed by (int)_sortBy, so it needs one entry for each SortBy value below Count.
        /// </summary>
        [SerializeField, EnumIndexed(typeof(SortBy))]
        private Sprite[] sortSprites;
        /// <summary>
        /// Target sizes that SetState tweens the list, scroll view and info holders to, for each
        /// state.
        /// </summary>
        [SerializeField]
        private float listExpandedWidth = 416f;
        [SerializeField]
        private float listExpandedHeight = 460f;
        [SerializeField]
        private float listCollapsedWidth;
        [SerializeField]
        private float listCollapsedHeight;
        [SerializeField]
        private float scrollExpandedHeight = 480f;
        [SerializeField]
        private float scrollCollapsedHeight;
        [SerializeField]
        private float infoExpandedWidth = 800f;
        /// <summary>
        /// X position of the close button while the dock is hidden; while expanded it tweens to -5
        /// instead.
        /// </summary>
        [SerializeField]
        private float closeButtonCollapsedPosition = 70f;
        /// <summary>
        /// Dock X positions applied by SetState only while collapsed, picked by the current state.
        /// </summary>
        [SerializeField]
        private float dockCollapsedPositionList = -437f;
        [SerializeField]
        private float dockCollapsedPositionInfo = -821f;
        
        [Header("Extra Buttons")]
        [SerializeField]
        public Image dismissFill;
        [SerializeField]
        public GameObject dismissFillLock;
        [SerializeField]
        public Button dismissButton;
        [SerializeField]
        public Button relocateButton;
        [SerializeField]
        public GameObject relocateLock;
        [SerializeField]
        public TextMeshProUGUI relocateCost;
        [SerializeField]
        public IconHover relocateHover;
        
        /// <summary>
        /// Fetched in Awake; its IsHidden value backs Collapsed and Expanded.
        /// </summary>
        private UiTweener _uiTweener;
        
        /// <summary>
        /// One button per shown group; its Count decides the empty text, the scroll view, the next
        /// button and the collapsed badge.
        /// </summary>
        private Dictionary<ViewAnimalGroup, AnimalGroupButton> _buttonDictionary;
        private DockState _dockState;
        /// <summary>
        /// Set by ShowInfo and ShowInfoFromMap; Update reads it each frame in info state, and
        /// SelectNextAnimal uses it to find the current position.
        /// </summary>
        private ViewAnimalGroup _targetGroup;
        /// <summary>
        /// Cached when UpdateElementVisibility runs in info state, then compared against currency
        /// every frame in Update.
        /// </summary>
        private int _relocateCost;
        private Controller.GameController _gameController;
        /// <summary>
        /// Starts at AgeAsc, the default enum value, and only SortButtons(false) advances it.
        /// </summary>
        private SortBy _sortBy;
        
        public bool Collapsed => _uiTweener.IsHidden;
        public bool Expanded => !Collapsed;

        /// <summary>
        /// Creates the dictionary here so it exists before Start calls SetState and before any
        /// AddGroup reads it.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            _uiTweener = GetComponent<UiTweener>();
            _buttonDictionary = new Dictionary<ViewAnimalGroup, AnimalGroupButton>();
        }

        private void Start()
        {
            // Snaps the tweener hidden and parks the close button at its collapsed X, so the first
            // frame starts in the collapsed layout.
            if (_uiTweener.startsHidden)
            {
                _uiTweener.Hide(true, true);
                closeButtonHolder.anchoredPosition = closeButtonHolder.anchoredPosition.WithX(closeButtonCollapsedPosition);
            }
            // Runs after the collapse above, so SetState's collapsed branch moves the dock to the
            // list-state X.
            SetState(DockState.HerdList);
            CameraController.Instance.AddIgnoredRectTransform(scrollView.GetComponent<RectTransform>());
            UpdateCollapsedGroupCount();
            _gameController = GameController.Instance;
            // Unsubscribed again in OnDestroy.
            StringsController.Instance.LanguageChanged += OnLanguageChanged;
        }
        
        private void Update()
        {
            if (Collapsed)
                return;
            
            if (_dockState != DockState.InfoPanel)
                return;
            
            // Placing the observatory lifts both locks: dismiss becomes usable at once and
            // relocate is unlocked.
            var relocateUnlock = _gameController.GameState.specialBuildingsPlaced.Contains(Model.Type.AnimalObservatory);
            // Dismissal waits until the group has been alive for 45 seconds. For example,
            // aliveTime 30 gives remaining 15, so the fill is 1 - 15/45 ≈ 0.67 and the button
            // stays locked.
            var remainingTime = Mathf.Max(45f - _targetGroup.AnimalGroup.aliveTime, 0f);
            if (relocateUnlock || remainingTime <= 0f)
            {
                dismissButton.interactable = true;
                dismissFillLock.SetActive(false);
            }
            else
            {
                dismissFill.fillAmount = 1f - (remainingTime / 45f);
                dismissButton.interactable = false;
                dismissFillLock.SetActive(true);
            }
            
            // Without the unlock the lock icon shows and the button stays off. With it, the button
            // works only while currency covers the cached cost, and the hover text key changes to
            // match.
            relocateLock.gameObject.SetActive(!relocateUnlock);
            if (relocateUnlock)
            {
                relocateButton.interactable = _gameController.GameState.currency >= _relocateCost;
                relocateHover.nameKey = "Ui.PopupPanels.MoveAnimalHerd";
            }
            else
            {
                relocateButton.interactable = false;
                relocateHover.nameKey = "Ui.PopupPanels.MoveAnimalHerdNotUnlocked";
            }
        }

        /// <summary>
        /// Opens at once. Closing goes through a coroutine so that the one-frame delay in
        /// CloseRoutine can apply.
        /// </summary>
        public void ToggleVisibility()
        {
            if (Collapsed)
            {
                _uiTweener.Show();
                UpdateElementVisibility();
            }
            else
            {
                StartCoroutine(CloseRoutine());
            }
        }

        private IEnumerator CloseRoutine()
        {
            yield return null; // wait one frame so selection code can run
            // Deselects the group and returns to the list before hiding, so the dock reopens on
            // the list.
            BackToList();
            _uiTweener.Hide(false, false);
            UpdateElementVisibility();
        }

        /// <summary>
        /// Adds a button for the group under buttonParent and registers it. Dictionary.Add throws
        /// if the group is already registered.
        /// </summary>
        public void AddGroup(ViewAnimalGroup animalGroup)
        {
            var newButton = Instantiate(groupButtonPrefab, buttonParent);
            
            newButton.SetData(animalGroup, this);
            
            _buttonDictionary.Add(animalGroup, newButton);
            UpdateElementVisibility();
            UpdateCollapsedGroupCount();
            
            // Called with the default justRefresh, so the current order is applied again and the
            // new button moves into its sorted place.
            SortButtons();
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a group that was never added.
        /// Unity's Destroy removes the object only at the end of the frame.
        /// </summary>
        public void RemoveGroup(ViewAnimalGroup animalGroup)
        {
            Destroy(_buttonDictionary[animalGroup].gameObject);
            _buttonDictionary.Remove(animalGroup);
            // If the info panel was showing the removed group, the dock falls back to the list.
            if (_dockState == DockState.InfoPanel && infoPanel.TargetGroup == animalGroup)
                SetState(DockState.HerdList);
            UpdateElementVisibility();
            UpdateGroupHappinessCount();
            UpdateCollapsedGroupCount();
        }

        /// <summary>
        /// Bands: below adequate is poor, from adequate up to but not including ideal is adequate,
        /// and ideal or more is ideal. With adequate 40 and ideal 70, a value of 39.9 is poor, 40
        /// is adequate and 70 is ideal.
        /// </summary>
        public Sprite GetSprite(Data.AnimalHappinessData data, float current)
        {
            if (current < data.adequate)
                return poorSprite;
            else if (current < data.ideal)
                return adequateSprite;
            else
                return idealSprite;
        }
        
        /// <summary>
        /// Uses the same band limits as GetSprite and returns the localized mood text for the band.
        /// </summary>
        public string GetHappinessLabel(Data.AnimalHappinessData data, float current)
        {
            if (current < data.adequate)
                return StringsController.Instance.GetStringOrDefault("Ui.Animals.Mood.Sad");
            else if (current < data.ideal)
                return StringsController.Instance.GetStringOrDefault("Ui.Animals.Mood.Adequate");
            else
                return StringsController.Instance.GetStringOrDefault("Ui.Animals.Mood.Ideal");
        }

        /// <summary>
        /// Toggles elements for the current state, then reorders the title for the language, then
        /// slides the close button to match the tweener's hidden flag.
        /// </summary>
        private void UpdateElementVisibility()
        {
            switch (_dockState)
            {
                case DockState.HerdList:
                    // With no groups, the "none" text replaces both the tally and the scroll view.
                    noneText.SetActive(_buttonDictionary.Count <= 0);
                    happinessTally.SetActive(_buttonDictionary.Count > 0);
                    titleHappinessTally.SetActive(false);
                    scrollViewHolder.gameObject.SetActive(_buttonDictionary.Count > 0);
                    break;
                case DockState.InfoPanel:
                    noneText.SetActive(false);
                    happinessTally.SetActive(false);
                    titleHappinessTally.SetActive(true);
                    // The cost comes from the data of a newly created MoveAnimalGroup ability. In
                    // zen mode the label is blank, but the cost still gates the button in Update.
                    _relocateCost = Model.Abilities.AbilityFactory.CreateAbility(Model.Power.MoveAnimalGroup, null).Data.Cost;
                    relocateCost.text = Global.CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableZenMode ? string.Empty : $"{_relocateCost}";
                    // The next button appears only when there is another group to cycle to.
                    nextAnimalButton.gameObject.SetActive(_buttonDictionary.Count > 1);
                    break;
            }

            UpdateLayoutForLanguage();

            // While expanded, the collapsed count badge (the parent of animalGroupCount) is
            // hidden; while collapsed, it is shown.
            if (Expanded)
            {
                closeButtonHolder.DOAnchorPosX(-5f, 0.3f).SetEase(Ease.InOutBack);
                animalGroupCount.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                closeButtonHolder.DOAnchorPosX(closeButtonCollapsedPosition, 0.3f).SetEase(Ease.InOutBack);
                animalGroupCount.transform.parent.gameObject.SetActive(true);
            }
        }
        
        /// <summary>
        /// Selects the group, fills the panel and switches state. The forced layout rebuild applies
        /// the new sizes at once. The camera then moves for 0.5 to the position of the animal
        /// picked by ChooseOne.
        /// </summary>
        public void ShowInfo(ViewAnimalGroup animalGroup)
        {
            SelectionHandler.Instance.SelectAnimalGroup(animalGroup,true);
            _targetGroup = animalGroup;
            infoPanel.PopulateFromDock(animalGroup);
            SetState(DockState.InfoPanel);
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
            CoroutineUtils.StartCoroutine(CameraController.Instance.MoveCameraToPoint(
                0.5f, 
                animalGroup.Animals.ChooseOne().transform.position, 0f));
        }
        
        /// <summary>
        /// Unlike ShowInfo, it neither selects the group nor moves the camera; it only opens the
        /// dock if it is hidden and then shows the group.
        /// </summary>
        public void ShowInfoFromMap(ViewAnimalGroup animalGroup)
        {
            if (Collapsed)
            {
                ToggleVisibility();
            }
            infoPanel.PopulateFromDock(animalGroup);
            _targetGroup = animalGroup;
            SetState(DockState.InfoPanel);
        }

        /// <summary>
        /// Steps through groups in displayed child order, which is the sorted order. If the target
        /// is not found, the index stays -1 and becomes 0, the first child. With 3 children and the
        /// target at index 2, the index goes to 3 and wraps to 0.
        /// </summary>
        public void SelectNextAnimal()
        {
            var allButtons = buttonParent.GetChildren();
            int currentIndex = -1;
            for (var i = 0; i < allButtons.Length; i++)
            {
                if (allButtons[i].GetComponent<AnimalGroupButton>().TargetAnimalGroup != _targetGroup)
                    continue;
                currentIndex = i;
                break;
            }
            
            currentIndex++;
            if (currentIndex >= allButtons.Length)
                currentIndex = 0;
            
            ShowInfo(buttonParent.GetChild(currentIndex).GetComponent<AnimalGroupButton>().TargetAnimalGroup);
        }

        /// <summary>
        /// Returns to the list for any group passed in; unlike BackToList, it leaves
        /// SelectionHandler untouched.
        /// </summary>
        public void DeselectGroup(ViewAnimalGroup animalGroup)
        {
            SetState(DockState.HerdList);
        }
        
        public void BackToList()
        {
            SelectionHandler.Instance.DeselectCurrentAnimalGroup();
            ShowList();
        }

        public void ShowList()
        {
            SetState(DockState.HerdList);
        }
        
        /// <summary>
        /// Refreshes the group's button, refreshes the panel only if it shows this group, and then
        /// updates the tallies. Throws if the group was never added.
        /// </summary>
        public void UpdateInfo(ViewAnimalGroup animalGroup)
        {
            _buttonDictionary[animalGroup].UpdateEmotion();
            _buttonDictionary[animalGroup].UpdateString();
            if (infoPanel.TargetGroup == animalGroup)
            {
                infoPanel.UpdateData(false);
            }
            UpdateGroupHappinessCount();
        }

        /// <summary>
        /// Uses the same bands as GetSprite. Each count is written to both the list tally and the
        /// title tally, so they agree whichever one is visible.
        /// </summary>
        public void UpdateGroupHappinessCount()
        {
            int poor = 0, adequate = 0, ideal = 0;
            foreach (var kvp in _buttonDictionary)
            {
                var current = kvp.Key.AnimalGroup.GetCurrentHappiness();
                if (current < kvp.Key.AnimalGroup.Data.happiness.adequate)
                    poor += 1;
                else if (current < kvp.Key.AnimalGroup.Data.happiness.ideal)
                    adequate += 1;
                else
                    ideal += 1;
            }
            
            idealCount.text = titleIdealCount.text = $"{ideal}";
            adequateCount.text = titleAdequateCount.text= $"{adequate}";
            poorCount.text =  titlePoorCount.text = $"{poor}";
        }
        
        private void UpdateCollapsedGroupCount()
        {
            // This is the count shown in the badge while the dock is collapsed.
            animalGroupCount.text = $"{_buttonDictionary.Count}";
        }

        /// <summary>
        /// Sets the state first, because UpdateElementVisibility at the end and Update both read
        /// it. DOKill stops any running tweens on each target, so a quick switch does not leave an
        /// earlier tween fighting the new one.
        /// </summary>
        private void SetState(DockState newState)
        {
            _dockState = newState;
            switch (newState)
            {
                case DockState.HerdList:
                    infoPanelButtons.SetActive(false);
                    // With groups present, the list grows back to its expanded size while the info
                    // holder shrinks to zero width. The info holder is then deactivated when that
                    // tween completes.
                    if (_buttonDictionary.Count > 0)
                    {
                        scrollViewHolder.gameObject.SetActive(true);
                        infoPanelHolder.gameObject.SetActive(true);
                        
                        scrollViewLayoutElement.DOKill();
                        scrollViewHolder.DOKill();
                        infoPanelHolder.DOKill();
                        scrollViewLayoutElement.DOPreferredSize(new Vector2(scrollViewLayoutElement.preferredWidth, scrollExpandedHeight), 0.15f).SetEase(Ease.InQuad);
                        scrollViewHolder.DOSizeDelta(new Vector2(listExpandedWidth, listExpandedHeight), 0.15f).SetEase(Ease.InQuad);
                        infoPanelHolder.DOSizeDelta(new Vector2(0f, listExpandedHeight), 0.15f).SetEase(Ease.InQuad).OnComplete(()=>
                        {
                            infoPanelHolder.gameObject.SetActive(false);
                        });
                        
                        // Stretches the button container over its parent, except for a 20-unit
                        // inset on the right.
                        buttonParent.offsetMin = Vector2.zero;
                        buttonParent.offsetMax = new Vector2(-20f, 0f);
                    }
                    else
                    {
                        // With no groups, both holders are hidden at once, but the list still
                        // tweens to its expanded size so it is ready when a group arrives.
                        scrollViewHolder.gameObject.SetActive(false);
                        infoPanelHolder.gameObject.SetActive(false);
                        scrollViewLayoutElement.DOKill();
                        scrollViewHolder.DOKill();
                        
                        scrollViewLayoutElement.DOPreferredSize(new Vector2(scrollViewLayoutElement.preferredWidth, scrollExpandedHeight), 0.15f).SetEase(Ease.InQuad);
                        scrollViewHolder.DOSizeDelta(new Vector2(listExpandedWidth, listExpandedHeight), 0.15f).SetEase(Ease.InQuad);
                    }
                    break;
                // Both holders come on. The list shrinks to its collapsed sizes and the info
                // holder widens to infoExpandedWidth at its current height.
                case DockState.InfoPanel:
                    scrollViewHolder.gameObject.SetActive(true);
                    infoPanelHolder.gameObject.SetActive(true);
                    infoPanelButtons.gameObject.SetActive(true);
                    scrollViewLayoutElement.DOKill();
                    scrollViewHolder.DOKill();
                    infoPanelHolder.DOKill();
                    scrollViewLayoutElement.DOPreferredSize(new Vector2(scrollViewLayoutElement.preferredWidth, scrollCollapsedHeight), 0.15f).SetEase(Ease.InQuad);
                    scrollViewHolder.DOSizeDelta(new Vector2(listCollapsedWidth, listCollapsedHeight), 0.15f).SetEase(Ease.InQuad);
                    infoPanelHolder.DOSizeDelta(new Vector2(infoExpandedWidth, infoPanelHolder.sizeDelta.y), 0.15f).SetEase(Ease.InQuad);
                    break;
            }

            // While hidden, the dock's X position follows the state, so it slides when the state
            // changes even though it is collapsed.
            if (Collapsed)
            {
                var rt = transform as RectTransform;
                rt.DOKill();
                var anchorPos = _dockState == DockState.HerdList ? (dockCollapsedPositionList) : (dockCollapsedPositionInfo);
                rt.DOAnchorPosX(anchorPos, 0.15f).SetEase(Ease.InQuad);
            }
            
            UpdateElementVisibility();
        }

        /// <summary>
        /// When justRefresh is true, the current order is applied again. When it is false, the mode
        /// advances one step and wraps at Count: HappinessDesc (5) + 1 = 6 = Count, which becomes
        /// AgeAsc.
        /// </summary>
        public void SortButtons(bool justRefresh = true)
        {
            if (!justRefresh)
            {
                _sortBy = (SortBy) ((int)_sortBy+1);
                if (_sortBy >= SortBy.Count)
                    _sortBy = 0;
            }
            
            // The sort button's image shows the active mode.
            sortButtonImage.sprite = sortSprites[(int)_sortBy];
            
            // The sorted array does not reorder anything by itself; the sibling loop at the end
            // applies the order.
            var children = buttonParent.GetChildren();
            switch (_sortBy)
            {
                case SortBy.AgeAsc:
                    children.Sort((transform1, transform2) =>
                    {
                        var button1 = transform1.GetComponent<AnimalGroupButton>();
                        var button2 = transform2.GetComponent<AnimalGroupButton>();
                        return button1.TargetAnimalGroup.SpawnTime.CompareTo(button2.TargetAnimalGroup.SpawnTime);
                    });
                    break;
                case SortBy.AgeDesc:
                    children.Sort((transform1, transform2) =>
                    {
                        var button1 = transform1.GetComponent<AnimalGroupButton>();
                        var button2 = transform2.GetComponent<AnimalGroupButton>();
                        return button2.TargetAnimalGroup.SpawnTime.CompareTo(button1.TargetAnimalGroup.SpawnTime);
                    });
                    break;
                case SortBy.Name:
                    children.Sort((transform1, transform2) =>
                    {
                        var button1 = transform1.GetComponent<AnimalGroupButton>();
                        var button2 = transform2.GetComponent<AnimalGroupButton>();
                        // Ordinal comparison orders names by character code, case-sensitively and
                        // without regard to culture.
                        return string.Compare(button1.TargetAnimalGroup.Name, button2.TargetAnimalGroup.Name, StringComparison.Ordinal);
                    });
                    break;
                case SortBy.Type:
                    children.Sort((transform1, transform2) =>
                    {
                        var button1 = transform1.GetComponent<AnimalGroupButton>();
                        var button2 = transform2.GetComponent<AnimalGroupButton>();
                        return button1.TargetAnimalGroup.Type.CompareTo(button2.TargetAnimalGroup.Type);
                    });
                    break;
                case SortBy.HappinessAsc:
                    children.Sort((transform1, transform2) =>
                    {
                        var button1 = transform1.GetComponent<AnimalGroupButton>();
                        var button2 = transform2.GetComponent<AnimalGroupButton>();
                        return button1.TargetAnimalGroup.AnimalGroup.GetCurrentHappiness().CompareTo(button2.TargetAnimalGroup.AnimalGroup.GetCurrentHappiness());
                    });
                    break;
                case SortBy.HappinessDesc:
                    children.Sort((transform1, transform2) =>
                    {
                        var button1 = transform1.GetComponent<AnimalGroupButton>();
                        var button2 = transform2.GetComponent<AnimalGroupButton>();
                        return button2.TargetAnimalGroup.AnimalGroup.GetCurrentHappiness().CompareTo(button1.TargetAnimalGroup.AnimalGroup.GetCurrentHappiness());
                    });
                    break;
                case SortBy.Count:
                default:
                    // Count only marks the end of the cycle; the wrap above never leaves _sortBy
                    // equal to it.
                    throw new ArgumentOutOfRangeException();
            }
            // Moving each child to the end, in sorted order, leaves the sibling order equal to the
            // sorted order, which the layout then follows.
            foreach (var t in children)
            {
                t.SetAsLastSibling();
            }
        }

        private enum DockState
        {
            HerdList,
            InfoPanel
        }

        /// <summary>
        /// The declaration order sets the cycle order. Count must stay last, since it is the wrap
        /// point and the size sortSprites needs.
        /// </summary>
        public enum SortBy
        {
            AgeAsc,
            AgeDesc,
            Name,
            Type,
            HappinessAsc,
            HappinessDesc,
            Count
        }

        private void OnDestroy()
        {
            StringsController.Instance.LanguageChanged -= OnLanguageChanged;
        }
        
        /// <summary>
        /// Rebuilds each group's name and button text for the new language; the button order is not
        /// sorted again here.
        /// </summary>
        private void OnLanguageChanged(AvailableLanguages newLanguage)
        {
            foreach (var button in _buttonDictionary)
            {
                button.Key.AnimalGroup.UpdateAnimalGroupName();
                button.Value.UpdateString();
            }
        }
        
        /// <summary>
        /// Called on every UpdateElementVisibility. Under Arabic the title becomes the last child
        /// of its parent; otherwise it becomes the first.
        /// </summary>
        private void UpdateLayoutForLanguage()
        {
            var isUsingArabic = StringsController.Instance?.CurrentLanguage == AvailableLanguages.Arabic;
            if (isUsingArabic)
            {
                titleLabel.SetAsLastSibling();
            }
            else
            {
                titleLabel.SetAsFirstSibling();
            }
        }
    }
}
