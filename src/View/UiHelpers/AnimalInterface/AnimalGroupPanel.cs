/*
 * Shows an animal group's info panel: portrait, title, happiness bar, info tiles, need tiles and,
 * at ideal happiness, bonus tile conversions. Show opens it as a floating panel that Update keeps
 * beside the group on screen each frame, while PopulateFromDock marks it as docked so Update
 * leaves its position alone. Populate rebuilds the need tiles and then calls UpdateData, which
 * refreshes happiness, info, needs and bonuses from _targetGroup. The panel also offers actions to
 * select the group, open its handbook page, dismiss it after a confirmation and start moving it.
 * HappinessUI is a serializable helper that draws the happiness bar and the change toward the
 * target.
 */
using System;
using System.Collections.Generic;
using Controller;
using Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Extensions;
using Model;
using Model.Abilities;
using TMPro;
using Utils.UiAnimation;
using View.Handlers;
using View.Handlers.Selection;
using View.HandbookPrototype;
using View.UiHelpers.Panels;
using Framework;
using SystemMath = System.Math;

namespace View.UiHelpers.AnimalInterface
{
    public class AnimalGroupPanel : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Image portrait;
        [SerializeField] private Transform infoTileContainer;
        [SerializeField] private RectTransform extraInfo;
        [SerializeField] private RectTransform titleBar;
        [SerializeField] private UiTweener uiTweener;
        [SerializeField] private float collapsedWidth;
        [SerializeField] private float expandedWidth;

        [Header("Header")]
        [SerializeField] private TextMeshProUGUI titleLabel;
        [SerializeField] private GameObject titleLabelObject;
        [SerializeField] private HappinessUI happinessUI;

        [Header("Needs")]
        [SerializeField] private GameObject needsTitleObject;
        [SerializeField] private Transform needsContainer;
        [SerializeField] private NeedsTile needsTilePrefab;

        [Header("Bonus")]
        [SerializeField] private GameObject bonusTitleObject;
        [SerializeField] private GameObject bonusGameObject;
        [SerializeField] private Transform bonusTilesContainer;
        [SerializeField] private AnimalBonusConversionBox bonusConversionPrefab;

        /// <summary>
        /// While null, UpdateData returns at once and Update does not move the panel.
        /// </summary>
        private ViewAnimalGroup _targetGroup;
        
        private Camera _mainCam;
        private List<NeedsTile> _needsList;
        /// <summary>
        /// Docked panels keep the position their parent gives them.
        /// </summary>
        private bool _isDocked;
        /// <summary>
        /// The group whose bonus boxes are currently built, so PopulateBonuses can skip rebuilding
        /// them.
        /// </summary>
        private AnimalGroup _cachedGroup;
        private RectTransform _rectTransform;
        private TextMeshProUGUI _needsTitle;
        private TextMeshProUGUI _bonusTitle;

