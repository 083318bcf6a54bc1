/*
 * Drives the touch-screen controls for placing buildings and aiming abilities, and shows a tile
 * hover pop-up after a long press that stays still. When the selection handler reports a new
 * building or a selected ability, the class switches the game controller's interaction mode and
 * rewires the shared place and cancel buttons to matching callbacks. Update then refreshes button
 * interactability and the ability indicator position each frame. currentBuildingSelected and
 * lastBuildingSelected track the building being placed. IsInPlacementMode lets closing the info
 * pop-up restore the right interaction mode. Hover hides go through a short delayed Invoke, so
 * several hide requests in a frame collapse into one.
 */
using System;
using Controller;
using Controller.Map;
using Data;
using DG.Tweening;
using Framework;
using Global;
using View.HandbookPrototype;
using Lib.InteractionModes;
using Menus;
using Model;
using Model.Abilities;
using Model.Buildings;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using Utils.MonoBehaviourMethodExtensions;
using View.Buildings;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using View.UiHelpers;
using View.UiHelpers.Abilities;
using View.UiHelpers.AnimalInterface;
using Debug = UnityEngine.Debug;

namespace View.Handlers
{
	/// <summary>
	/// Handles all UI things related to touch
	/// </summary>
	public class TouchUIHandler : Utils.MonoSingleton<TouchUIHandler>
	{
		/// <summary>
		/// Raised from Update with the pointer position whenever a tap lands outside every UI
		/// element.
		/// </summary>
		public Action<Vector2> TapNotOverUI;
		
		[SerializeField]
		private Button placeButton;

		[SerializeField]
		private Button rotateLeftButton;

		[SerializeField]
		private Button rotateRightButton;

		[SerializeField]
		private Button cancelButton;

		[SerializeField]
		private Button infoButton;

		[SerializeField]
		private Button pauseButton;
		
		[SerializeField]
		private InfoPopup infoPopUp;

		[SerializeField]
		private GameObject infoTextBox;

		[SerializeField] 
		private TMPro.TextMeshProUGUI infoText;

		[SerializeField]
		private TouchAbilityLabel abilityLabel;

		[SerializeField]
		private RectTransform fireAbilityIndicator;

		[SerializeField]
		private Image abilityIndicatorImage;

		[SerializeField]
		private AnimalPortraitIcon animalPortraitIcon;
		
		private TouchPlacementHandler touchPlacementHandler;
		/// <summary>
		/// Seconds the press must stay down without moving past mouseMoveThreshold before the tile
		/// hover pop-up is shown.
		/// </summary>
		private const float touchHoldDuration = 0.5f;
		/// <summary>
		/// Press time in seconds, reset to zero on each new primary press in HandlePopUps.
		/// </summary>
		private float touchHoldTime;
		private const float tileHoverHideTime = 0.1f;
		/// <summary>
		/// Once set, stays true until the next press, so a long press that drifted never opens the
		/// hover pop-up.
		/// </summary>
		private bool pointerHasMoved;
		/// <summary>
		/// Distance, in the units returned by GetMousePosition, that a press may drift and still
		/// count as held still.
		/// </summary>
		private const float mouseMoveThreshold = 5.0f;
		
		private UIHandler uiHandler;
		
		private SelectionHandler selectionHandler;
		private SelectionHandlerTouch selectionHandlerTouch;
		private Lib.InteractionModes.InteractionMode _baseInteractionMode;
		private ControlsHandler controlsHandler;
		private ViewBuilding currentBuildingSelected;
		private ViewBuilding lastBuildingSelected;
		private Vector2 startingMousePosition;
		/// <summary>
		/// Added to the press position before ShowHoverPopUp looks up the tile, so the lookup
		/// happens 50 units above the finger.
		/// </summary>
		private Vector2 groundHoverPopUpOffset = new Vector2(0, 50);
		/// <summary>
		/// Height substituted for a tile's y when it is below zero, so the ability indicator is
		/// projected from y = -0.5.
		/// </summary>
		private float abilityHighlightOffset = -.5f;
		private Button infoPupUpClosebutton;
		
		private BuildingButton currentBuldingButton;
		/// <summary>
		/// Set when the cancel button is wired for placement and cleared when the building is
		/// placed or deselected; HandleInteractionModeReset reads it.
		/// </summary>
		public bool IsInPlacementMode { get; private set; }
		
