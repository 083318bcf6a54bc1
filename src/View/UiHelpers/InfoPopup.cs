/*
 * Shows details for one building type: icons of what it requires and provides, its localized name
 * and description, a climate conditions panel, and a looping series of tutorial videos. Populate
 * fills all of this, and Show places and scales the popup for mouse or touch input. LoopComplete,
 * subscribed in Awake and removed in OnDestroy, advances through the videos. Pointer enter and
 * exit keep the popup and any visible extra building panels open or hide them, with
 * OnPointerExitCleanUp as the shared path that hides the popup, stops the video and schedules the
 * panels' hide.
 */
using System.Collections.Generic;
using Controller;
using Data;
using Framework;
using Menus;
using Sirenix.Utilities;
using SoundManager;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using Utils;
using Utils.UiAnimation;
using View.Buildings;
using View.HandbookPrototype;
using View.Handlers;
using View.Handlers.Selection;

namespace View.UiHelpers
{
    public class InfoPopup : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Transform requiresTransform;
        [SerializeField] private Transform providesTransform;
        [SerializeField] private TextMeshProUGUI requiresHeading;
        [SerializeField] private string requiresHeadingKey;
        [SerializeField] private TextMeshProUGUI providesHeading;
        [SerializeField] private string providesHeadingKey;
        
        [SerializeField] public Climate.ClimateInfoPanel conditionsPanel;

        [SerializeField] private TextMeshProUGUI buildingName;
        [SerializeField] private TextMeshProUGUI buildingDescription;
        [SerializeField] private VideoPlayer buildingVideoPlayer;
        [SerializeField] private GameObject rotatableIcon;

        [SerializeField] private TextMeshProUGUI phaseText;

        [SerializeField] public Button closeButton;
        [SerializeField] private Button handbookButton;

        [SerializeField] private float padding;
        [SerializeField] private GameObject bottomPip;
        [SerializeField] private RectTransform bottomBlocker; // If the mouse is in this part, don't hide the window
        /// <summary>
        /// This is enabled only when the popup is shown in touch mode and is turned off for mouse
        /// input.
        /// </summary>
        [SerializeField] private GameObject backgroundPressDetector;

        [SerializeField] private RectTransform videoPanelRectTransform;
        [SerializeField] private RectTransform descriptionTextRectTransform;
        [SerializeField] private VerticalLayoutGroup videoPanelLayoutGroup;

        [SerializeField] private Data.TutorialVideoRecoding.RecordingData recordingData;

        /// <summary>
        /// The width in local units given to the video panel in touch mode; the description text is
        /// set to 570 alongside it.
        /// </summary>
        private const float touchPopUpExpandedWith = 600;
        private const float touchPopUpExpandedWithTextRatio = 0.95f;
        private Vector2 transformAnchorMobile = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// The scale the grow animation targets in touch mode when the canvas scale factor is at
        /// most 1; GetTargetScale lowers it for larger factors.
        /// </summary>
        private const float targetScaleTouch = 1.3f;
        private const float defaultUIScale = 1f;

        public UiTweener uiTweener;
        private RectTransform infoPopupRectTransform;
        private List<VideoClip> _videos;
        private int _videoIndex;
        private Model.Type _buildingType;
        /// <summary>
        /// Ensures the touch layout changes in SetMobileSize are applied only once per instance.
        /// </summary>
        private bool hasSetMobileSize;
        
        private StringLookup requiresHeadingStringLookup;
        private StringLookup providesHeaddingStringLookup;
        private StringLookup buildingNameStringLookup;
        private StringLookup buildingDescriptionStringLookup;

        private void Awake()
        {
            infoPopupRectTransform = gameObject.GetComponent<RectTransform>();
            
            requiresHeadingStringLookup = requiresHeading.GetComponent<StringLookup>();
            providesHeaddingStringLookup = providesHeading.GetComponent<StringLookup>();
            buildingNameStringLookup = buildingName.GetComponent<StringLookup>();
            buildingDescriptionStringLookup = buildingDescription.GetComponent<StringLookup>();

            // Each time a clip reaches its end, LoopComplete picks and plays the next one.
            buildingVideoPlayer.loopPointReached += LoopComplete;
        }

