/*
 * Runs the in-game HUD. It shows the currency readout, the tier progress displays and a tabbed bar
 * of building buttons, along with power buttons, placement feedback near the cursor and hover
 * panels for buildings and animal groups. Start builds the buttons from the loadout state and
 * opens tab 0. Each Update then either keeps overlays on the current building, power or ability
 * selection, or, when nothing is selected, refreshes currency and progress and parks focus on a
 * hidden button. It also lights an unread pip on any tab whose building just met its show or
 * unlock condition. ShowProjectedProgress runs a command on a copy of the game state and pushes
 * the result to every display, HideProjectedProgress puts them back, and RefreshGameUI shows or
 * hides each panel according to the current interaction mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BitCode.Profiles;
using Controller;
using Controller.Map;
using Data;
using static Data.ClimateImpact;
using DG.Tweening;
using Framework;
using Global;
using Lib;
using Lib.Debug;
using DebugUtils = Lib.Debug.DebugUtils;
using Lib.Powers;
using Model;
using Model.Buildings;
using Model.Buildings.Interfaces;
using Model.Buildings.Tier1;
using Model.Buildings.Tier3;
using Model.Commands;
using Model.State;
using Menus;
using QFSW.QC;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using View.Buildings;
using View.Buildings.Interfaces;
using View.Buildings.Tier1;
using View.Handlers.Selection;
using View.HandbookPrototype;
using View.Tiles.Gameplay;
using View.UiHelpers;
using View.UiHelpers.Abilities;
using View.UiHelpers.AnimalInterface;
using View.UiHelpers.BuildingIndicators;
using View.UiHelpers.Panels;
using View.UiHelpers.ProgressUIs;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Power = Lib.Powers.Power;
using Type = Model.Type;

namespace View.Handlers {
	/// <summary>
	/// Scene-wide singleton for the HUD. Other systems reach it through Instance to show
	/// projections, cursor text, indicators and dialogs.
	/// </summary>
	public class UIHandler : MonoSingleton<UIHandler>, MonoBehaviourMethodExtensions.ILateStart {
		// UI BUILDING
		[SerializeField]
		public Canvas canvasGroup;

        [SerializeField]
		public TextMeshProUGUI currencyText;

		public RectTransform goalPanelShakePivot;

		[SerializeField]
		private TextMeshProUGUI projectedCurrencyAboveBuilding;

		[SerializeField]
		private GameObject rotatableIconAboveBuilding;

		[SerializeField]
		private TextAboveCursor textAboveCursor;

		[SerializeField]
		private Tier1ProgressUI tier1ProgressUI;

		[SerializeField]
		private Tier2ProgressUI tier2ProgressUI;

		[SerializeField]
		private Tier3ProgressUI tier3ProgressUI;

		[SerializeField]
		private Tier3ProgressUICity tier3ProgressUICity;

		/// <summary>
		/// Chooses the city variant for CoastalCity and IslandCity missions, the same rule Start
		/// uses when it creates one of the two. Project, Update and HideProjection calls made
		/// through this property therefore always reach the instance that was created.
		/// </summary>
		public ITier3ProgressionUI Tier3ProgressUI {
			get {
				if (GameController.Instance.Mission is Mission.CoastalCity or Mission.IslandCity) {
					return tier3ProgressUICity;
				}
				return tier3ProgressUI;
			}
		}

		public TierCompletionJuice tierCompletionJuice;

		[SerializeField]
		public UiTweener recyclingSpeedPanel;

		public CanvasScaler canvasScaler;

		public UiTweener buildingPanel;

		public Transform buildingPanelButtonHolder;

		public UiTweener undoButton;

		/// <summary>
		/// Localisation key for the title of both restart confirmation dialogs.
		/// </summary>
		private const string ConfirmationTitle = "Ui.Basics.Confirmation";

        [SerializeField]
		private Button hiddenSelectable;

		/// <summary>
		/// Set by PressBuildingButton and PressPowerButton. Update selects it again every frame
		/// while a building or power is selected, and the idle branch clears it.
		/// </summary>
		private Button _currentlySelectedButton;

		// Title
		[SerializeField]
		private Image title;

		[SerializeField]
		public AlertArrow noPathArrow;

		[SerializeField]
		private List<Button> tierButtons;

		[SerializeField]
		private List<GameObject> unreadPips;

		[SerializeField]
		public TierBuildings tierBuildings;

		/// <summary>
		/// Created on first use by AddPowerButton or GetPower when it is still null.
		/// </summary>
		public List<Power> powers;

		public GameObject powersArchPoint;

		public HoverPopup hoverPopup;
		public Canvas uiCanvas;

		[SerializeField]
		private Sprite activeTabBorder;

		[SerializeField]
		private Sprite inactiveTabBorder;

		[SerializeField]
		private WarningPing warningPingPrefab;
		/// <summary>
		/// Shader property IDs are looked up once and cached, so the property name is not hashed on
		/// each use.
		/// </summary>
		private static readonly int Progress = Shader.PropertyToID("_Progress");
		private static readonly int PreviewOffset = Shader.PropertyToID("_PreviewOffset");

		[SerializeField]
		public UiTweener goalPanel;

		[SerializeField]
		public UiTweener climatePanel;

		[SerializeField]
		public UiTweener powersPanel;

		[SerializeField]
		public UiTweener buildingsBar;

		[SerializeField]
		public UiTweener earlyRecyclingPanel;

		[SerializeField]
		public UtilityPanel utilityButtonsPanel;

		[SerializeField]
		public UiTweener tutorialPanel;

		[SerializeField]
		public UiTweener skipTutorialButton;

		[SerializeField]
		public UiTweener touchControlsPanel;

		[SerializeField]
		public UiTweener difficultySelectPanel;

		[SerializeField]
		public InfoPopup infoPopup;

		[SerializeField]
		public GameObject seedbankUi;

		[SerializeField]
		public PrefabSpawner handbookSpawner;

		[SerializeField]
		public GameObject mainCamera;

		[SerializeField]
		public GameObject mainLighting;

		[SerializeField]
		public GameObject screenshotModePanel;

		[SerializeField]
		public GameObject uiMarkupLowerParent;

		[SerializeField]
		public GameObject uiMarkupParent;

		[SerializeField]
		public GameObject animalDock;

		[SerializeField]
		public GameObject debugMenuPanel;

		[FormerlySerializedAs("perspectiveCamera")]
		[SerializeField]
		public GameObject perspectiveCameraHolder;

		[SerializeField]
		private BuildingAbilityIndicator abilityIndicatorPrefab;

		[SerializeField]
		private BuildingAbilityHover abilityHoverPrefab;

		[SerializeField]
		private AnimalGroupPanel animalGroupPanelPrefab;

		/// <summary>
		/// Every indicator created by the two Show...LimitIndicators methods, so
		/// HideBuildingStatusIndicators can destroy them all together.
		/// </summary>
		private List<BaseBuildingIndicator> _buildingStatusIndicators;

		/// <summary>
		/// Non-null while a count animation is running. UpdateCurrencyText leaves the text alone
		/// during that time so the animation is not overwritten each frame.
		/// </summary>
		private IEnumerator _countingRoutine;

		/// <summary>
		/// At most one ability hover is current at a time. Assigning a different one hides the
		/// previous hover first.
		/// </summary>
		private BuildingAbilityHover _currentBuildingAbilityHover;

		/// <summary>
		/// At most one animal group panel is current at a time, with the same replacement rule as
		/// the ability hover.
		/// </summary>
		private AnimalGroupPanel _currentAnimalGroupPanel;

		/// <summary>
		/// Collected once in CreateBuildingButtons, including inactive objects, and scanned every
		/// frame by RunUnlockedBuildingsIndicator.
		/// </summary>
		private List<BuildingButtonUnlockConditionBlocker> _buttonUnlockConditions;

		/// <summary>
		/// Index of the open tab. A building on this tab lights no unread pip, because the player
		/// can already see it.
		/// </summary>
		private int _currentlyActiveTab;

		/// <summary>
		/// Assigned from the spawner's selected profile in InitHandbookUI.
		/// </summary>
		private GameObject handbook;

		[SerializeField]
		public RectTransform arrowSafeArea;


		[Serializable]
		public struct TierBuildings {
			public List<Button> tier1Buttons;
			public List<Button> tier2Buttons;
			public List<Button> tier3Buttons;
			public List<Button> weatherButtons;
		}
		public BuildingAbilityHover CurrentAbilityHover => _currentBuildingAbilityHover;
		public AnimalGroupPanel CurrentAnimalGroupPanel => _currentAnimalGroupPanel;

		/// <summary>
		/// Hides the overlays until a selection or projection needs them. It also creates the
		/// indicator list so the Show and Hide indicator methods never see null.
		/// </summary>
		public override void Awake() {
			base.Awake();
			if (projectedCurrencyAboveBuilding) {
				projectedCurrencyAboveBuilding.gameObject.SetActive(false);
			}
            if (rotatableIconAboveBuilding) {
				rotatableIconAboveBuilding.SetActive(false);
			}
            if (textAboveCursor) {
				textAboveCursor.Hide();
			}
            _buildingStatusIndicators = new List<BaseBuildingIndicator>();
		}
		/// <summary>
		/// InitHandbookUI runs first so the handbook exists before RefreshGameUI toggles it. The
		/// buttons must be created before PressTabButton(0), because that call turns the tier lists
		/// on and off. Without a GameController, no tier UI or buttons are built.
		/// </summary>
		private void Start() {
			InitHandbookUI();

			if (GameController.Instance != null) {
				EnableCorrectBuildingButtonsForTier(0);
				tier1ProgressUI.Create(GameController.Instance.GameState.progressionState);
                tier2ProgressUI.Create(GameController.Instance.GameState.progressionState);
				if (GameController.Instance.Mission is Mission.CoastalCity or Mission.IslandCity) {
					tier3ProgressUICity.Create(GameController.Instance.GameState.progressionState);
				} else {
					tier3ProgressUI.Create(GameController.Instance.GameState.progressionState);
				}
				CreateBuildingButtons();

				PressTabButton(0);
			}

			FixSiblingIndexForClimateAndBuildingPanel();
        }
		/// <summary>
		/// Makes the climate panel come later among its siblings than the building panel, so it
		/// draws on top. If the building panel already has the lower index, nothing changes.
		/// Otherwise the two indexes are swapped. Example: climate at 2 and building at 5; moving
		/// climate to 5 shifts building to 4, and moving building to 2 leaves building at 2 and
		/// climate at 5.
		/// </summary>
		private void FixSiblingIndexForClimateAndBuildingPanel() {
			if(climatePanel == null || buildingPanel == null) return;
			
			var originalClimatePanelIndex = climatePanel.transform.GetSiblingIndex();
			var originalBuildingPanelIndex = buildingPanel.transform.GetSiblingIndex();

			
			if (originalBuildingPanelIndex < originalClimatePanelIndex) {
				return;
			}
			
			
			climatePanel.transform.SetSiblingIndex(originalBuildingPanelIndex);
			buildingPanel.transform.SetSiblingIndex(originalClimatePanelIndex);

		}

        /// <summary>
        /// The branches are checked in order: building, then power, then ability, then idle. Only
        /// the idle branch refreshes currency and progress, so projected values stay on screen
        /// while something is selected.
        /// </summary>
        private void Update()
        {
	        // Nothing is refreshed while the pause menu is shown or before a SelectionHandler
	        // exists.
	        if (SelectionHandler.Instance == null || PauseMenu.Instance.IsShown) { return; }

		    if (SelectionHandler.Instance.CurrentlySelectedBuilding) {
				if (_currentlySelectedButton) {
					_currentlySelectedButton.Select();
				}
				// The screen point is taken from the building's centre raised 3 units, so the
				// label follows the building as the camera moves.
				projectedCurrencyAboveBuilding.transform.position = Camera.main.WorldToScreenPoint(SelectionHandler.Instance.CurrentlySelectedBuilding.GetCentre().PlusY(3));

				if (SelectionHandler.Instance.CurrentlySelectedBuilding.UnderlyingBuilding.BuildingData.showRotatableIcon) {
					rotatableIconAboveBuilding.transform.position = Camera.main.WorldToScreenPoint(SelectionHandler.Instance.CurrentlySelectedBuilding.GetCentre().PlusY(1.5f));
				}
				RefreshTextAboveCursorPosition();
			}
			else if(SelectionHandler.Instance.CurrentlySelectedPower) {
				if (_currentlySelectedButton) {
					_currentlySelectedButton.Select();
				}
				RefreshTextAboveCursorPosition();
			}
		    else if (SelectionHandler.Instance.CurrentlySelectedAbility != null) {
				RefreshTextAboveCursorPosition();
		    }
			else {
				UpdateCurrencyText();
                UpdateProgressRadial();
				_currentlySelectedButton = null;
				// While the console is open, focus is left on its input field. This early return
				// also skips RunUnlockedBuildingsIndicator for that frame.
				if (QuantumConsole.Instance != null && QuantumConsole.Instance.IsActive) {
					return;
				}

                hiddenSelectable.Select();
			}

			RunUnlockedBuildingsIndicator();
		}
		
		/// <summary>
		/// Places the cursor label half a unit above the selected tile's surface. In touch mode it
		/// is skipped, because text there is shown through TouchUIHandler.
		/// </summary>
		private void RefreshTextAboveCursorPosition() {
			if(SelectionHandler.Instance.IsInTouchMode) return;
			if (Camera.main && SelectionHandler.Instance.SelectedTile) {
				textAboveCursor.transform.position =
					Camera.main.WorldToScreenPoint(SelectionHandler.Instance.SelectedTile.GetSurfacePosition().PlusY(0.5f));
			}
		}

		/// <summary>
		/// Fades the title in and out. Example: delay 1, fadeInTime 0.5, onScreen 2 and fadeOutTime
		/// 0.5 give full white at 1.5 s, the fade-out starting at 3.5 s, and the title deactivated
		/// at 4 s.
		/// </summary>
		public void FadeInOutTitle(float delay, float fadeInTime, float onScreen, float fadeOutTime) {
			Sequence s = DOTween.Sequence();
			title.gameObject.SetActive(true);
			title.color = Color.clear;
			s.Append(title.DOColor(Color.white, fadeInTime).SetDelay(delay));
			s.Append(title.DOColor(Color.clear, fadeOutTime).SetDelay(onScreen).OnComplete(() => title.gameObject.SetActive(false)));
			s.Play();
		}

		/// <summary>
		/// A new count replaces any running one. The routine is only started while this object is
		/// active in the hierarchy.
		/// </summary>
		public void CountDownUpBy(int startingAmount, int amountDown, int amountUp, float timeDown, float timeUp, float delay) {
			if (_countingRoutine != null) {
				StopCoroutine(_countingRoutine);
			}
			_countingRoutine = CountDownUp(startingAmount, amountDown, amountUp, timeDown, timeUp, delay);
			if (gameObject.activeInHierarchy) {
				StartCoroutine(_countingRoutine);
			}
		}

		/// <summary>
		/// Counts the currency text down and then up. Example: starting 100, down 30 over 1 s,
		/// delay 0.5, up 50 over 2 s shows 0100 falling to 0070, a pause, then rising to 0120. The
		/// "0000" format pads to four digits. Zen mode blanks the text on each frame.
		/// </summary>
		private IEnumerator CountDownUp(int startingAmount, int amountDown, int amountUp, float timeDown, float timeUp, float delay) {
			int i = startingAmount;
			int start = i;
			int end = i - amountDown;
			float dT = 0;
			// The loop ends once dT reaches timeDown, and by then Lerp has clamped to t = 1, so i
			// finishes exactly on end. When amountDown is 0 or less, i stays at startingAmount for
			// the up phase.
			if (amountDown > 0) {
				while (dT < timeDown) {
					dT += Time.deltaTime;
					i = Mathf.RoundToInt(Mathf.Lerp(start, end, dT / timeDown));
					i = Mathf.Max(i, end);
					currencyText.text = i.ToString("0000");
					if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableZenMode) {
						currencyText.text = "";
					}
					yield return null;
				}
			}
			if (delay > 0) {
				yield return new WaitForSeconds(delay);
			}
			if (amountUp > 0) {
				start = i;
				end = i + amountUp;
				dT = 0;
				while (dT < timeUp) {
					dT += Time.deltaTime;
					i = Mathf.RoundToInt(Mathf.Lerp(start, end, dT / timeUp));
					i = Mathf.Min(i, end);
					currencyText.text = i.ToString("0000");
					if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableZenMode) {
						currencyText.text = "";
					}
					yield return null;
				}
			}
			// Clearing the field lets UpdateCurrencyText write the live currency again.
			_countingRoutine = null;
		}
		
		/// <summary>
		/// Only applies to loading ports. It previews the path from the water recycler station's
		/// tile to the port's tile, and does nothing when the state has no station.
		/// </summary>
		public void ShowLoadingPortPathIndicator(ViewBuilding viewBuilding, bool validPositionForBuilding) {
			if (viewBuilding.type == Type.LoadingPort) {
				WaterRecyclerStation underlyingWrs = GameController.Instance.GameState.WaterRecyclerStation;
				if (underlyingWrs != null) {
					GameplayTile wrsTile = MapController.Instance.GetGameplayTile(underlyingWrs.x, underlyingWrs.z);
					GameplayTile loadingPortTile = MapController.Instance.GetGameplayTile(viewBuilding.X, viewBuilding.Z);

					PreviewHandler.Instance.ShowPath(wrsTile, loadingPortTile, "Ui.Recycling.NoPath", validPositionForBuilding);
				}
			}
		}
		/// <summary>
		/// Only applies to pipe hubs at a valid position. It regenerates the hub's deltas before
		/// updating attachments, so the attachments reflect the current spot. A line is drawn from
		/// the pipe exit to the max range tile unless both are the same tile.
		/// </summary>
		public void ShowPipeHubIndicator(ViewBuilding viewBuilding, bool validPositionForBuilding) {
			if (viewBuilding.type == Type.PipeHub) {
				ViewPipeHub2X2 viewPipeHub = viewBuilding.GetComponent<ViewPipeHub2X2>();
				PipeHub2X2 pipeHubBuilding = (PipeHub2X2) viewBuilding.UnderlyingBuilding;
				if (pipeHubBuilding != null && validPositionForBuilding) {
					pipeHubBuilding.GenerateDeltasForBuilding();
					viewPipeHub.UpdateAttachments(true);

					GameplayTile underlyingPipeExit = MapController.Instance.GetGameplayTile(pipeHubBuilding.PipeExitCoords);
					GameplayTile maxRangeTile = MapController.Instance.GetGameplayTile(pipeHubBuilding.MaxRangeCoords);
					if (underlyingPipeExit != maxRangeTile) {
						PreviewHandler.Instance.ShowStraightLine(underlyingPipeExit, maxRangeTile);
					}
				}
			}
		}

		/// <summary>
		/// Skipped when either point equals the default value. The line is green when the target is
		/// valid and red otherwise.
		/// </summary>
		public void ShowParabolicLineIndicator(IShowParabolicLine parabolicLine) {
			if(parabolicLine.GetOriginPoint() != default && parabolicLine.GetTargetPoint() != default)
				PreviewHandler.Instance.DrawParabolicLine(parabolicLine.GetOriginPoint(), parabolicLine.GetTargetPoint(),
					parabolicLine.IsValid() ? Color.green : Color.red);
		}

		public void ShowBuildingCantPlaceText(ViewBuilding viewBuilding, bool validPositionForBuilding, GameplayTile selectedTile) {
			if (validPositionForBuilding) {
				HideTextAboveCursor();
			} else {
				// Buildings that report their own reason come first.
				if (viewBuilding.UnderlyingBuilding is IHasCantPlaceReason iHasResult) {
					CantPlaceReason iHasReasonResult = iHasResult.GetCantPlaceReason();
					if (iHasReasonResult != CantPlaceReason.None) {
						PopulateCantPlaceText(iHasReasonResult, viewBuilding);
						return;
					}
				}
				
				// Fall back to other radioactivity checks.
				if (selectedTile && selectedTile.radioactivity > 0) {
					PopulateCantPlaceText(CantPlaceReason.TooRadioactive, viewBuilding);
				} else {
					HideTextAboveCursor();
				}
			}
		}

		private void PopulateCantPlaceText(CantPlaceReason reason, ViewBuilding viewBuilding) {
			// Key per reason, e.g. Ui.CantPlaceReason.TooClose.
			// For TooClose, the building's name is inserted into the string; for all others nothing is inserted.
			string reasonKey = $"Ui.CantPlaceReason.{reason}";
			string toInsert = "";
			if (reason == CantPlaceReason.TooClose) {
				toInsert = StringsController.Instance.GetStringOrDefault("Building." + viewBuilding.UnderlyingBuilding.Type + ".Name");
			}
			ShowTextAboveCursor(reasonKey, toInsert);
		}

		/// <summary>
		/// Marks every building that provides at least one resource the limited building requires.
		/// Example: with Water required, a building providing Water and Power gets an indicator.
		/// Buildings that require nothing return at once. Buildings that already have an indicator,
		/// or do not show connectivity limits, are left alone.
		/// </summary>
		public void ShowConnectivityLimitIndicators(ViewBuilding limitedBuilding) {
			if (limitedBuilding.UnderlyingBuilding.RequiredResources.Count == 0) {
				return;
			}
			
			List<Resource> limitingResources = limitedBuilding.UnderlyingBuilding.RequiredResources;
			
			foreach (ViewBuilding building in MapController.Instance.Buildings) {
				bool isProvidingLimitedResource = false;
				foreach (var resource in building.UnderlyingBuilding.ProvidedResources) {
					if (limitingResources.Contains(resource)) {
						isProvidingLimitedResource = true;
						break;
					}
				}

				if (isProvidingLimitedResource && building.ShowConnectivityLimits && building.buildingStatusIndicator == null) {
					building.buildingStatusIndicator =
						Instantiate(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.connectivityIndicator,
							canvasGroup.transform);
					// Moving the indicator to the first sibling draws it behind the other children
					// of the canvas.
					building.buildingStatusIndicator.transform.SetAsFirstSibling();
					building.buildingStatusIndicator.Populate(building, Vector3.zero);
					
					_buildingStatusIndicators.Add(building.buildingStatusIndicator);
				}
			}
		}
		
		/// <summary>
		/// Adds an indicator to each undersea dredger that does not already have one. The indicator
		/// is offset by -1.75 on x and z from the building.
		/// </summary>
		public void ShowDredgeLimitIndicators() {
			foreach (ViewBuilding building in MapController.Instance.Buildings) {
				if (building.type == Type.UnderseaDredger && building.buildingStatusIndicator == null) {
					building.buildingStatusIndicator =
						Instantiate(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.dredgeIndicator,
							canvasGroup.transform);
					building.buildingStatusIndicator.transform.SetAsFirstSibling();
					building.buildingStatusIndicator.Populate(building, new Vector3(-1.75f, 0.0f, -1.75f));
					
					_buildingStatusIndicators.Add(building.buildingStatusIndicator);
				}
			}
		}

		/// <summary>
		/// Unity treats destroyed objects as equal to null, so after this runs the null checks in
		/// the Show methods let indicators be created again.
		/// </summary>
		public void HideBuildingStatusIndicators() {
			foreach (BaseBuildingIndicator buildingIndicator in _buildingStatusIndicators) {
				if (buildingIndicator && buildingIndicator.gameObject) {
					Destroy(buildingIndicator.gameObject);
				}
			}

			_buildingStatusIndicators = new List<BaseBuildingIndicator>();
		}
		
		/// <summary>
		/// The command is projected on a copy of the state, so the live game state is unchanged.
		/// Example: live currency 120 and projected 95 give a delta of -25, shown as "-25" in red.
		/// The format "+#;-#;0" turns 25 into "+25" and 0 into "0".
		/// </summary>
		public void ShowProjectedProgress(Command projectedCommand) {
			GameState state = GameController.Instance.GameState.GetCopyOfState();

			state.ProjectCommand(projectedCommand);

			// With footage capture on, the label above the building and the unlock projections are
			// skipped, but the progress UIs and currency still show the projection.
			if (!DebugUtils.FootageCaptureEnabled() && projectedCommand.building != null) {
				if (projectedCommand.building.BuildingData.showRotatableIcon) {
					rotatableIconAboveBuilding.SetActive(true);
				}
				projectedCurrencyAboveBuilding.outlineWidth = .1f;
				// Because && binds tighter than ||, the currency label shows when the building
				// asks for it, or for a toxin scrubber affecting the ocean, or for a shade pillar
				// whose command delta is greater than minus its cost.
				if (projectedCommand.building.ShouldShowCurrencyProjection ||
				    projectedCommand.building.Type == Type.ToxinScrubber &&
				    ((ToxinScrubber) projectedCommand.building).AffectingOcean() ||
				    projectedCommand.building.Type == Type.ShadePillar &&
				    projectedCommand.currencyDelta > -projectedCommand.building.Cost) {
					projectedCurrencyAboveBuilding.gameObject.SetActive(true);
					// This delta compares whole states, so it is separate from the command's own
					// currencyDelta field used in the condition above.
					int currencyDelta = state.currency - GameController.Instance.GameState.currency;
					projectedCurrencyAboveBuilding.text = currencyDelta.ToString("+#;-#;0");
					if (currencyDelta > 0) {
						projectedCurrencyAboveBuilding.color =
							ColorHandler.Instance.projectionGreen;
					}
					else if (currencyDelta < 0) {
						projectedCurrencyAboveBuilding.color =
							ColorHandler.Instance.projectionRed;
					}
					else {
						projectedCurrencyAboveBuilding.color = ColorHandler.Instance.defaultText;
					}

					
				} else if (projectedCommand.building is IClimateBuilding climateBuilding) {
					projectedCurrencyAboveBuilding.gameObject.SetActive(true);
					ClimatePair defaultClimatePair = climateBuilding.CalcClimateImpact().climateImpacts[0];
					ClimateParameter parameter = defaultClimatePair.climateParameter;

					string deltaDisplayValue = GameController.Instance.GameState.climateState.GetDeltaDisplayValue(parameter, defaultClimatePair.f);
					projectedCurrencyAboveBuilding.text = deltaDisplayValue;
				}

				var unlockBlockers =
					buildingPanelButtonHolder.GetComponentsInChildren<BuildingButtonUnlockConditionBlocker>();
				// Each unlock blocker is given the projected state, so its progress can preview
				// the command's effect.
				foreach (var blocker in unlockBlockers) {
					blocker.ProjectProgress(state);
				}
			}

			tier1ProgressUI.Project(state);
			tier2ProgressUI.Project(state);
			Tier3ProgressUI.Project(state);

			currencyText.text = state.currency.ToString("0000");

			if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableZenMode) {
				currencyText.text = "";
				projectedCurrencyAboveBuilding.text = "";
			}

			// The currency text turns the projection colour even when it shows no change.
			// UpdateCurrencyText sets it back to the default colour.
			currencyText.color = ColorHandler.Instance.projectionGreen;

			if (MonoSingleton<ClimateInterfaceHandler>.Instance) {
				MonoSingleton<ClimateInterfaceHandler>.Instance.ShowProjectedClimateChange(state);
			}
		}
		
		public void ProjectPower(Power power) {
		}

		/// <summary>
		/// Reverses every part of ShowProjectedProgress: it clears the label and icon, restores the
		/// currency text and progress, removes the tier and unlock projections and hides the
		/// climate projection.
		/// </summary>
		public void HideProjectedProgress() {
            projectedCurrencyAboveBuilding.text = "";
            projectedCurrencyAboveBuilding.color = ColorHandler.Instance.defaultText;
            projectedCurrencyAboveBuilding.gameObject.SetActive(false);
			rotatableIconAboveBuilding.SetActive(false);
			UpdateCurrencyText();
			UpdateProgressRadial();

			tier1ProgressUI.HideProjection();
			tier2ProgressUI.HideProjection();
			Tier3ProgressUI.HideProjection();
			
			var unlockBlockers =
				buildingPanelButtonHolder.GetComponentsInChildren<BuildingButtonUnlockConditionBlocker>();
			foreach (var blocker in unlockBlockers) {
				blocker.StopProjectingProgress();
			}
			
			if (MonoSingleton<ClimateInterfaceHandler>.Instance) {
				MonoSingleton<ClimateInterfaceHandler>.Instance.HideProjectedClimateChange();
			}
		}

		/// <summary>
		/// The colour is always reset, but while a count animation runs the text is left for the
		/// animation to write.
		/// </summary>
		private void UpdateCurrencyText() {
			currencyText.color = ColorHandler.Instance.defaultText;
		if (_countingRoutine == null) {
			currencyText.text = GameController.Instance.GameState.currency.ToString("0000");
			
			if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableZenMode) {
				currencyText.text = "";
			}
		}
	}

		/// <summary>
		/// Writes the amount at once. A running count animation is not stopped, so it writes the
		/// text again on its next frame.
		/// </summary>
		public void SetCurrencyText(int amount) {
			currencyText.text = amount.ToString("0000");
            if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableZenMode) {
	            currencyText.text = "";
            }
		}
		
		/// <summary>
		/// Refreshes all three tier progress UIs, using the Tier3ProgressUI property so the variant
		/// that was created is the one updated.
		/// </summary>
		private void UpdateProgressRadial() {
			tier1ProgressUI.Update();
			tier2ProgressUI.Update();
			Tier3ProgressUI.Update();
		}
		
		/// <summary>
		/// The tier argument is a tab index, 0 to 3. Buttons that get hidden receive
		/// OnPointerExit(null) so they do not keep a hover state. The tab's unread pip is cleared
		/// at the end.
		/// </summary>
		public void EnableCorrectBuildingButtonsForTier(int tier) {
			switch (tier) {
				case 0: {
					foreach (Button b in tierBuildings.tier1Buttons) {
						b.gameObject.SetActive(true);
					}

					foreach (Button b in tierBuildings.tier2Buttons) {
						b.gameObject.SetActive(false);
						b.GetComponent<BuildingButton>().OnPointerExit(null);
					}

					foreach (Button b in tierBuildings.tier3Buttons) {
						b.gameObject.SetActive(false);
						b.GetComponent<BuildingButton>().OnPointerExit(null);
					}

					foreach (Button b in tierBuildings.weatherButtons) {
						b.gameObject.SetActive(false);
						b.GetComponent<BuildingButton>().OnPointerExit(null);
					}

					break;
				}
				case 1: {
					foreach (Button b in tierBuildings.tier1Buttons) {
						b.gameObject.SetActive(false);
						b.GetComponent<BuildingButton>().OnPointerExit(null);
					}

					foreach (Button b in tierBuildings.tier2Buttons) {
						b.gameObject.SetActive(true);
					}

					foreach (Button b in tierBuildings.tier3Buttons) {
						b.gameObject.SetActive(false);
						b.GetComponent<BuildingButton>().OnPointerExit(null);
					}

					foreach (Button b in tierBuildings.weatherButtons) {
						b.gameObject.SetActive(false);
						b.GetComponent<BuildingButton>().OnPointerExit(null);
					}

					break;
				}
				case 2: {
					foreach (Button b in tierBuildings.tier1Buttons) {
						b.gameObject.SetActive(false);
						b.GetComponent<BuildingButton>().OnPointerExit(null);
					}

					foreach (Button b in tierBuildings.tier2Buttons) {
						b.gameObject.SetActive(false);
						b.GetComponent<BuildingButton>().OnPointerExit(null);
					}

					foreach (Button b in tierBuildings.tier3Buttons) {
						// Only the next rocket stage is offered. With no stage built, that is
						// RocketStage1. Otherwise it is the type whose enum value is the current
						// stage plus one, which relies on the stage values being consecutive. Tier
						// 3 buttons that are not rocket stages are always shown.
						if (b.TryGetComponent(out TypeComponent typeComponent) && typeComponent.type.IsRocketStage()) {
							if (GameController.Instance.GameState.currentRocketStage == Type.None && typeComponent.type == Type.RocketStage1) {
								b.gameObject.SetActive(true);
								b.GetComponent<UiTweener>().Show();
							}
							else if ((int) typeComponent.type == (int) GameController.Instance.GameState.currentRocketStage + 1) {
								b.gameObject.SetActive(true);
								b.GetComponent<UiTweener>().Show();
							} else {
								b.gameObject.SetActive(false);
								b.GetComponent<BuildingButton>().OnPointerExit(null);
							}
						} else {
							b.gameObject.SetActive(true);
						}
					}

					foreach (Button b in tierBuildings.weatherButtons) {
						b.gameObject.SetActive(false);
						b.GetComponent<BuildingButton>().OnPointerExit(null);
					}

					break;
				}
				case 3: {
					foreach (Button b in tierBuildings.tier1Buttons) {
						b.gameObject.SetActive(false);
						b.GetComponent<BuildingButton>().OnPointerExit(null);
					}

					foreach (Button b in tierBuildings.tier2Buttons) {
						b.gameObject.SetActive(false);
						b.GetComponent<BuildingButton>().OnPointerExit(null);
					}

					foreach (Button b in tierBuildings.tier3Buttons) {
						b.gameObject.SetActive(false);
						b.GetComponent<BuildingButton>().OnPointerExit(null);
					}

					foreach (Button b in tierBuildings.weatherButtons) {
						b.gameObject.SetActive(true);
					}
					break;
				}
			}
			unreadPips[tier].SetActive(false);
		}

		/// <summary>
		/// tabNumber counts from 1, so it is one more than the tab index that PressTabButton uses.
		/// </summary>
		public void EnableTabButton(int tabNumber) {
			tierButtons[tabNumber - 1].gameObject.SetActive(true);
		}

		/// <summary>
		/// Uses the same numbering from 1 as EnableTabButton.
		/// </summary>
		public void DisableTabButton(int tabNumber) {
			tierButtons[tabNumber - 1].gameObject.SetActive(false);
		}

		/// <summary>
		/// tabIndex is a tab index from 0. Presses on a hidden tab are ignored.
		/// </summary>
		public void PressTabButton(int tabIndex) {
			if (!tierButtons[tabIndex].gameObject.activeInHierarchy) {
				return;
			}

			for (int i = 0; i < tierButtons.Count; i++) {
				var colors = tierButtons[i].colors;
				colors.normalColor = i == tabIndex
					? ColorHandler.Instance.tabSelectedBorderColor
					: ColorHandler.Instance.tabDefaultBorderColor;
				tierButtons[i].colors = colors;

				((Image) tierButtons[i].targetGraphic).sprite = i == tabIndex ? activeTabBorder : inactiveTabBorder;

				tierButtons[i].GetComponent<Image>().color = i == tabIndex
					? ColorHandler.Instance.tabSelectedColor
					: ColorHandler.Instance.tabDefaultColor;
			}
			
			EnableCorrectBuildingButtonsForTier(tabIndex);

			if (!infoPopup.uiTweener.IsHidden) {
				infoPopup.Hide(Vector2.zero, true);
			}

			_currentlyActiveTab = tabIndex;
		}

		/// <summary>
		/// Ignored in interaction modes that disable building selection. Otherwise the button is
		/// remembered so Update can keep it focused, and SelectionHandler starts a building of the
		/// button's type.
		/// </summary>
		public void PressBuildingButton(GameObject button) {
			if (GameController.Instance.CurrentInteractionMode.DisableBuildingSelection) {
				return;
			}
			_currentlySelectedButton = button.GetComponent<Button>();
			SelectionHandler.Instance.CreateNewBuilding(button.GetComponent<TypeComponent>().type);
			infoPopup.uiTweener.Hide(false);
		}
		/// <summary>
		/// Follows the same rules as PressBuildingButton but selects the button's Power component.
		/// The info popup is left as it is.
		/// </summary>
		public void PressPowerButton(GameObject button) {
			if (GameController.Instance.CurrentInteractionMode.DisableBuildingSelection) {
				return;
			}
			_currentlySelectedButton = button.GetComponent<Button>();
			SelectionHandler.Instance.SelectPower(button.GetComponent<Power>());
		}

		// For when external use needs this to retrigger highlight.
		public void RePressCurrentlySelectedButton() {
			_currentlySelectedButton.onClick.Invoke();
		}

		/// <summary>
		/// Undoes the last move and hides the undo button again.
		/// </summary>
		public void PressUndoButton() {
			GameController.Instance.UndoPreviousMove();
			undoButton.Hide(false);
		}

		/// <summary>
		/// Restart Map is always offered. Restart Tier is offered only once the progression tier is
		/// above 1. Each restart goes through a confirmation dialog before PauseMenu acts on it.
		/// </summary>
		public void PressReturnToBase() {
			var dialog = MessageHandler.Instance.ShowMessage("Ui.DialogContent.ReturnToBase.Title", "Ui.DialogContent.ReturnToBase.Message");
			dialog.AddButton("Ui.MenuContent.RestartMap", () => {
				MessageHandler.Instance.CreateConfirmationDialog(ConfirmationTitle, "Ui.MenuContent.RestartMapConfirm", "", ConfirmRestartMap);
			});
			
			if(GameController.Instance.GameState.progressionState.ProgressionTier > 1)
				dialog.AddButton("Ui.MenuContent.RestartTier", () =>
				{
					MessageHandler.Instance.CreateConfirmationDialog(ConfirmationTitle, "Ui.MenuContent.RestartTierConfirm", "", ConfirmRestartTier);
				});
			
			dialog.AddButton("Ui.Basics.Cancel", (FlexibleTextDialog dialog) => { dialog.PressCloseButton(); })
				.AddCloseButton()
				.AddFullscreenRaycastBlocker();
		}
		
		private void ConfirmRestartMap() {
			PauseMenu.Instance.ConfirmRestartMap();
		}

		private void ConfirmRestartTier() {
			PauseMenu.Instance.ConfirmRestartTier();
		}

        /// <summary>
        /// Each panel follows its flag on the current interaction mode. Panel references that are
        /// null are skipped. The utility panel also refreshes its buttons whenever it is shown.
        /// </summary>
        public void RefreshGameUI() {
			if (GameController.Instance.CurrentInteractionMode.GoalPanelEnabled() && goalPanel != null)
			{
				goalPanel.Show();
			} else if (goalPanel != null) {
                goalPanel.Hide(false);
			}
			if (GameController.Instance.CurrentInteractionMode.ClimatePanelEnabled() && climatePanel != null)
			{
				climatePanel.Show();
			} else if (climatePanel != null) {
                climatePanel.Hide(false);
			}
			if (GameController.Instance.CurrentInteractionMode.PowersPanelEnabled() && powersPanel != null)
			{
				powersPanel.Show();
			} else if (powersPanel != null) {
                powersPanel.Hide(false);
			}
			if (GameController.Instance.CurrentInteractionMode.BuildingBarEnabled() && buildingsBar != null)
			{
				buildingsBar.Show();
			} else if (buildingsBar != null) {
                buildingsBar.Hide(false);
			}
			if (GameController.Instance.CurrentInteractionMode.EarlyRecyclingPanelEnabled() && earlyRecyclingPanel != null)
			{
				earlyRecyclingPanel.Show();
			} else if (earlyRecyclingPanel != null) {
                earlyRecyclingPanel.Hide(false);
			}
			if (GameController.Instance.CurrentInteractionMode.UtilitiesPanelEnabled() && utilityButtonsPanel != null)
			{
				utilityButtonsPanel.Show();
				utilityButtonsPanel.RefreshButtons();
			} else if (utilityButtonsPanel != null) {
                utilityButtonsPanel.Hide();
			}
			if (GameController.Instance.CurrentInteractionMode.TutorialPanelEnabled() && tutorialPanel != null)
			{
				tutorialPanel.Show();
			} else if (tutorialPanel != null) {
                tutorialPanel.Hide(false);
			}
			if (GameController.Instance.CurrentInteractionMode.SkipTutorialButtonEnabled() && skipTutorialButton != null)
			{
				skipTutorialButton.Show();
			} else if (skipTutorialButton != null) {
                skipTutorialButton.Hide(false);
			}
			if (GameController.Instance.CurrentInteractionMode.TouchControlsEnabled() && touchControlsPanel != null)
			{
				touchControlsPanel.Show();
			} else if (touchControlsPanel != null) {
                touchControlsPanel.Hide(false);
			}
			if (GameController.Instance.CurrentInteractionMode.TouchInfoPanelEnabled() && infoPopup != null)
			{
				infoPopup.Show(infoPopup.transform.position.x);
			} else if (infoPopup != null) {
                infoPopup.gameObject.GetComponent<UiTweener>().Hide(false);
			}
			if (GameController.Instance.CurrentInteractionMode.DifficultySelectMenuEnabled() && difficultySelectPanel != null)
			{
				difficultySelectPanel.Show();
			} else if (difficultySelectPanel != null) {
                difficultySelectPanel.Hide(false);
			}
			if (GameController.Instance.CurrentInteractionMode.SeedbankUiEnabled() && seedbankUi != null)
			{
				seedbankUi.SetActive(true);
			} else if (seedbankUi != null) {
                seedbankUi.SetActive(false);
			}
			if (GameController.Instance.CurrentInteractionMode.HandbookEnabled() && handbook != null)
			{
				handbook.SetActive(true);
			} else if (handbook != null) {
                handbook.SetActive(false);
			}
			if (GameController.Instance.CurrentInteractionMode.CameraEnabled() && mainCamera != null)
			{
				mainCamera.SetActive(true);
			} else if (mainCamera != null) {
                mainCamera.SetActive(false);
			}
			if (GameController.Instance.CurrentInteractionMode.ScreenshotModePanelEnabled() && screenshotModePanel != null)
			{
				screenshotModePanel.SetActive(true);
			} else if (screenshotModePanel != null) {
				screenshotModePanel.SetActive(false);
			}
			if (GameController.Instance.CurrentInteractionMode.DebugMenuEnabled() && debugMenuPanel != null)
			{
				debugMenuPanel.SetActive(true);
			} else if (debugMenuPanel != null) {
				debugMenuPanel.SetActive(false);
			}
			if (GameController.Instance.CurrentInteractionMode.MainLightingEnabled() && mainLighting != null) {
				mainLighting.SetActive(true);
			} else if (mainLighting != null) {
				mainLighting.SetActive(false);
			}
			// Both markup parents follow the same UiMarkupEnabled flag.
			if (GameController.Instance.CurrentInteractionMode.UiMarkupEnabled() && uiMarkupLowerParent != null) {
				uiMarkupLowerParent.SetActive(true);
			} else if (uiMarkupLowerParent != null) {
				uiMarkupLowerParent.SetActive(false);
			}
			if (GameController.Instance.CurrentInteractionMode.UiMarkupEnabled() && uiMarkupParent != null) {
				uiMarkupParent.SetActive(true);
			} else if (uiMarkupParent != null) {
				uiMarkupParent.SetActive(false);
			}
			if (GameController.Instance.CurrentInteractionMode.AnimalDockEnabled() && animalDock != null) {
				animalDock.SetActive(true);
			} else if (animalDock != null) {
				animalDock.SetActive(false);
			}
			if (GameController.Instance.CurrentInteractionMode.NotificationsEnabled() && AnimalNotification.HasInstance) {
				AnimalNotification.Instance.ResumeNotifications();
			} else {
				AnimalNotification.Instance.PauseNotifications();
			}

			if (handbook == null) {
				Debug.LogError("Assign handbook in inspector!");
			}
			// This is evaluated after the handbook and seedbank have been toggled above. The
			// perspective camera is active only while one of them is active.
			perspectiveCameraHolder.SetActive(handbook && handbook.activeSelf || seedbankUi && seedbankUi.activeSelf);
		}
		
		/// <summary>
		/// Does nothing unless the difficulty settings enable ability and building popups. A known
		/// key is resolved to its string; anything else is used as literal text. toInsert fills a
		/// {0} placeholder, so literal text with other braces makes string.Format throw. An
		/// animalType of Undiscovered means no animal is shown.
		/// </summary>
		public void ShowTextAboveCursor(string keyOrString, string toInsert = "", AnimalType toShow = AnimalType.Undiscovered) {
			if (!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableAbilityBuildingPopups) {
				return;
			}
			string stringToShow = keyOrString;
			if (StringsController.Instance.ContainsKey(keyOrString)) {
				stringToShow = StringsController.Instance.GetStringOrDefault(keyOrString);
			}
			string formattedString = string.Format(stringToShow, toInsert);

			if (SelectionHandler.Instance.IsInTouchMode) {
				TouchUIHandler.Instance.ShowInfoText(formattedString);
				return;
			}
			
			if (toShow == AnimalType.Undiscovered) {
				textAboveCursor.Show(formattedString);
			} else {
				textAboveCursor.Show(formattedString, toShow);
			}
		}

		/// <summary>
		/// In touch mode this hides both the info text and the ability label on TouchUIHandler.
		/// Otherwise it hides the cursor label.
		/// </summary>
		public void HideTextAboveCursor() {
			if (SelectionHandler.Instance.IsInTouchMode) {
				TouchUIHandler.Instance.HideInfoText();
				TouchUIHandler.Instance.HideAbilityLabel();
				return;
			}
			
			textAboveCursor.Hide();
		}

		// Meant for super small usage like the carousel.
		public Button GetBuildingButtonForType(Type type) {
			foreach (var button in tierBuildings.tier1Buttons) {
				if (button.GetComponent<TypeComponent>().type == type) {
					return button;
				}
			}
			foreach (var button in tierBuildings.tier2Buttons) {
				if (button.GetComponent<TypeComponent>().type == type) {
					return button;
				}
			}
			foreach (var button in tierBuildings.tier3Buttons) {
				if (button.GetComponent<TypeComponent>().type == type) {
					return button;
				}
			}
			foreach (var button in tierBuildings.weatherButtons) {
				if (button.GetComponent<TypeComponent>().type == type) {
					return button;
				}
			}

			return null;
		}
		
		/// <summary>
		/// Always creates a new button under the button holder, calling IgnoreSettingsInit before
		/// Init. The button is not added to tierBuildings, so tab switching and cost refreshes
		/// never touch it.
		/// </summary>
		public Button GetBuildingButtonForTypeIgnoreSettings(Type type) {
			var buildingButton = Instantiate(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.buildingButtonPrefab,
				buildingPanelButtonHolder);
			buildingButton.IgnoreSettingsInit();
			buildingButton.Init(type, this);
			return buildingButton.GetComponent<Button>();
		}

		/// <summary>
		/// Builds one list per tab from the loadout and moves the undo button after all of them.
		/// Blockers are gathered including inactive objects, because buttons on hidden tabs are
		/// inactive.
		/// </summary>
		private void CreateBuildingButtons() {
			tierBuildings.tier1Buttons = CreateButtonsForTier(GameController.Instance.GameState.loadoutState.Tier1Buildings);
			tierBuildings.tier2Buttons = CreateButtonsForTier(GameController.Instance.GameState.loadoutState.Tier2Buildings);
			tierBuildings.tier3Buttons = CreateButtonsForTier(GameController.Instance.GameState.loadoutState.Tier3Buildings);
			tierBuildings.weatherButtons = CreateButtonsForTier(GameController.Instance.GameState.loadoutState.WeatherBuildings);

			undoButton.transform.SetAsLastSibling();
			undoButton.Hide(false);

			_buttonUnlockConditions = new List<BuildingButtonUnlockConditionBlocker>();
			var unlockBlockers =
				buildingPanelButtonHolder.GetComponentsInChildren<BuildingButtonUnlockConditionBlocker>(true);
			foreach (var blocker in unlockBlockers) {
				_buttonUnlockConditions.Add(blocker);
			}
		}


		/// <summary>
		/// Passing the hover that is already current keeps it. A different hover hides the old one
		/// first.
		/// </summary>
		private void AssignNewAbilityHover(BuildingAbilityHover hover) {
			if (_currentBuildingAbilityHover != null && _currentBuildingAbilityHover != hover) {
				HideCurrentAbilityHover();
			}

			_currentBuildingAbilityHover = hover;
		}
		
		public void HideCurrentAbilityHover() {
			if (_currentBuildingAbilityHover) {
				_currentBuildingAbilityHover.Hide();
				_currentBuildingAbilityHover = null;
			}
		}

		/// <summary>
		/// Parents the hover to the main UI canvas.
		/// </summary>
		public void CreateAbilityHover(ViewBuilding src, Model.Power ability) {
			BuildingAbilityHover hover = Instantiate(abilityHoverPrefab,  uiCanvas.transform);
			hover.Create(src, ability);
			
			AssignNewAbilityHover(hover);
		}

		/// <summary>
		/// Variant that parents the hover to the given canvas and returns it to the caller.
		/// </summary>
		public BuildingAbilityHover CreateAbilityHover(ViewBuilding src, Model.Power ability, Canvas replacementCanvas) {
			BuildingAbilityHover hover = Instantiate(abilityHoverPrefab, replacementCanvas.transform);
            hover.Create(src, ability);

            AssignNewAbilityHover(hover);
            return hover;
        }

		/// <summary>
		/// Spawns the panel at the screen point of the group's world position, under the lower
		/// markup parent, and makes it the current animal group panel.
		/// </summary>
		public AnimalGroupPanel CreateAnimalGroupHover(ViewAnimalGroup src) {
			AnimalGroupPanel panel = Instantiate(animalGroupPanelPrefab, CameraController.Instance.MainCamera.WorldToScreenPoint(src.transform.position), 
				Quaternion.identity, uiMarkupLowerParent.transform);
			panel.Show(src, true);
			AssignNewAnimalGroupHover(panel);
			return panel;
		}

		private void AssignNewAnimalGroupHover(AnimalGroupPanel animalGroupPanel) {
			if (_currentAnimalGroupPanel != null && _currentAnimalGroupPanel != animalGroupPanel) {
				HideCurrentAnimalGroupHover();
			}

			_currentAnimalGroupPanel = animalGroupPanel;
		}
		
		public void HideCurrentAnimalGroupHover() {
			if (_currentAnimalGroupPanel) {
				_currentAnimalGroupPanel.Hide();
				_currentAnimalGroupPanel = null;
			}
		}

		/// <summary>
		/// Indicators are not tracked here, so the caller owns the returned object. It is placed
		/// first among its siblings.
		/// </summary>
		public BuildingAbilityIndicator CreateAbilityIndicator(ViewBuilding src, Model.Power ability) {
			BuildingAbilityIndicator indicator = Instantiate(abilityIndicatorPrefab, uiMarkupLowerParent.transform);
			indicator.transform.SetAsFirstSibling();
			indicator.Create(src, ability);
			return indicator;
		}

		/// <summary>
		/// Instantiates the prefab for the power type under the powers panel. Its click listeners
		/// are replaced so a click selects the power through SelectionHandler. Adding the same type
		/// twice creates two entries, and GetPower returns the first.
		/// </summary>
		public void AddPowerButton(Model.Power powerType) {
			if (powers == null) {
				powers = new List<Power>();
			}
			Power power = Instantiate(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetPrefabForPower(powerType), powersPanel.transform);
            power.EnablePower();
			power.Button.onClick.RemoveAllListeners();
			power.Button.onClick.AddListener(() => SelectionHandler.Instance.SelectPower(power));
			power.resourceTornadoArchPoint = powersArchPoint.transform;
			powers.Add(power);
		}

		/// <summary>
		/// Does nothing if no button exists for the type. Otherwise the power is disabled and
		/// removed from the list before its destruction is scheduled.
		/// </summary>
		public void RemovePowerButton(Model.Power powerType) {
			var power = GetPower(powerType);
			if (power) {
				power.DisablePower();
                powers.Remove(power);
                Destroy(power, 1);
			}
		}

		/// <summary>
		/// Returns the first live entry with the matching power type. Destroyed entries fail the
		/// Unity truth check and are skipped.
		/// </summary>
		public Power GetPower(Model.Power powerType) {
			if (powers == null) {
				powers = new List<Power>();
			}
			foreach (var power in powers) {
				if (power && power.powerType == powerType) {
					return power;
				}
			}
			return null;
		}
		
		/// <summary>
		/// AllRocketSilo gets an extra-buildings hover button instead of a normal building button.
		/// Buttons are created in the HashSet's enumeration order.
		/// </summary>
		private List<Button> CreateButtonsForTier(HashSet<Type> types) {
			List<Button> result = new List<Button>();
			foreach (Type t in types) {
                if (t == Type.AllRocketSilo) {
                    var hoverButton =
                        Instantiate(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.extraBuildingsHoverButton,
                            buildingPanelButtonHolder);
                    result.Add(hoverButton.GetComponent<Button>());
                    hoverButton.Init(this, t);
                } else {
	                BuildingButton buildingButton = Instantiate(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.buildingButtonPrefab,
		                    buildingPanelButtonHolder);
	                    buildingButton.Init(t, this);
	                    result.Add(buildingButton.GetComponent<Button>());
                }
            }

			return result;
		}

		public WarningPing ShowWarningAlert(Vector3 position, string hoverString) {
			WarningPing warningPing = Instantiate(warningPingPrefab, position, Quaternion.identity, hoverPopup.transform.parent);
			// Taking the hover popup's sibling index pushes the popup one place later, so the ping
			// draws just beneath it.
			warningPing.transform.SetSiblingIndex(hoverPopup.transform.GetSiblingIndex());
			warningPing.ShowWarningPing(position, hoverString);
			return warningPing;
		}
		
		/// <summary>
		/// Asks every button in all four tab lists to refresh its shown cost.
		/// </summary>
		public void UpdateBuildingButtonCosts() {
			foreach (Button b in tierBuildings.tier1Buttons) {
				b.GetComponent<BuildingButton>().RefreshCost();
			}

			foreach (Button b in tierBuildings.tier2Buttons) {
				b.GetComponent<BuildingButton>().RefreshCost();
			}

			foreach (Button b in tierBuildings.tier3Buttons) {
				b.GetComponent<BuildingButton>().RefreshCost();
			}

			foreach (Button b in tierBuildings.weatherButtons) {
				b.GetComponent<BuildingButton>().RefreshCost();
			}
		}

		/// <summary>
		/// Skips destroyed and already unlocked blockers. A pip is lit when the show or unlock
		/// condition for the blocker's current state reaches full progress, allowing for float
		/// error. Nothing here changes unlockState, so this repeats each frame while the blocker
		/// stays in that state.
		/// </summary>
		private void RunUnlockedBuildingsIndicator() {
			foreach (var unlockBlocker in _buttonUnlockConditions) {
				if (unlockBlocker == null ||
				    unlockBlocker.unlockState == BuildingButtonUnlockConditionBlocker.UnlockState.Unlocked) {
					continue;
				}

				if (unlockBlocker.unlockState == BuildingButtonUnlockConditionBlocker.UnlockState.WorkingOnShow
				    && unlockBlocker.ShowCondition != null
				    && unlockBlocker.ShowCondition.GetProgress() >= 1 - Mathf.Epsilon) {
					EnableCorrectPipForBuildingButton(unlockBlocker.GetComponentInParent<BuildingButton>(true));
				}
				else if (unlockBlocker.unlockState == BuildingButtonUnlockConditionBlocker.UnlockState.WorkingOnUnlock
				         && unlockBlocker.UnlockCondition != null
				         && unlockBlocker.UnlockCondition.GetProgress() >= 1 - Mathf.Epsilon) {
					EnableCorrectPipForBuildingButton(unlockBlocker.GetComponentInParent<BuildingButton>(true));
				}
			}
		}

		/// <summary>
		/// Lights the pip of the tab holding the button, unless that tab is already open. Pressing
		/// the tab clears the pip through EnableCorrectBuildingButtonsForTier.
		/// </summary>
		private void EnableCorrectPipForBuildingButton(BuildingButton buildingButton) {
			if (_currentlyActiveTab != 0 && tierBuildings.tier1Buttons.Contains(buildingButton.Button)) {
				unreadPips[0].SetActive(true);
			}
			else if (_currentlyActiveTab != 1 && tierBuildings.tier2Buttons.Contains(buildingButton.Button)) {
				unreadPips[1].SetActive(true);
			}
			else if (_currentlyActiveTab != 2 && tierBuildings.tier3Buttons.Contains(buildingButton.Button)) {
				unreadPips[2].SetActive(true);
			}
			else if (_currentlyActiveTab != 3 && tierBuildings.weatherButtons.Contains(buildingButton.Button)) {
				unreadPips[3].SetActive(true);
			}
		}

		/// <summary>
		/// Takes the handbook from the spawner's selected profile and hands it the camera found
		/// under the perspective camera holder.
		/// </summary>
		private void InitHandbookUI() {
			handbook = handbookSpawner.SelectedProfile;
			Camera perspective = perspectiveCameraHolder.GetComponentInChildren<Camera>();
			handbook.GetComponent<HandbookHandler>().InitHandbookUICamera(perspective);
		}
	}
}