		/// <summary>
		/// Point passed to SetSelectedTileClosestToCenter when an ability is selected.
		/// </summary>
		private Vector2 centerScreenPoint;

		private StringsController stringsController;

		private string MonoBehaviourName => nameof(TouchUIHandler);

		/// <summary>
		/// Runs the singleton base setup and then destroys this GameObject; Unity carries out the
		/// destruction at the end of the frame, which in turn runs OnDestroy.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			Destroy(gameObject);
		}

		/// <summary>
		/// Opening the handbook closes the tile hover at once; closing it does nothing here.
		/// </summary>
		private void OnHandbookOpened(bool opened)
		{
			if (opened)
			{
				HideTileHover();
			}
		}

		/// <summary>
		/// Fetches the touch selection component only when no reference is held yet and a selection
		/// handler singleton exists.
		/// </summary>
		private void OnActiveSceneChanced(Scene sceneOne, Scene sceneTwo)
		{
			if (selectionHandlerTouch == null && SelectionHandler.Instance != null)
			{
				selectionHandlerTouch = SelectionHandler.Instance.GetComponent<SelectionHandlerTouch>();
			}
		}

		/// <summary>
		/// SetListener(true) wires the selection, placement and button callbacks; OnDestroy removes
		/// each of these subscriptions again.
		/// </summary>
		private void Start()
		{
			CameraController.Instance.ONZoom += OnZoom;
			PauseMenu.Instance.ShowPauseMenu += OnShowPauseMenu;
			SetListener(true);
		}
		
		/// <summary>
		/// Order per frame: tap event, building buttons, ability indicator, then pop-ups.
		/// </summary>
		private void Update()
		{
			if (controlsHandler.TapHappened() && !SelectionHandler.IsPointerOverUIObject())
			{
				TapNotOverUI?.Invoke(ControlsHandler.Instance.GetMousePosition());
			}

			UpdateBuildingButtons();
			UpdateAbilityIndicators();
			HandlePopUps();
		}

		/// <summary>
		/// Works only while an ability is chosen in touch placement mode. The place button follows
		/// target validity only when no building is being placed, so it does not fight
		/// UpdateBuildingButtons.
		/// </summary>
		private void UpdateAbilityIndicators()
		{
			if (SelectionHandler.Instance.CurrentlySelectedAbility != null && GameController.Instance.CurrentInteractionMode is TouchPlaceBuildingInteractionMode)
			{
				if (!MonoUtils.IsNull(placeButton, nameof(placeButton), MonoBehaviourName) && currentBuildingSelected == null)
				{
					placeButton.interactable = SelectionHandler.Instance.CurrentlySelectedAbility.IsCurrentTargetValid();
				}

				UpdateAbilityIndicatorIconPosition();
			}
		}

		/// <summary>
		/// Moves the indicator to the selected tile in screen space. For example, a tile at y = -2
		/// is projected as if it were at y = -0.5.
		/// </summary>
		private void UpdateAbilityIndicatorIconPosition()
		{
			if (fireAbilityIndicator != null)
			{
				var selectedTile = SelectionHandler.Instance.SelectedTile;
				if (selectedTile != null)
				{
					var tileTransform = selectedTile.gameObject.transform.position;
					if (tileTransform.y < 0) tileTransform.y = abilityHighlightOffset;
					var screenTilePosition = CameraController.Instance.MainCamera.WorldToScreenPoint(tileTransform);
					fireAbilityIndicator.transform.position = screenTilePosition;
				}
			}
		}

		/// <summary>
		/// Each unsubscription checks its target for null first, because these references can
		/// already be null during teardown.
		/// </summary>
		private void OnDestroy()
		{
			if (pauseButton != null)
			{
				pauseButton.onClick.RemoveListener(OnPauseButtonClicked);
			}
			
			if(PauseMenu.Instance != null)
			{
				PauseMenu.Instance.ShowPauseMenu -= OnShowPauseMenu;
			}
			
			if (CameraController.Instance != null)
			{
				CameraController.Instance.ONZoom -= OnZoom;
			}

			if (infoPupUpClosebutton != null)
			{
				infoPupUpClosebutton.onClick.RemoveListener(HideBuildingInfoPopUp);
			}

			SetListener(false);
			HandbookHandler.HandbookOpened -= OnHandbookOpened;
		}