        private void OnDestroy()
        {
            buildingVideoPlayer.loopPointReached -= LoopComplete;
        }

        public void Populate(Model.Type buildingType)
        {
            _buildingType = buildingType;
            
            // Destroy current icons
            foreach (Transform child in requiresTransform)
            {
                // Destroy is deferred to the end of the frame, so the old icons are still children
                // while the new ones are instantiated below.
                Destroy(child.gameObject);
            }

            foreach (Transform child in providesTransform)
            {
                Destroy(child.gameObject);
            }

            // Instantiate required icons
            var requiredIcons = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance
                .GetRequiredIconsForBuilding(buildingType);
            foreach (var requireIcon in requiredIcons)
            {
                Instantiate(requireIcon, requiresTransform);
            }

            // Instantiate provided icons
            var providedIcons = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetProvidedIconsForBuilding(
                buildingType);
            foreach (var providedIcon in providedIcons)
            {
                Instantiate(providedIcon, providesTransform);
            }

            if (rotatableIcon != null)
            {
                // Only the Irrigator and Excavator show the rotatable icon.
                rotatableIcon.SetActive(buildingType == Model.Type.Irrigator || buildingType == Model.Type.Excavator);
            }
            
            // Update text... 
            requiresHeadingStringLookup.UpdateKeyAndRefresh(requiresHeadingKey);
            providesHeaddingStringLookup.UpdateKeyAndRefresh(providesHeadingKey);
            buildingNameStringLookup.UpdateKeyAndRefresh($"Building.{buildingType.ToString()}.Name");
            
            var environment = GameController.Instance.Region;
            // The region's name in title case is appended, giving Building.Irrigator.ShortDesc
            // followed by the region for an Irrigator. When StringsController lacks that key, the
            // plain ShortDesc key is used.
            var buildingDescriptionKey = $"Building.{buildingType.ToString()}.ShortDesc{environment.ToString().ToTitleCase()}";

            if (StringsController.Instance.ContainsKey(buildingDescriptionKey))
            {
                buildingDescriptionStringLookup.UpdateKeyAndRefresh(buildingDescriptionKey);
            }
            else
            {
                buildingDescriptionStringLookup.UpdateKeyAndRefresh($"Building.{buildingType.ToString()}.ShortDesc");
            }
            
            // A building is created from the type only to read its BuildingData.
            var buildingData = Model.Buildings.BuildingFactory.CreateBuilding(buildingType).BuildingData;

            // The conditions panel needs both the building's flag and an interaction mode that
            // enables it.
            if (buildingData.displayClimateEffectivenessRanges &&
                GameController.Instance.CurrentInteractionMode.ClimatePanelEnabled())
            {
                conditionsPanel.Show(buildingData);
            }
            else
            {
                conditionsPanel.Hide();
            }

            // The index is reset before the list is replaced so that playback starts at the first
            // clip.
            _videoIndex = 0;
            _videos = recordingData.GetVideosForTypeAndRegion(buildingData.buildingType, GameController.Instance.Region);
            // With no videos the player is stopped and the phase text is left as it was.
            if (_videos == null || _videos.Count == 0)
            {
                Debug.LogWarning($"No tutorial video configured for {buildingType}");
                if (buildingVideoPlayer.isPlaying)
                {
                    buildingVideoPlayer.Stop();
                }
                return;
            }

            phaseText.gameObject.SetActive(_videos.Count > 1);

            // The running clip is stopped before PlayCurrentVideo swaps in the first clip of the
            // new list.
            if (buildingVideoPlayer.isPlaying)
            {
                buildingVideoPlayer.Stop();
            }

            PlayCurrentVideo();
        }