        public ViewAnimalGroup TargetGroup => _targetGroup;
        public RectTransform RectTransform => _rectTransform;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            if (_isDocked)
            {
                return;
            }
            if (_targetGroup != null)
            {
                if (_mainCam == null)
                {
                    // The camera is looked up lazily and again whenever the cached reference is
                    // null.
                    _mainCam = Camera.main;
                }
                if (_mainCam != null)
                {
                    // Follows the screen position of the group's transform shifted by PlusX(1.5f).
                    transform.position = _mainCam.WorldToScreenPoint(_targetGroup.transform.position.PlusX(1.5f));
                }
            }
        }

        public void Show(ViewAnimalGroup src, bool collapsed = true)
        {
            _isDocked = false;
            // On a fresh panel _targetGroup is still null here, so Populate skips the title; the
            // expanded path fills it in through the delayed Populate in ExpandExtraInfo.
            Populate(src.AnimalGroup);
            _targetGroup = src;
            // Hidden first so the show tween starts from the hidden state even if the panel was
            // visible.
            uiTweener.Hide(true, true);
            uiTweener.Show();

            if (collapsed)
            {
                CollapseExtraInfo();
            }
            else
            {
                ExpandExtraInfo();
            }
        }

        public void Hide()
        {
            uiTweener.Hide(false, false);
            // The object is destroyed 0.5 seconds later, so a hidden panel is never reused.
            Destroy(gameObject, 0.5f);
        }

        public void Populate(AnimalGroup animalGroup)
        {
            var animalData = animalGroup.Data;
            portrait.sprite = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.GetAnimalIcon(animalData.type, true);
            // The title uses the _targetGroup set before this call, not the one looked up below.
            if (_targetGroup)
            {
                if (titleLabel == null)
                {
                    titleLabel = titleLabelObject.GetComponent<TextMeshProUGUI>();
                }
                titleLabel.text = _targetGroup.Name + " (" + StringsController.Instance.GetStringOrDefault("Animal." + _targetGroup.Type + ".Name") + ")";
                titleLabel = StringsController.Instance.SetUpFont(titleLabel);   
            }
            // The target is replaced by the controller's view for this model group.
            _targetGroup = AnimalController.Instance.GetViewAnimalGroup(animalGroup);
            // The need tiles are rebuilt on every Populate; UpdateData then only refreshes them.
            PopulateNeeds(animalGroup);
            UpdateData();
        }

        public void PopulateFromDock(ViewAnimalGroup animalGroup)
        {
            _isDocked = true;
            _targetGroup = animalGroup;
            Populate(animalGroup.AnimalGroup);
        }

        public void UpdateData(bool smooth = true)
        {

            if (_targetGroup == null)
            {
                return;
            }

            var animalGroup = _targetGroup.AnimalGroup;
            var value = animalGroup.GetCurrentHappiness();
            var target = animalGroup.GetTargetHappiness();
            happinessUI.Populate(_targetGroup.AnimalGroup.Data.happiness, value, target, smooth);
            UpdateInfoTiles(_targetGroup.AnimalGroup.GetInfoPairs());
            UpdateNeeds(_targetGroup.AnimalGroup);
            PopulateBonuses(_targetGroup.AnimalGroup);
        }

        private void UpdateInfoTiles(List<AnimalGroup.InfoPair> info)
        {
            // All tiles are turned off, then the first info.Count are turned back on and filled.
            // The container needs at least info.Count children, each with a label, a description
            // and a warning image at child indexes 0, 1 and 2.
            infoTileContainer.SetChildrenActive(false);
            for (int i = 0; i < info.Count; i++)
            {
                Transform child = infoTileContainer.GetChild(i);
                TextMeshProUGUI labelText = child.GetChild(0).GetComponent<TextMeshProUGUI>();
                TextMeshProUGUI desciptionText = child.GetChild(1).GetComponent<TextMeshProUGUI>();
                Image warningImage = child.GetChild(2).GetComponent<Image>();
                bool valid = i < info.Count;
                child.gameObject.SetActive(valid);
                if (valid)
                {
                    labelText.text = info[i].Label;
                    labelText = StringsController.Instance.SetUpFont(labelText);
                    desciptionText.text = info[i].Description;
                    desciptionText = StringsController.Instance.SetUpFont(desciptionText);
                    warningImage.enabled = info[i].ShowWarning;
                }
            }
        }
        
        private void PopulateNeeds(AnimalGroup animalGroup)
        {
            if (!_needsTitle)
            {
                _needsTitle = needsTitleObject.GetComponent<TextMeshProUGUI>();
            }
            _needsTitle.text = StringsController.Instance.GetStringOrDefault("Ui.Animals.Needs.Title");
            _needsTitle = StringsController.Instance.SetUpFont(_needsTitle);
            needsContainer.DestroyChildren();
            // Capacity is set to the number of needs, one tile per need in data order.
            _needsList = new List<NeedsTile>(animalGroup.Data.needs.Length);
            foreach (AnimalNeed need in animalGroup.Data.needs)
            {
                NeedsTile tile = Instantiate(needsTilePrefab, needsContainer);
                tile.Populate(need, animalGroup.GetCurrentNeedValue(need), animalGroup.GetCurrentNeedState(need));
                _needsList.Add(tile);
            }
        }
        
        private void UpdateNeeds(AnimalGroup animalGroup)
        {
            // Relies on PopulateNeeds having built _needsList first.
            foreach (NeedsTile tile in _needsList)
            {
                tile.UpdateNeed(animalGroup);
            }
        }

        private void PopulateBonuses(AnimalGroup animalGroup)
        {
            if (_bonusTitle == null)
            {
                _bonusTitle = bonusTitleObject.GetComponent<TextMeshProUGUI>();
            }
            _bonusTitle.text = StringsController.Instance.GetStringOrDefault("Ui.Animals.Info.HappinessBonus");
            _bonusTitle = StringsController.Instance.SetUpFont(_bonusTitle);

            // The bonus section is visible only while happiness is in the Ideal state.
            if (animalGroup.GetCurrentHappinessState() != AnimalNeed.State.Ideal)
            {
                bonusGameObject.SetActive(false);
                return;
            }
            // Same group as the last build: the existing boxes are shown again without being
            // recreated.
            if (_cachedGroup == animalGroup)
            {
                bonusGameObject.SetActive(true);
                return;
            }
            
            _cachedGroup = animalGroup;
            bonusGameObject.SetActive(true);
            bonusTilesContainer.transform.DestroyChildren();
                
            foreach (AnimalTileConversionData conversionData in animalGroup.Data.idealConversionInNeighbours)
            {
                // Conversions limited to the same adjacent type are skipped when their output is
                // not relevant on the current mission; all others get a box, neighbour conversions
                // first and territory conversions after.
                if (conversionData.onlyAdjacentToSameType && !conversionData.outputType.IsRelevantOnCurrentMission())
                {
                    continue;
                }
                
                AnimalBonusConversionBox conversionBox = Instantiate(bonusConversionPrefab, bonusTilesContainer.transform);
                conversionBox.Populate(conversionData);
            }
            foreach (AnimalTileConversionData conversionData in animalGroup.Data.idealConversionInTerritory)
            {
                if (conversionData.onlyAdjacentToSameType && !conversionData.outputType.IsRelevantOnCurrentMission())
                {
                    continue;
                }
                
                AnimalBonusConversionBox conversionBox = Instantiate(bonusConversionPrefab, bonusTilesContainer.transform);
                conversionBox.Populate(conversionData);
            }
        }

        // extras for if the panel expanded
        public void ExpandExtraInfo()
        {
            // set width
            GetComponent<RectTransform>().SetLocalWidth(expandedWidth);
            // The width changes at once; then the extras are shown after 0.05 s, the panel is
            // repopulated after 0.1 s, and the extras are shown again after 0.15 s.
            CoroutineUtils.AfterSecondsRoutine(0.05f, () => SetExtrasVisiblity());
            CoroutineUtils.AfterSecondsRoutine(0.1f, () => Populate(_targetGroup.AnimalGroup));
            CoroutineUtils.AfterSecondsRoutine(0.15f, () => SetExtrasVisiblity());
        }

        private void SetExtrasVisiblity(bool value = true)
        {
            extraInfo.gameObject.SetActive(value);
            titleBar.gameObject.SetActive(value);                
        }

        public void CollapseExtraInfo()
        {
            // Unlike expanding, collapsing applies the width and hides the extras straight away.
            GetComponent<RectTransform>().SetLocalWidth(collapsedWidth);
            SetExtrasVisiblity(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            SelectTargetGroup();
        }

        public void SelectTargetGroup()
        {
            // Only panels outside an AnimalNeedsDock select their group when clicked.
            if (_targetGroup != null && GetComponentInParent<AnimalNeedsDock>() == null)
            {
                SelectionHandler.Instance.SelectAnimalGroup(_targetGroup);
            }
        }

        public void ShowHandbookPage()
        {
            HandbookHandler.Instance.OpenToAnimalPage(_targetGroup.Type);
        }

        public void DismissAnimalHerd()
        {
            // Asks for confirmation, passing the group's name into the message. Yes kills the
            // group and closes the message; No and the close button just close it; the fullscreen
            // blocker stops clicks from reaching anything behind the message.
            MessageHandler.Instance.ShowMessage("Ui.Animals.DismissPopup.Title", "Ui.Animals.DismissPopup.Message", _targetGroup.Name)
                .AddButton("Ui.Basics.Yes", message =>
                {
                    _targetGroup.AnimalGroup.Kill();
                    message.PressCloseButton();
                }, true, -1f).AddButton("Ui.Basics.No", message =>
                {
                    message.PressCloseButton();
                }, false, -1f).AddCloseButton().AddFullscreenRaycastBlocker();
        }

        public void MoveAnimalHerd()
        {
            // The 'as' cast gives null if the factory returns a different ability type, and then
            // nothing is selected.
            MoveAnimalGroup power = AbilityFactory.CreateAbility(Power.MoveAnimalGroup, null) as MoveAnimalGroup;
            if (power != null)
            {
                // The group is assigned before the ability is selected.
                power.SelectedGroup = _targetGroup;
                SelectionHandler.Instance.SelectAbility(power);
            }
        }
    }

    [Serializable]
    public class HappinessUI
    {
        [SerializeField] private Image emotionImage;
        [SerializeField] private Sprite poorSprite;
        [SerializeField] private Sprite adequateSprite;
        [SerializeField] private Sprite idealSprite;
        [SerializeField] private RectTransform adequatePip;
        [SerializeField] private RectTransform idealPip;
        [SerializeField] private Image fill;
        [SerializeField] private RectTransform indicator;
        [SerializeField] private RectTransform deltaRect;
        [SerializeField] private Image deltaBackground;
        [SerializeField] private Image deltaPattern;
        [SerializeField] private Image deltaEdge;
        
        /// <summary>
        /// The fill colour is rewritten only when the state differs from the last one applied.
        /// </summary>
        private AnimalNeed.State previousState;
        
        /// <summary>
        /// Below adequate shows poor, below ideal shows adequate, and anything else shows ideal;
        /// for example, with adequate 0.3 and ideal 0.7, a value of 0.5 shows adequate and exactly
        /// 0.7 shows ideal.
        /// </summary>
        private Sprite GetSprite(AnimalHappinessData data, float current)
        {
            if (current < data.adequate)
            {
                return poorSprite;
            }

            if (current < data.ideal)
            {
                return adequateSprite;
            }

            return idealSprite;
        }

        public void Populate(AnimalHappinessData data, float current, float target, bool smooth = true)
        {
            Update(data, current, target);
        }

        private void Update(AnimalHappinessData data, float current, float target)
        {
            emotionImage.sprite = GetSprite(data, current);
            // Values are used directly as a fill amount and as normalized positions along the bar,
            // so they are expected in 0–1.
            fill.fillAmount = current;

            AnimalNeed.State state = data.GetStateForValue(current);
            if (state != previousState)
            {
                var colourBlock = ColorHandler.Instance.GetHappinessColorBlock(state);
                fill.color = colourBlock.fill;
                previousState = state;
            }

            deltaEdge.GetComponent<RectTransform>().NormalizedPosition(target, 0f);
            indicator.NormalizedPosition(current, 0f);
            adequatePip.NormalizedPosition(data.adequate, 0f);
            idealPip.NormalizedPosition(data.ideal, 0f);

            var colours = ColorHandler.Instance.GetHappinessColorBlock(data.GetStateForValue(target));
            var deltaRectWidth = fill.GetComponent<RectTransform>().rect.width;
            var deltaRectHeight = fill.GetComponent<RectTransform>().rect.height;
            // The delta bar is the gap between target and current, scaled to the fill width; for
            // example, a 200-wide fill with current 0.4 and target 0.7 gives 0.3 × 200 = 60.
            var deltaSize = new Vector2(SystemMath.Abs(target - current) * deltaRectWidth, deltaRectHeight);

            // Hidden when target and current are equal to within Mathf.Epsilon.
            deltaRect.gameObject.SetActive(SystemMath.Abs(target - current) > Mathf.Epsilon);
            // The rect sits at the target: pivot 0 grows it rightward up to a higher current, and
            // pivot 1 grows it leftward back to a lower current.
            deltaRect.pivot = new Vector2(target < current ? 0 : 1f, 0.5f);
            deltaRect.sizeDelta = deltaSize;
            deltaRect.NormalizedPosition(target, 0f);

            // The pattern scrolls one way when happiness is rising or steady and the other way
            // when it is falling.
            deltaPattern.materialForRendering.SetFloat("_Speed", target >= current ? scrollSpeed : -scrollSpeed);
            // The colours come from the state at the target value, always using the positive set.
            deltaBackground.color = colours.positive.background;
            deltaPattern.color = colours.positive.foreground;
            deltaEdge.color = colours.positive.foreground;
        }

        private float scrollSpeed = 0.8f;
    }
}