		/// <summary>
		/// Shows the box and the text, and keeps the text object returned by SetUpFont as the new
		/// infoText.
		/// </summary>
		public void ShowInfoText(string textToShow)
		{
			if(MonoUtils.IsNull(infoTextBox, nameof(infoTextBox), MonoBehaviourName))
			{
				return;
			}
			
			infoTextBox.SetActive(true);
			infoText.gameObject.SetActive(true);
			infoText.text = textToShow;
			infoText = stringsController.SetUpFont(infoText);
		}
		
		/// <summary>
		/// While a Monorail ability is selected, the box stays visible; otherwise it is hidden.
		/// </summary>
		public void HideInfoText()
		{
			if (SelectionHandler.Instance.CurrentlySelectedAbility is Monorail)
			{
				return;
			}

			if (!MonoUtils.IsNull(infoTextBox, nameof(infoTextBox), MonoBehaviourName))
			{
				infoTextBox.SetActive(false);
			}
		}

		public void ShowAbilityLabel(ViewBuilding targetBuilding, Power power)
		{
			abilityLabel.Show(targetBuilding, power);
		}

		public void HideAbilityLabel()
		{
			abilityLabel.Hide();
		}
		
		/// <summary>
		/// Activates the portrait and initialises it for the animal type; both ability cancel paths
		/// hide it again.
		/// </summary>
		public void SetUpAnimalPortraitIcon(AnimalType instanceSelectedAnimalType)
		{
			if(MonoUtils.IsNull(animalPortraitIcon, nameof(animalPortraitIcon), MonoBehaviourName))
			{
				return;
			}

			animalPortraitIcon.gameObject.SetActive(true);
			animalPortraitIcon.Init(instanceSelectedAnimalType);
		}

		/// <summary>
		/// Runs only while a building is being placed. Place needs both a mode that allows
		/// placement and a tile the selection handler accepts. The rotate buttons follow the
		/// building's Rotatable flag.
		/// </summary>
		private void UpdateBuildingButtons()
		{
			if (currentBuildingSelected == null)
			{
				return;
			}

			if (!MonoUtils.IsNull(placeButton, nameof(placeButton), MonoBehaviourName))
			{
				placeButton.interactable = !GameController.Instance.CurrentInteractionMode.DisableBuildingPlacement
				                           && SelectionHandler.Instance.BuildingAllowedOnTile;
			}

			if (!MonoUtils.IsNull(rotateLeftButton, nameof(rotateLeftButton), MonoBehaviourName))
			{
				rotateLeftButton.gameObject.SetActive(currentBuildingSelected.Rotatable);
			}
			
			if (!MonoUtils.IsNull(rotateRightButton, nameof(rotateRightButton), MonoBehaviourName))
			{
				rotateRightButton.gameObject.SetActive(currentBuildingSelected.Rotatable);
			}
		}
		
