/*
 * A button in the building bar that shows a building's icon and cost, greys its cost when the
 * player can't afford it, and opens a shared info popup after the pointer rests on it. Init sets
 * it up for one building type: it wires the click to the UI handler, picks background tints, adds
 * helper components that turn the button off under game conditions, and may lay an unlock blocker
 * over it. Each frame, Update sets interactability from currency, refreshes the cost and runs the
 * hover countdown. The pointer handlers start and stop that countdown, and in touch mode they pass
 * presses and hovers on to the touch UI handler instead.
 */
using System.Collections.Generic;
using Controller;
using DG.Tweening;
using Framework;
using Lib;
using Lib.InteractionModes;
using Global;
using Menus;
using Model;
using Model.Buildings;
using Settings;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using View.UiHelpers.Panels;
using View.Handlers;
using View.Handlers.Selection;
using static AudioManager;
using Utils;


namespace View.UiHelpers
{
    public class BuildingButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
        , IPointerDownHandler
    {
        /// <summary>
        /// Assigned again in Init from the UI handler, so every button set up by Init shares one
        /// popup.
        /// </summary>
        [SerializeField]
        private InfoPopup infoPopup;

        [SerializeField] TMPro.TextMeshProUGUI costText;

        [SerializeField] GameObject costHolder;

        [SerializeField]
        public Image icon;

        [SerializeField]
        public Image border;

        [SerializeField]
        private float hoverDurationToShowInfo;

        [SerializeField]
        private float longPressDurationToShowInfo;

        [SerializeField]
        private GameObject halfSplitMask;
        [SerializeField]
        private Image halfSplitBg;

        [SerializeField]
        public bool isExtraPanelButton;

        /// <summary>
        /// Static, so it is shared by every button: it holds the time of the last exit while the
        /// popup was open, which lets a neighbouring button open its popup at once.
        /// </summary>
        private static float _timeSinceLastHovered = 0.0f;
        private Button _button;
        /// <summary>
        /// Zero in zen mode; Update compares it with the player's currency to decide whether the
        /// button can be pressed.
        /// </summary>
        private int _cost;
        private bool _isHovering;
        /// <summary>
        /// Seconds left before the popup opens; it only counts down while the pointer holds still.
        /// </summary>
        private float _hoverTime;
        private TypeComponent _typeComponent;
        private RectTransform _rectTransform;
        private Vector3 _prevMousePos;
        private Data.BuildingData _data;
        private Sprite _originalIcon;
        /// <summary>
        /// Transforms of the popup and all its children, filled on the first exit so a pointer that
        /// leaves onto the popup can be recognised.
        /// </summary>
        private Transform[] _infoPopupCache;
        /// <summary>
        /// While set, pointer entry never starts a hover, and OnEnable does not unlock the
        /// building.
        /// </summary>
        private GameObject _buttonBlocker;
        /// <summary>
        /// Created in Start and used only by RefreshCost to read Cost, so RefreshCost does nothing
        /// until Start has run.
        /// </summary>
        private Building _b; // dirty but does the job
        
        public Button Button => _button;

        public Type BuildingType => _typeComponent.type;

        private void Awake()
        {
            _button = GetComponent<Button>();
            _typeComponent = GetComponent<TypeComponent>();
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            _b = BuildingFactory.CreateBuilding(_typeComponent.type);
        }

        /// <summary>
        /// Uses the button and type components cached in Awake, and the type must be set here
        /// before Start creates _b from it.
        /// </summary>
        public void Init(Type type, UIHandler uiHandler)
        {
            name = type + "Button";
            _typeComponent.type = type;

            Building b = BuildingFactory.CreateBuilding(type);
            if (b != null)
            {
                _data = b.BuildingData;
                icon.sprite = BuildingFactory.CreateBuilding(type).BuildingData.icon;
                _originalIcon = BuildingFactory.CreateBuilding(type).BuildingData.icon;
                // Clicks go to the UI handler with this game object, not to this script.
                _button.onClick.AddListener(() => uiHandler.PressBuildingButton(gameObject));
                this.infoPopup = uiHandler.infoPopup;

                RefreshCost();

                // AddComponent runs the helper's Awake at once, so its Button reference exists
                // before Init hands it this button's border and icon.
                if (_data.buildingType == Type.RocketSilo)
                {
                    gameObject.AddComponent<DisableButtonIfAnyRocketStagePlaced>().Init(this);
                }

                if (_data.onlyAllowSingleInstance)
                {
                    // The air recycler is left out here because it gets its own helper below,
                    // which applies both the single-instance rule and its readiness rule.
                    if(_data.buildingType != Type.AirRecyclerStation)
                    {
                        gameObject.AddComponent<DisableButtonIfSpecialBuildingPlaced>().Init(this);
                    }
                }

                if (_data.hasClimateEffectivenessRanges)
                {
                    gameObject.AddComponent<DisableButtonIfClimateConditionNotMet>().Init(this);
                }

                if (_data.buildingType == Type.AirRecyclerStation)
                {
                    gameObject.AddComponent<DisableAirRecyclerButton>().Init(this);

                }

                // One provided type tints the whole background; two types turn on the half mask,
                // so the second colour fills the other half. Any other count keeps the default
                // colour.
                if (_data.tags.HasFlag(Data.BuildingData.Tags.Biodiversity))
                {
                    List<Type> displayTypes = _data.GetDisplayDataForMission().displayedProvidedTypes;
                    if (displayTypes.Count == 1)
                    {
                        GetComponent<Image>().color = GetColors(displayTypes[0]).bGColor;
                    }
                    else if (displayTypes.Count == 2)
                    {
                        GetComponent<Image>().color = GetColors(displayTypes[0]).bGColor;
                        halfSplitMask.SetActive(true);
                        halfSplitBg.color = GetColors(displayTypes[1]).bGColor;
                    }
                }

                bool unlocked = CampaignStateManager.Instance.PlayerProfileState.metaProgressState.IsBuildingUnlocked(_data.buildingType);

                // A blocker is considered when the building is still locked, or when its unlock
                // has to be earned again every level.
                if (!unlocked || _data.unlockCondition?.haveToReUnlockEveryLevel == true)
                {
                    if (b.BuildingData.unlockCondition != null || _data.showCondition != null)
                    {
                        if (CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableBuildingUnlocks)
                        {
                            var blocker = Instantiate(ScriptableObjectSingleton<Data.UiPrefabObjectsHolder>.Instance.buttonUnlockConditionBlockerPrefab, transform);
                            blocker.transform.localPosition = Vector3.zero;
                            blocker.Init(b.BuildingData);
                            // Moving the blocker to last sibling draws it above the icon, border
                            // and cost.
                            blocker.transform.SetAsLastSibling();

                            _buttonBlocker = blocker.gameObject;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Caches the same components as Awake, for callers that need these references without
        /// calling Init.
        /// </summary>
        public void IgnoreSettingsInit()
        {
            _button = GetComponent<Button>();
            _typeComponent = GetComponent<TypeComponent>();
            _rectTransform = GetComponent<RectTransform>();
        }

        private ColorHandler.TypeColorBlock GetColors(Type type)
        {
            return ColorHandler.Instance.GetColorsForType(type).Value;
        }


        /// <summary>
        /// Runs whenever the button is shown. If no blocker was made and the building is still
        /// locked, showing the button is enough to record it as unlocked.
        /// </summary>
        private void OnEnable()
        {
            RefreshCost();
            if (_buttonBlocker == null && _data != null && CampaignStateManager.Instance &&
                    !CampaignStateManager.Instance.PlayerProfileState.metaProgressState.IsBuildingUnlocked(_data.buildingType))
            {
                CampaignStateManager.Instance.PlayerProfileState.metaProgressState.UnlockBuilding(_data.buildingType);
            }
        }

        /// <summary>
        /// In zen mode the cost holder is hidden and the cost is zero, so Update's currency check
        /// always passes.
        /// </summary>
        public void RefreshCost()
        {
            if (_b != null)
            {
                if(CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableZenMode)
                {
                    _cost = 0;
                    costText.text = "";
                    costHolder.gameObject.SetActive(false);
                }
                else
                {
                    costHolder.gameObject.SetActive(true);
                    _cost = _b.Cost;
                    // An unaffordable cost is shown wrapped in a red colour tag.
                    costText.text = _button.interactable ? _cost.ToString() : $"<color=red>{_cost}<color=red>";
                }
            }
        }


        private void Update()
        {
            // This compares against the cost from the last refresh, and the refresh just after it
            // reads this interactable state to pick the text colour.
            _button.interactable = GameController.Instance.GameState.currency >= _cost;
            RefreshCost();
            if (_isHovering)
            {
                // True only while the pointer stays within one unit of where it was last frame, so
                // moving the pointer pauses the countdown.
                bool hasMousePositionChanged = Vector2.Distance(ControlsHandler.Instance.GetMousePosition(), _prevMousePos) < 1;

                if (hasMousePositionChanged)
                {
                    _hoverTime -= Time.deltaTime;
                }

                // Example: with a hover duration of 0.5, the popup appears after about half a
                // second of still pointer, and only while the popup is hidden.
                if (_hoverTime < 0 && infoPopup.uiTweener.IsHidden )
                {
                    infoPopup.Populate(_typeComponent.type);
                    if(SelectionHandler.Instance.IsInTouchMode)
                    {
                        // While a touch placement drag is held down, hovering continues and the
                        // interaction mode is not switched.
                        if (!TouchPlacementHandler.Instance.TouchPlacementDragDown)
                        {
                            _isHovering = false;
                            GameController.Instance.ChangeInteractionMode<TouchInfoPopupInteractionMode>(true);
                        }
                    }
                    else
                    {
                        infoPopup.Show(_rectTransform.position.x);
                    }
                }

                _prevMousePos = ControlsHandler.Instance.GetMousePosition();
                
            }

            // An open pause menu ends the hover every frame; passing null skips the popup hide
            // inside OnPointerExit.
            if(PauseMenu.Instance.IsShown)
            {
                OnPointerExit(null);
            }
        
            // The excavator's icon switches to the small sprite once a research center is placed,
            // and back to the original when it isn't.
            if(_typeComponent.type == Type.Excavator)
            {
                if(GameController.Instance.GameState.hasResearchCenterBeenPlaced)
                {
                    this.icon.sprite = ScriptableObjectSingleton<Data.UiPrefabObjectsHolder>.Instance.smallExcavatorSprite;
                }
                else
                {
                    this.icon.sprite = _originalIcon;
                }
            }
        }

        /// <summary>
        /// Paused input is ignored. In touch mode, a locked building does nothing and an unlocked
        /// one notifies the touch UI handler first.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (PauseMenu.Instance.IsShown)
            {
                return;
            }
            // Here we can do or stop functions when in touch version of game 
            if (SelectionHandler.Instance.IsInTouchMode)
            {
                if(!CampaignStateManager.Instance.PlayerProfileState.metaProgressState.unlockedBuildings.Contains(BuildingType))
                {
                    return;
                }

                TouchUIHandler.Instance.BuildingButtonHover(this);

            }

            if (_buttonBlocker != null)
            {
                return;
            }

            _isHovering = true;

            float time = Time.time;
            // Desktop only: re-entering within 0.25 seconds of an exit that left the popup open
            // sets the countdown to zero. The next still frame then drops it below zero, so the
            // popup opens without a fresh wait.
            if (!SelectionHandler.Instance.IsInTouchMode && time - _timeSinceLastHovered < 0.25f)
            {
                _hoverTime = 0;
                return;
            }

            ResetHoverTime();
        }

        /// <summary>
        /// Touch uses the long-press duration and pointer devices use the hover duration.
        /// </summary>
        private void ResetHoverTime()
        {
            if (SelectionHandler.Instance.IsInTouchMode)
            {
                _hoverTime = longPressDurationToShowInfo;
                return; 
            }

            _hoverTime = hoverDurationToShowInfo;
        }

        /// <summary>
        /// In touch mode only the hover flag is cleared. On desktop, an open popup stays open when
        /// the pointer moved onto the popup itself, and the exit time is recorded for the quick
        /// re-entry rule.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovering = false;

            if (SelectionHandler.Instance.IsInTouchMode) { return; }


            if (!infoPopup.uiTweener.IsHidden)
            {
                if (_infoPopupCache == null)
                {
                    _infoPopupCache = infoPopup.gameObject.GetComponentsInChildren<Transform>();
                }

                if(eventData != null)
                {
                    var hit = eventData.pointerCurrentRaycast; 
                    if (!hit.gameObject || !_infoPopupCache.Contains(hit.gameObject.transform))
                    {
                        infoPopup.Hide(eventData.position, false);
                    }
                }

                _timeSinceLastHovered = Time.time;
            }
        }

        /// <summary>
        /// Hides the popup straight through its tweener and loads the long-press duration for the
        /// next countdown.
        /// </summary>
        public void StopHovering()
        {
            _isHovering = false;
            if (!infoPopup.uiTweener.IsHidden)
            {
                infoPopup.uiTweener.Hide();
            }
            _timeSinceLastHovered = Time.time;
            _hoverTime = longPressDurationToShowInfo;
        }

        /// <summary>
        /// On desktop a click is handled as an exit, so the popup closes unless the pointer is over
        /// it.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (SelectionHandler.Instance.IsInTouchMode) { return; }

            OnPointerExit(eventData);
        }
        
        /// <summary>
        /// Opens the popup at this button's horizontal position, without populating it.
        /// </summary>
        public InfoPopup ShowInfoPopup()
        {
            infoPopup.Show(_rectTransform.position.x);
            return infoPopup;
        }
        
        public void HideInfoPopup()
        {
            infoPopup.uiTweener.Hide();
        }

        /// <summary>
        /// False only in touch mode while a touch placement is active.
        /// </summary>
        private bool AllowPopUpTouchScreens()
        {
            if (SelectionHandler.Instance.IsInTouchMode)
            {
                if (TouchPlacementHandler.Instance.IsTouchPlacementActive)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Touch mode only: unlocked buildings report the press to the touch UI handler.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (SelectionHandler.Instance.IsInTouchMode)
            {
                if (!CampaignStateManager.Instance.PlayerProfileState.metaProgressState.unlockedBuildings.Contains(BuildingType))
                {
                    return;
                }

                TouchUIHandler.Instance.BuildingButtonPressed(this);

            }
        }
    }
}