        /// <summary>
        /// In mouse mode, places the popup horizontally over buttonPos, a screen x coordinate,
        /// clamped so the whole popup stays on screen; in touch mode it centres and enlarges the
        /// popup instead. For example, width 400, scale factor 1.5, padding 10 and a 1920 pixel
        /// screen give minX 310 and maxX 1610. A buttonPos of 100 then puts the popup at 310 and
        /// moves the bottom pip by (100 - 310) / 1.5 = -140 local units, so it still points at the
        /// button.
        /// </summary>
        public void Show(float buttonPos)
        {
            float uiScale = UIHandler.Instance.canvasScaler.scaleFactor;
            // Makes sure to set the popup position, so that it is completely inside the screen
            RectTransform rectTransform = GetComponent<RectTransform>();
            // Rebuilding first makes the measured width match the current content.
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            float localWidth = rectTransform.GetLocalWidth();

            int screenWidth = Screen.width;

            float minX = localWidth * 0.5f * uiScale + padding;
            float maxX = screenWidth - localWidth * 0.5f * uiScale - padding;

            if (SelectionHandler.Instance.IsInTouchMode)
            {
                SetMobileSize();
                bottomPip.SetActive(false);
                // The grow target is set before Show so the animation uses the value for this
                // input mode.
                uiTweener.GetComponent<Utils.UiAnimation.Animations.OnShow.GrowOnShow>().targetScale = GetTargetScale();
                uiTweener.Show();
                
                backgroundPressDetector.SetActive(true);
                
                UIHandler.Instance.HideProjectedProgress();
            }
            else
            {
                bottomPip.SetActive(true);
                uiTweener.GetComponent<Utils.UiAnimation.Animations.OnShow.GrowOnShow>().targetScale = defaultUIScale;
                uiTweener.Show();
                // Set position
                Vector3 position = transform.position;
                position.x = Mathf.Clamp(buttonPos, minX, maxX);
                transform.position = position;

                // The pip offset is divided by the scale factor because anchoredPosition is in
                // canvas units, while the clamp works in screen pixels.
                float deltaX = (buttonPos - position.x) / uiScale;
                RectTransform rt = bottomPip.GetComponent<RectTransform>();
                rt.anchoredPosition = rt.anchoredPosition.WithX(deltaX);
                backgroundPressDetector.SetActive(false);
            }
            
            ScriptableObjectSingleton<AudioHolder>.Instance.openInfoPopup.Play();
        }

        /// <summary>
        /// Reduces the touch scale by how far the canvas scale factor exceeds 1. A factor of 1.2
        /// gives 1.3 - 0.2 = 1.1, while any factor up to 1 gives 1.3.
        /// </summary>
        private float GetTargetScale()
        {
            float uiScale = UIHandler.Instance.canvasScaler.scaleFactor;

            if (uiScale <= 1f)
            {
                return targetScaleTouch;
            }
            
            float scaleDifferential = uiScale - 1;
            return targetScaleTouch - scaleDifferential;
        }

        /// <summary>
        /// Runs once, and only in touch mode. It widens the video panel to 600 and the description
        /// to 570, stops the layout group from driving child widths, and centres the popup's pivot
        /// and anchors in its parent at local position zero.
        /// </summary>
        private void SetMobileSize()
        {
            if (hasSetMobileSize)
            {
                return;
            }

            if (!SelectionHandler.Instance.IsInTouchMode)
            {
                return;
            }

            videoPanelLayoutGroup.childControlWidth = false;
            videoPanelLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
            videoPanelRectTransform.sizeDelta =
                new Vector2(touchPopUpExpandedWith, videoPanelRectTransform.sizeDelta.y);
            descriptionTextRectTransform.sizeDelta = new Vector2(570, descriptionTextRectTransform.sizeDelta.y);
            infoPopupRectTransform.pivot = transformAnchorMobile;
            infoPopupRectTransform.anchorMax = transformAnchorMobile;
            infoPopupRectTransform.anchorMin = transformAnchorMobile;
            transform.localPosition = Vector3.zero;

            hasSetMobileSize = true;
        }

        /// <summary>
        /// Unless force is set, a mouse position inside bottomBlocker, tested against the UI
        /// canvas, leaves the popup open. Otherwise it runs the exit clean-up, hides the popup and
        /// plays the close sound.
        /// </summary>
        public void Hide(Vector2 mousePos, bool force = false)
        {
            if (bottomBlocker.ContainsScreenSpacePoint(UIHandler.Instance.uiCanvas, mousePos) && !force)
            {
                return;
            }

            OnPointerExitCleanUp();

            uiTweener.Hide(false, false);

            ScriptableObjectSingleton<AudioHolder>.Instance.closeInfoPopup.Play();
        }