		/// <summary>
		/// Toggles place, both rotate buttons, info and cancel together, skipping any reference
		/// MonoUtils.IsNull reports as missing.
		/// </summary>
		private void SetAllButtonsActive(bool active)
		{
			if (!MonoUtils.IsNull(placeButton, nameof(placeButton), MonoBehaviourName))
			{
				placeButton.gameObject.SetActive(active);
			}
			
			if (!MonoUtils.IsNull(rotateLeftButton, nameof(rotateLeftButton), MonoBehaviourName))
			{
				rotateLeftButton.gameObject.SetActive(active);
			}
			
			if (!MonoUtils.IsNull(rotateRightButton, nameof(rotateRightButton), MonoBehaviourName))
			{
				rotateRightButton.gameObject.SetActive(active);
			}
			
			if (!MonoUtils.IsNull(infoButton, nameof(infoButton), MonoBehaviourName))
			{
				infoButton.gameObject.SetActive(active);
			}
			
			if (!MonoUtils.IsNull(cancelButton, nameof(cancelButton), MonoBehaviourName))
			{
				cancelButton.gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// Shows every button and points cancel at building cancellation. The place listeners are
		/// replaced, because the ability path swaps TriggerCurrentAbility into the same button.
		/// </summary>
		private void SetButtonsForBuildings(bool rotatableBuilding)
		{
			SetAllButtonsActive(true);
			SetCancelButtonForBuildings(true);

			if (!MonoUtils.IsNull(placeButton, nameof(placeButton), MonoBehaviourName))
			{
				placeButton.onClick.RemoveAllListeners();
				placeButton.onClick.AddListener(OnPlaceButtonClicked);
			}
			
			if (!MonoUtils.IsNull(rotateLeftButton, nameof(rotateLeftButton), MonoBehaviourName))
			{
				rotateLeftButton.gameObject.SetActive(rotatableBuilding);
			}
			
			if (!MonoUtils.IsNull(rotateRightButton, nameof(rotateRightButton), MonoBehaviourName))
			{
				rotateRightButton.gameObject.SetActive(rotatableBuilding);
			}
		}

		/// <summary>
		/// The hint counter counts down on each new building and shows the tap-to-move message only
		/// when it reads 0. For example, 2 becomes 1, then 0, then the third building shows the
		/// hint and leaves -1, after which the block is skipped for good.
		/// </summary>
		private void OnNewBuildingCreated(ViewBuilding newBuilding)
		{
			currentBuildingSelected = newBuilding;
			lastBuildingSelected = null;
			_baseInteractionMode = GameController.Instance.CurrentInteractionMode;
			GameController.Instance.ChangeInteractionMode<TouchPlaceBuildingInteractionMode>();
			if (CampaignStateManager.Instance.PlayerProfileState.hasShowedTapToMoveHint >= 0)
			{
				if (CampaignStateManager.Instance.PlayerProfileState.hasShowedTapToMoveHint == 0)
				{
					MessageHandler.Instance.ShowMessageNonBlocking("Ui.DialogContent.TapToMoveHint.Title", "Ui.DialogContent.TapToMoveHint.Message");
				}
				CampaignStateManager.Instance.PlayerProfileState.hasShowedTapToMoveHint--;
			}
			SetButtonsForBuildings(newBuilding.Rotatable);
			// Removing before adding keeps exactly one subscription, however many buildings are
			// created.
			selectionHandler.BuildingDeselect -= OnBuildSelectionComplete;
			selectionHandler.BuildingDeselect += OnBuildSelectionComplete;
		}
		
		/// <summary>
		/// Unsubscribes itself so it fires once per building; it also runs through
		/// OnPlacedBuilding. The finished building moves into lastBuildingSelected.
		/// </summary>
		private void OnBuildSelectionComplete()
		{
			selectionHandler.BuildingDeselect -= OnBuildSelectionComplete;
			lastBuildingSelected = currentBuildingSelected;
			currentBuildingSelected = null;
			IsInPlacementMode = false;
			
			MapController.Instance.MakeAllSkyscrapersOpaque();
		}
		
		/// <summary>
		/// The right button maps to backwards rotation and the left to forward rotation; both then
		/// report a rotation to ControlsHandler.
		/// </summary>
		private void OnRotateRightButtonClicked()
		{
			selectionHandlerTouch.PressRotateBackwardsButton();
			TriggerRotateEvent();
		}
		
		private void OnRotateLeftButtonClicked()
		{
			selectionHandlerTouch.PressRotateForwardButton();
			TriggerRotateEvent();
		}
		
		/// <summary>
		/// Clears the cancel listeners, then adds the building callback when the flag is true and
		/// the power callback when it is false. IsInPlacementMode becomes true in both cases.
		/// </summary>
		private void SetCancelButtonForBuildings(bool buildings)
		{
			if (MonoUtils.IsNull(cancelButton, nameof(cancelButton), MonoBehaviourName))
			{
				return;
			}
		
			cancelButton.onClick.RemoveAllListeners();
			SetButtonListener(cancelButton, nameof(cancelButton), OnCancelButtonClickedBuilding, buildings);
			SetButtonListener(cancelButton, nameof(cancelButton), OnCancelButtonClickedPower, !buildings);
			IsInPlacementMode = true;
		}

		/// <summary>
		/// Hides the portrait and the indicator and cancels the ability, without changing the
		/// interaction mode the way OnCancelButtonClickedAbility does.
		/// </summary>
		private void OnCancelButtonClickedPower()
		{
			if (!MonoUtils.IsNull(animalPortraitIcon, nameof(animalPortraitIcon), MonoBehaviourName))
			{
				animalPortraitIcon.gameObject.SetActive(false);
			}

			if (!MonoUtils.IsNull(fireAbilityIndicator, nameof(fireAbilityIndicator), MonoBehaviourName))
			{
				fireAbilityIndicator.gameObject.SetActive(false);
			}

			selectionHandlerTouch.CancelAbility();
		}
		
		/// <summary>
		/// Returns to the default mode before cancelling, and clears currentBuildingSelected so
		/// UpdateBuildingButtons stops driving the buttons.
		/// </summary>
		private void OnCancelButtonClickedBuilding()
		{
			GameController.Instance.ChangeInteractionMode<DefaultInteractionMode>();
			selectionHandlerTouch.CancelBuilding();
			currentBuildingSelected = null;
		}

		/// <summary>
		/// When ControlsHandler is missing, the event is logged and dropped; the rotation itself
		/// has already been applied by the caller.
		/// </summary>
		private void TriggerRotateEvent()
		{
			if (ControlsHandler.Instance == null)
			{
				Debug.LogError("[TouchPlacementHandler]:  Unable to locate ControlsHandler, this may affect tutorial progression. ONRotateKeyPressed events");
				return;
			}
			ControlsHandler.Instance.TouchScreenRotate();		
		}
		
		/// <summary>
		/// After placing, the tutorial climate mode is left in place; any other mode returns to the
		/// default mode.
		/// </summary>
		private void OnPlaceButtonClicked()
		{
			selectionHandlerTouch.Place();
			lastBuildingSelected = null;
			if (GameController.Instance.CurrentInteractionMode is TutorialClimateInteractionMode)
			{
				return;
			}
			GameController.Instance.ChangeInteractionMode<DefaultInteractionMode>();
		}
		
		/// <summary>
		/// Adds or removes the same set of subscriptions depending on the flag. GameController is
		/// checked for null only when removing. Cancel starts out wired to building cancellation.
		/// </summary>
		private void SetListener(bool addListener)
		{
			if (selectionHandler != null)
			{
				if (addListener)
				{
					selectionHandler.NewBuildingCreated += OnNewBuildingCreated;
					selectionHandler.AbilitySelected += AbilitySelected;
				}
				else
				{
					selectionHandler.NewBuildingCreated -= OnNewBuildingCreated;
					selectionHandler.AbilitySelected -= AbilitySelected;
				}
			}
		
			if (addListener)
			{
				GameController.Instance.ONPlaceBuilding += OnPlacedBuilding;
			}
			else if (GameController.Instance != null)
			{
				GameController.Instance.ONPlaceBuilding -= OnPlacedBuilding;
			}
		
			SetButtonListener(placeButton, nameof(placeButton), OnPlaceButtonClicked, addListener);
			SetButtonListener(rotateLeftButton, nameof(rotateLeftButton), OnRotateLeftButtonClicked, addListener);
			SetButtonListener(rotateRightButton, nameof(rotateRightButton), OnRotateRightButtonClicked, addListener);
			SetButtonListener(cancelButton, nameof(cancelButton), OnCancelButtonClickedBuilding, addListener);
			SetButtonListener(infoButton, nameof(infoButton), OnInfoButtonClicked, addListener);
		}
		
		private void AbilitySelected(Ability ability)
		{
			SetButtonsForAbility(ability);
		}

		/// <summary>
		/// Hides every button, then shows place wired to TriggerCurrentAbility, except for
		/// Monorail. It also shows cancel, wired to ability cancellation. The tile nearest
		/// centerScreenPoint becomes the target, so the indicator and IsCurrentTargetValid have a
		/// tile from the first frame.
		/// </summary>
		private void SetButtonsForAbility(Ability ability)
		{
			SetAllButtonsActive(false);
			
			if(!MonoUtils.IsNull(placeButton, nameof(placeButton), MonoBehaviourName) && ability is not Monorail)
			{
				placeButton.gameObject.SetActive(true);
				placeButton.onClick.RemoveAllListeners();
				placeButton.onClick.AddListener(TriggerCurrentAbility);
				selectionHandler.SetSelectedTileClosestToCenter(centerScreenPoint);
				ability.UpdateTargetTile(selectionHandler.SelectedTile);

				if (fireAbilityIndicator != null)
				{
					fireAbilityIndicator.gameObject.SetActive(true);
					abilityIndicatorImage.sprite = ability.Data.icon;
				}
			}
			
			if (!MonoUtils.IsNull(cancelButton, nameof(cancelButton), MonoBehaviourName))
			{
				cancelButton.gameObject.SetActive(true);
				cancelButton.onClick.RemoveAllListeners();
				cancelButton.onClick.AddListener(OnCancelButtonClickedAbility);
			}
		}
		
		/// <summary>
		/// Activates only with a valid target. Either way it finishes through the ability cancel
		/// path, returning to the default mode and hiding the indicator.
		/// </summary>
		private void TriggerCurrentAbility()
		{
			if (SelectionHandler.Instance.CurrentlySelectedAbility != null && SelectionHandler.Instance.CurrentlySelectedAbility.IsCurrentTargetValid())
			{
				SelectionHandler.Instance.CurrentlySelectedAbility.ActivateAbility();
			}
			
			OnCancelButtonClickedAbility();
		}
		
		private void OnCancelButtonClickedAbility()
		{
			GameController.Instance.ChangeInteractionMode<DefaultInteractionMode>();
			selectionHandlerTouch.CancelAbility();
		
			if (!MonoUtils.IsNull(fireAbilityIndicator, nameof(fireAbilityIndicator), MonoBehaviourName))
			{
				fireAbilityIndicator.gameObject.SetActive(false);
			}

			if (!MonoUtils.IsNull(animalPortraitIcon, nameof(animalPortraitIcon), MonoBehaviourName))
			{
				animalPortraitIcon.gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// Does nothing when MonoUtils.IsNull reports the button as missing.
		/// </summary>
		private void SetButtonListener(Button button, string buttonName, UnityAction callback, bool addListener)
		{
			if (!MonoUtils.IsNull(button, buttonName, MonoBehaviourName))
			{
				if (addListener)
				{
					button.onClick.AddListener(callback);
				}
				else
				{
					button.onClick.RemoveListener(callback);
				}
			}
		}

		/// <summary>
		/// Any building placement reported by GameController ends the selection the same way a
		/// deselect does.
		/// </summary>
		private void OnPlacedBuilding(Building building)
		{
			OnBuildSelectionComplete();
		}

		/// <summary>
		/// Needs a building under placement. Populates the info pop-up with its type and switches
		/// to TouchInfoPopupInteractionMode; HideBuildingInfoPopUp later restores the mode.
		/// </summary>
		private void OnInfoButtonClicked()
		{
			if (MonoUtils.IsNull(infoPopUp, nameof(infoPopUp), MonoBehaviourName) || currentBuildingSelected == null)
			{
				return;
			}
			
			HideTileHover();
			infoPopUp.Populate(currentBuildingSelected.type);
			GameController.Instance.ChangeInteractionMode<TouchInfoPopupInteractionMode>();
		}

		/// <summary>
		/// Cleans up and resets the mode only while the info pop-up is showing. A hovered building
		/// button is released either way.
		/// </summary>
		private void HideBuildingInfoPopUp()
		{
			if (!uiHandler.infoPopup.uiTweener.IsHidden)
			{
				uiHandler.infoPopup.OnPointerExitCleanUp();
				HandleInteractionModeReset();
			}
			if (currentBuldingButton != null)
			{
				currentBuldingButton.OnPointerExit(null);
				currentBuldingButton.StopHovering();
				currentBuldingButton = null;
			}
		}

		/// <summary>
		/// Tutorial climate mode is left unchanged; otherwise the mode goes to placement when
		/// IsInPlacementMode is set, and to default when it is not.
		/// </summary>
		private void HandleInteractionModeReset()
		{
			if(GameController.Instance.CurrentInteractionMode is TutorialClimateInteractionMode)
			{
				return;
			}
			if (IsInPlacementMode)
			{
				GameController.Instance.ChangeInteractionMode<TouchPlaceBuildingInteractionMode>();
			}
			else
			{
				GameController.Instance.ChangeInteractionMode<DefaultInteractionMode>();
			}
		}

		/// <summary>
		/// Queues a hover hide. Hovering a button of a different building type stops the previous
		/// button and cleans up the info pop-up; the same type keeps it.
		/// </summary>
		public void BuildingButtonHover(BuildingButton buildingButton)
		{
			HideHoverPopUpDelayed();
			if (currentBuldingButton != null
			    && (currentBuldingButton.BuildingType != buildingButton.BuildingType))
			{
				currentBuldingButton.StopHovering();
				uiHandler.infoPopup.OnPointerExitCleanUp();
			}
			currentBuldingButton = buildingButton;
		}

		/// <summary>
		/// Hands drag-up placement detection for the pressed type to the placement handler.
		/// </summary>
		public void BuildingButtonPressed(BuildingButton buildingButton)
		{
			touchPlacementHandler.StartCheckingForDragUpPlacement(buildingButton.BuildingType);
		}

		/// <summary>
		/// A new press resets the movement flag, start position and timer, and a press outside the
		/// UI also closes the hover and info pop-ups. Once the hold passes 0.5 s still and outside
		/// the UI, ShowHoverPopUp runs again on every later frame until the finger moves or lifts.
		/// </summary>
		private void HandlePopUps()
		{
			if (controlsHandler.PrimaryPointerWasPressedThisFrame())
			{
				pointerHasMoved = false;
				startingMousePosition = ControlsHandler.Instance.GetMousePosition();
				touchHoldTime = 0;
				if (!SelectionHandler.IsPointerOverUIObject())
				{
					HideHoverPopUpDelayed();
					HideBuildingInfoPopUp();
				}
			}

			if (controlsHandler.CheckForNoInput() || pointerHasMoved)
			{
				return;
			}
			
			if (PrimaryPointerHasMoved())
			{
				pointerHasMoved = true;
				HideHoverPopUpDelayed();
			}
			
			touchHoldTime += Time.deltaTime;
			if (touchHoldTime >= touchHoldDuration && !pointerHasMoved)
			{
				if (SelectionHandler.IsPointerOverUIObject())
				{
					return;
				}

				Vector2 position = ControlsHandler.Instance.GetMousePosition() + groundHoverPopUpOffset;
				ShowHoverPopUp(position);
			}
		}

		/// <summary>
		/// Straight-line drift from the press start. For example, 3 across and 4 up gives 5, which
		/// is not above the 5.0 threshold, so the press still counts as held.
		/// </summary>
		private bool PrimaryPointerHasMoved()
		{
			return Vector2.Distance(startingMousePosition,ControlsHandler.Instance.GetMousePosition()) > mouseMoveThreshold;
		}

		private void OnZoom()
		{
			HideHoverPopUpDelayed();
		}

		private void OnShowPauseMenu(bool show)
		{
			if(show)
			{
				HideTileHover();
				HideBuildingInfoPopUp();
			}
		}

		/// <summary>
		/// Does nothing when the hover is hidden. IsInvoking stops a second hide being queued while
		/// one is pending, so the hover closes 0.1 s after the first request.
		/// </summary>
		private void HideHoverPopUpDelayed()
		{
			if (UIHandler.Instance.hoverPopup.IsHidden)
			{
				return;
			}
			if(!IsInvoking("HideTileHover"))
			{
				Invoke("HideTileHover", tileHoverHideTime);
			}
		}

		private void HideTileHover()
		{
			uiHandler.hoverPopup.Hide();
		}
		
		/// <summary>
		/// Uses the tile under the offset point and does nothing if there is none. The pop-up is
		/// anchored at the tile surface plus (0.33, 0.75, 0) projected to the screen, and its title
		/// key is built as "Type." + type + ".Name".
		/// </summary>
		private void ShowHoverPopUp(Vector2 tapPosition)
		{
			GameplayTile touchedTile = SelectionHandler.Instance.GetGameplayTile(tapPosition);
			if(touchedTile == null)
			{
				return;
			}
			uiHandler.hoverPopup.ShowAtPosition(
				CameraController.Instance.MainCamera.WorldToScreenPoint(
					touchedTile.GetSurfacePosition() + new Vector3(0.33f, 0.75f, 0)), 
					StringsController.Instance.GetTypeHoverString("Type." + touchedTile.type.GetTypeForString() + ".Name", touchedTile.type, touchedTile),
					ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetSpriteForType(touchedTile.type),
					0f, 0.5f);
		}

		/// <summary>
		/// Shows the pause menu only when it is not already shown.
		/// </summary>
		private void OnPauseButtonClicked()
		{
			if(!PauseMenu.Instance.IsShown)
			{
				PauseMenu.Instance.Show();
			}
		}
		
		/// <summary>
		/// Returns true and logs an error naming the button when it is null.
		/// </summary>
		private bool IsButtonNull(Button button, string buttonName)
		{
			if (button != null)
			{
				return false;
			}
			Debug.LogError("[TouchUIHandler] Button " + buttonName + " is null");
			return true;
		}
	}
}