        /// <summary>
        /// With three clips the index goes 0, 1, 2 and back to 0; with one clip it stays at 0 and
        /// the same clip replays.
        /// </summary>
        private void LoopComplete(VideoPlayer player)
        {
            if (_videos.Count > 1)
            {
                _videoIndex++;

                if (_videoIndex >= _videos.Count)
                {
                    _videoIndex = 0;
                }
            }
            else
            {
                _videoIndex = 0;
            }

            PlayCurrentVideo();
        }

        private void PlayCurrentVideo()
        {
            buildingVideoPlayer.clip = _videos[_videoIndex];
            buildingVideoPlayer.Play();
            phaseText.text = (_videoIndex + 1).ToString();
        }

        public void Populate(Model.Power powerType)
        {
        }

        /// <summary>
        /// Nothing happens during the climate tutorial. Otherwise, a pending hide of the popup is
        /// cancelled unless the pause menu is showing, and so are the pending hides of all visible
        /// extra building panels, so moving from a panel onto this popup keeps both open.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (TutorialControllerClimate.ClimateTutorialInProgress)
            {
                return;
            }

            if (!PauseMenu.Instance.IsShown)
            {
                uiTweener.CancelHide();
            }

            if (ExtraBuildingsPanel.ExtraBuildingsPanels != null)
            {
                foreach (var extraBuildingPanel in ExtraBuildingsPanel.ExtraBuildingsPanels)
                {
                    if (!extraBuildingPanel.IsHidden())
                    {
                        extraBuildingPanel.GetComponent<UiTweener>().CancelHide();
                    }
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Pointer exit is ignored during the climate tutorial and in touch mode.
            if (TutorialControllerClimate.ClimateTutorialInProgress || SelectionHandler.Instance.IsInTouchMode)
            {
                return;
            }

            OnPointerExitCleanUp();
        }

        /// <summary>
        /// Hides the popup, drops the video list and index, stops the player, and gives each
        /// visible extra building panel a 0.1 second delayed hide, which that panel's own pointer
        /// enter can cancel.
        /// </summary>
        public void OnPointerExitCleanUp()
        {
            uiTweener.Hide(false, false);
            _videoIndex = 0;
            if (_videos != null)
            {
                _videos = null;
            }

            if (buildingVideoPlayer.isPlaying)
            {
                buildingVideoPlayer.Stop();
            }

            if (ExtraBuildingsPanel.ExtraBuildingsPanels != null)
            {
                foreach (var extraBuildingPanel in ExtraBuildingsPanel.ExtraBuildingsPanels)
                {
                    if (!extraBuildingPanel.IsHidden())
                    {
                        extraBuildingPanel.GetComponent<UiTweener>().HideDelayed(0.1f);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the handbook on the page of the building last passed to Populate(Model.Type).
        /// </summary>
        public void PressHandbookButton()
        {
            HandbookHandler.Instance.OpenToBuildingPage(_buildingType);
        }

        /// <summary>
        /// In touch mode, the button does nothing during the climate tutorial interaction mode.
        /// Otherwise it switches to touch placement mode while TouchUIHandler is placing, or to the
        /// default mode if not, before calling OnPointerExit.
        /// </summary>
        public void PressCloseButton()
        {
            if (SelectionHandler.Instance.IsInTouchMode)
            {
                if (GameController.Instance.CurrentInteractionMode as Lib.InteractionModes.TutorialClimateInteractionMode != null) return;
				
                if (TouchUIHandler.Instance.IsInPlacementMode)
                {
                    GameController.Instance.ChangeInteractionMode<Lib.InteractionModes.TouchPlaceBuildingInteractionMode>(true);
                }
                else {
                    GameController.Instance.ChangeInteractionMode<Lib.InteractionModes.DefaultInteractionMode>(true);
                }
            }

            OnPointerExit(null);
        }
    }
}
