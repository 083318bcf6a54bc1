/*
 * Runs the world map scene. On entry it pairs each world-map mission object with a campaign
 * mission, shows the stored progress values, and then takes one of three paths chosen by the
 * static flags WonLastLevel and WasEndGame. With neither flag set, mission states are applied at
 * once and the last played mission's effects may replay. After a win, the camera zooms in, the
 * region and global percentages count up, and the direction marker travels to the next mission
 * before it unlocks. After the end game, a rocket, credits and post-credits timeline plays. Saved
 * progress lives in the profile's metaProgressState, and the "last seen" values stored there set
 * the starting point of each count-up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Controller;
using Data;
using DG.Tweening;
using External;
using Framework;
using Global;
using Menus;
using Model;
using Model.State;
using SoundManager;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;
using View.Handlers;
using View.UiHelpers;
using View.UiHelpers.AnimalInterface;
using Debug = UnityEngine.Debug;

namespace WorldMap
{
    public class WorldMapSceneHandler : MonoSingleton<WorldMapSceneHandler>
    {
        /// <summary>
        /// Set before the scene loads. When true, LateStart plays the winning sequence instead of
        /// the plain setup, and UnlockReachedTarget sets it back to false when that sequence ends.
        /// </summary>
        public static bool WonLastLevel = false;
        /// <summary>
        /// When true, LateStart plays the end-game timeline and returns early. Nothing in this
        /// class sets it back to false.
        /// </summary>
        public static bool WasEndGame = false;
        private static readonly int Blend = Shader.PropertyToID("_Blend");
        /// <summary>
        /// True from the start of PlayEndGameSequence until the last callback of the post-credits
        /// timeline.
        /// </summary>
        public bool InEndGameSequence { get; private set; }

        [SerializeField] private AnimalPortraitIcon animalPortraitPrefab;
        [SerializeField] private Camera cam;
        [SerializeField] private TextMeshProUGUI globalProgressText;
        [SerializeField] private TextMeshPro progressTextPrefab;
        [SerializeField] private GameObject endSceneRocket;
        [SerializeField] private CreditsScroll credits;
        [SerializeField] private CanvasGroup planetReclaimedGroup;
        [SerializeField] private CanvasGroup skipCredits;
        [SerializeField] private Button customSeedInputButton;
        [SerializeField] private Button optionsButton;
        public Image lockImage;
        public Canvas mapInfoCanvas;
        public Camera MainCamera => cam;
        public HoverPopup hoverPopup;
        public Transform lightBeamPrefab;
        /// <summary>
        /// Built in LateStart with one entry per WorldMapMission, in the order the selection
        /// handler returns them. Lookups by mission scan this list and return the first match.
        /// </summary>
        private List<MissionSceneData> missionSceneDatas;
        [FormerlySerializedAs("airship")]
        public WorldMapDirectionMarker directionMarker;
        public WorldMapAirship worldMapAirship;
        public CanvasGroup mainCanvas;
        /// <summary>
        /// Set to true while a scripted sequence runs and set back to false by UnlockReachedTarget.
        /// </summary>
        private bool _isPlayingSequence;

        public override void Awake()
        {
            base.Awake();
            // Reads each singleton's Instance during Awake, so they are resolved before LateStart
            // and the sequences call them.
            InitSingletons();
            MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
            customSeedInputButton.gameObject.SetActive(true);
            optionsButton.gameObject.SetActive(false);
        }

        public override void LateStart()
        {
            base.LateStart();

            // Campaign missions go into a set, and each one matched below is removed from it.
            // Whatever is left afterwards has no world-map object.
            HashSet<Mission> missionsInCampaign = new HashSet<Mission>();
            foreach (Mission mission in MonoSingleton<CampaignStateManager>.Instance.campaignData.GetMissions())
            {
                missionsInCampaign.Add(mission);
            }
            
            missionSceneDatas = new List<MissionSceneData>();
            foreach (WorldMapMission worldMapMission in MonoSingleton<WorldMapSelectionHandler>.Instance.GetMissions())
            {
                if (missionsInCampaign.Contains(worldMapMission.Mission))
                {
                    missionsInCampaign.Remove(worldMapMission.Mission);
                }
                else
                {
                    // A world-map mission with no campaign match is logged but still gets an entry
                    // in missionSceneDatas.
                    Debug.LogError(string.Format("Found WorldMapMission with no corresponding mission in campaign data: {0}", worldMapMission.Mission), worldMapMission);
                }

                MissionSceneData data = new MissionSceneData
                {
                    mission = worldMapMission.Mission,
                    worldMapMission = worldMapMission,
                };
                missionSceneDatas.Add(data);
            }

            if (missionsInCampaign.Count > 0)
            {
                // Joining the enum values writes their names, for example "A, B".
                string missionIdsString = string.Join(", ", missionsInCampaign);
                Debug.LogError(string.Format("Found {0} missions in campaign data without a WorldMapMission: {1}", missionsInCampaign.Count, missionIdsString), MonoSingleton<CampaignStateManager>.Instance.campaignData);
            }

            Mission lastPlayed = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.lastPlayedMission;
            // Falls back to TemperateRiver when no mission has been played, or when the stored
            // value matches no member of the enum.
            if (lastPlayed == Mission.None || !Enum.IsDefined(typeof(Mission), lastPlayed))
            {
                lastPlayed = Mission.TemperateRiver;
            }
            // The marker and the airship both start at the position of the last played mission.
            directionMarker.SetPosition(GetZoomFromMission(lastPlayed));
            worldMapAirship.SetPosition(GetZoomFromMission(lastPlayed));
            MonoSingleton<WorldMapSelectionHandler>.Instance.SetMissionLightBeam(lastPlayed, false);
            _isPlayingSequence = false;

            // Only the plain entry copies current progress into the last-seen fields before
            // display. The win and end-game paths keep the old values so they can animate from
            // them, and they update the fields later in UnlockReachedTarget.
            if (!WasEndGame && !WonLastLevel)
            {
                UpdateLastSeenValues();
            }
            
            SetGlobalProgressToStoredValue();
            // The region of the last played mission shows its last-seen value. Every other region
            // shows live progress.
            SetAllRegionProgressToStoredValues(lastPlayed);

            if (WonLastLevel)
            {
                // Input on the planet stays off until UnlockReachedTarget turns it back on.
                MonoSingleton<PlanetController>.Instance.Interactable = false;
            }

            if (WasEndGame)
            {
                // Returns after the autosave, so the plain-path setup and the second autosave
                // below do not run.
                PlayEndGameSequence();
                MonoSingleton<CampaignStateManager>.Instance.AutosaveCurrentGameState();
                return;
            }
            else if (WonLastLevel)
            {
                PlayWinningSequence();
            }
            else
            {
                foreach (MissionSceneData missionSceneData in missionSceneDatas)
                {
                    // Applies the lock, light beam and greenery state to every mission before the
                    // replay check that follows.
                    UpdateMissionBaseline(missionSceneData, lastPlayed);
                }

                // Only the last played mission is checked. If its last-seen restoration differs
                // from its current restoration, its greenery and count-up effects play with no
                // completion callback.
                foreach (MissionSceneData missionSceneData in missionSceneDatas)
                {
                    if (missionSceneData.mission != lastPlayed)
                    {
                        continue;
                    }

                    MetaProgressState.MissionCompletionData data =
                        MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.GetMissionCompletionData(missionSceneData.mission);
                    // Approximately ignores tiny float differences, so they do not trigger a
                    // replay.
                    if (!Mathf.Approximately(data.lastSeenRestorationProgress, data.GetRestorationProgress()))
                    {
                        StartCoroutine(PlayEffects(missionSceneData, null));
                    }
                    break;
                }

                // With no sequence running, the ocean, outlines, cursor and input are restored at
                // once instead of in a completion callback.
                MonoSingleton<PlanetController>.Instance.UpdateOceanImmediately();
                MonoSingleton<PlanetController>.Instance.UpdateSelectionOutlines();
                CameraController.SetDefaultCursorLockState();
                Cursor.visible = true;
                MonoSingleton<PlanetController>.Instance.Interactable = true;
                MonoSingleton<WorldMapSelectionHandler>.Instance.MissionInfoPopup.ClearAnimations();
                MonoSingleton<AchievementsHandler>.Instance.EvaluateConditionsOnMapLoad();
            }

            MonoSingleton<CampaignStateManager>.Instance.AutosaveCurrentGameState();
        }

        private void UpdateMissionBaseline(MissionSceneData missionSceneData, Mission lastPlayed)
        {
            // All three checks read the live profile state each time they are called.
            bool isUnlocked = missionSceneData.IsUnlocked();
            bool isCompleted = missionSceneData.IsCompleted();
            bool isInteractable = missionSceneData.IsInteractable();

            MonoSingleton<WorldMapSelectionHandler>.Instance.SetMissionInteractable(missionSceneData.mission, isInteractable);
            // The lock icon shows only on a mission the player can reach but has not unlocked. For
            // example, requirements met but not unlocked gives interactable and locked.
            MonoSingleton<WorldMapSelectionHandler>.Instance.SetMissionLocked(missionSceneData.mission, isInteractable && !isUnlocked);
            // A light beam marks an unlocked, uncompleted mission other than the last played one,
            // where the marker already sits.
            MonoSingleton<WorldMapSelectionHandler>.Instance.SetMissionLightBeam(missionSceneData.mission, missionSceneData.mission != lastPlayed && isUnlocked && !isCompleted);
            missionSceneData.worldMapMission.SetGreenery(GetTargetBlendForMission(missionSceneData.mission));
        }

        /// <summary>
        /// Passing Mission.None makes every region show live progress and excludes no mission from
        /// light beams. Reselecting the current mission refreshes its UI.
        /// </summary>
        public void DebugUpdateAll()
        {
            UpdateLastSeenValues();
            SetGlobalProgressToStoredValue();
            SetAllRegionProgressToStoredValues(Mission.None);
            foreach (MissionSceneData missionSceneData in missionSceneDatas)
            {
                UpdateMissionBaseline(missionSceneData, Mission.None);
            }
            MonoSingleton<PlanetController>.Instance.UpdateOceanImmediately();
            MonoSingleton<PlanetController>.Instance.UpdateSelectionOutlines();
            WorldMapMission worldMapMission = MonoSingleton<WorldMapSelectionHandler>.Instance.SelectedMission;
            if (worldMapMission != null)
            {
                worldMapMission.Select();
            }
        }

        /// <summary>
        /// Sets full greenery on the matching entries without changing the saved progress.
        /// </summary>
        public void DebugTurnMissionGreen(Mission mission)
        {
            foreach (MissionSceneData missionSceneData in missionSceneDatas)
            {
                if (missionSceneData.mission != mission)
                {
                    continue;
                }

                missionSceneData.worldMapMission.SetGreenery(1f);
            }
        }

        /// <summary>
        /// Copies current global, region and per-mission progress into the last-seen fields, so a
        /// later visit has nothing left to animate until progress changes again.
        /// </summary>
        private void UpdateLastSeenValues()
        {
            MetaProgressState metaProgressState = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState;
            metaProgressState.UpdateLastSeenGlobalProgress();
            
            foreach (Region region in MonoSingleton<WorldMapSelectionHandler>.Instance.GetRegions())
            {
                metaProgressState.UpdateLastSeenRegionProgress(region);
            }

            foreach (MissionSceneData missionSceneData in missionSceneDatas)
            {
                metaProgressState.UpdateLastSeenMissionProgress(missionSceneData.mission);
            }
        }

        private void PlayWinningSequence()
        {
            _isPlayingSequence = true;
            Mission lastPlayed = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.lastPlayedMission;
            // Mission.None means there is no next mission to travel to or unlock.
            Mission nextMission = MonoSingleton<CampaignStateManager>.Instance.GetNextMission(lastPlayed);
            MonoSingleton<PlanetController>.Instance.UpdateOceanImmediately();

            if (nextMission != Mission.None)
            {
                Vector3 nextZoomTarget = GetZoomFromMission(nextMission);
                // The airship turns toward the next mission before the zoom starts.
                worldMapAirship.SetFacing(nextZoomTarget);
            }

            foreach (MissionSceneData missionSceneData in missionSceneDatas)
            {
                UpdateMissionBaseline(missionSceneData, lastPlayed);
                if (missionSceneData.mission == lastPlayed)
                {
                    // Greenery on the mission just won is reset to 0, so PlayEffects can grow it
                    // toward its target blend.
                    missionSceneData.worldMapMission.SetGreenery(0f);
                }
                else if (nextMission != Mission.None && missionSceneData.mission == nextMission)
                {
                    // Overrides the baseline so the next mission looks locked and has no beam
                    // until UnlockReachedTarget reveals it.
                    MonoSingleton<WorldMapSelectionHandler>.Instance.SetMissionLocked(missionSceneData.mission, true);
                    MonoSingleton<WorldMapSelectionHandler>.Instance.SetMissionLightBeam(missionSceneData.mission, false);
                }
                
            }
            MonoSingleton<PlanetController>.Instance.UpdateOceanImmediately();

            // The selection handler, the canvases and the progress bar are hidden while the camera
            // zooms, and are brought back in the zoom's completion callback.
            MonoSingleton<WorldMapSelectionHandler>.Instance.gameObject.SetActive(false);
            MonoSingleton<PlanetController>.Instance.Interactable = false;
            Vector3 lastPlayedZoom = GetZoomFromMission(lastPlayed);


            mainCanvas.alpha = 0f;
            CanvasGroup mapInfoGroup = mapInfoCanvas.GetComponent<CanvasGroup>();
            mapInfoGroup.alpha = 0f;
            mapInfoGroup.gameObject.SetActive(false);
            MonoSingleton<CampaignProgressBar>.Instance.Show(false);
            // Zooms toward the last played mission, with false as the first argument. The callback
            // fades the UI back in over 0.5 and then starts the progress effects.
            MonoSingleton<PlanetEffects>.Instance.AnimateZoom(false, lastPlayedZoom, 8f, () => {
                GetMissionSceneData(lastPlayed);
                MonoSingleton<CampaignProgressBar>.Instance.Show(true);
                MonoSingleton<WorldMapSelectionHandler>.Instance.gameObject.SetActive(true);
                mainCanvas.DOFade(1f, 0.5f);
                MonoSingleton<CampaignProgressBar>.Instance.transform.SetScale(1f);
                MonoSingleton<CampaignProgressBar>.Instance.AnimateOpacity(1f, 0.5f);
                mapInfoGroup.gameObject.SetActive(true);
                mapInfoGroup.DOFade(1f, 0.5f);
                MissionSceneData missionSceneDataLastPlayed = GetMissionSceneData(lastPlayed);
                // If the last played mission has no scene data, no progress effects run and the
                // unlock step is not reached from here.
                if (missionSceneDataLastPlayed != null)
                {
                    PlayGlobalProgressEffects(missionSceneDataLastPlayed, () => {
                        MonoSingleton<AchievementsHandler>.Instance.EvaluateCompletedRestorationCondition(lastPlayed);
                        // With a next mission that has scene data, the marker travels there after
                        // a 0.1 delay before the unlock. Otherwise the unlock step runs at once
                        // and only restores input.
                        if (nextMission != Mission.None && GetMissionSceneData(nextMission) != null)
                        {
                            PlayUnlockSequence(nextMission, lastPlayed, 0.1f);
                        }
                        else
                        {
                            UnlockReachedTarget(Mission.None, lastPlayed);
                        }
                    });
                }
                MonoSingleton<PlanetController>.Instance.UpdateSelectionOutlines();
            });
        }

        public void PlayEndGameSequence()
        {
            InEndGameSequence = true;
            MonoSingleton<WorldMapSelectionHandler>.Instance.gameObject.SetActive(false);
            MonoSingleton<PlanetController>.Instance.Interactable = false;
            MonoSingleton<CampaignProgressBar>.Instance.Show(false);
            worldMapAirship.gameObject.SetActive(false);
            MonoSingleton<PlanetController>.Instance.UpdateOceanImmediately();
            
            _isPlayingSequence = true;
            // The end game uses CoastalCity as the last played mission, whatever the profile has
            // stored.
            Mission lastPlayed = Mission.CoastalCity;

            foreach (MissionSceneData missionSceneData in missionSceneDatas)
            {
                UpdateMissionBaseline(missionSceneData, lastPlayed);
                if (missionSceneData.mission == lastPlayed)
                {
                    missionSceneData.worldMapMission.SetGreenery(0f);
                }
            }
            directionMarker.gameObject.SetActive(false);
            // The rocket timeline runs alongside the city greenery callback scheduled below.
            PlayRocketSequence();
            
            MissionSceneData cityMissionSceneData = GetMissionSceneData(lastPlayed);
            // Greenery starts at 0. After 2.5 seconds it grows toward its target blend, with false
            // as the second argument, and the restoration achievement for the city is evaluated.
            cityMissionSceneData.worldMapMission.SetGreenery(0f);
            DOVirtual.DelayedCall(2.5f, () => {
                cityMissionSceneData.worldMapMission.SetGreenery(GetTargetBlendForMission(cityMissionSceneData.mission), false);
                MonoSingleton<AchievementsHandler>.Instance.EvaluateCompletedRestorationCondition(cityMissionSceneData.mission);
            });
        }

        private void PlayRocketSequence()
        {
            // Turns the planet at once to a fixed angle before the rocket appears.
            MonoSingleton<PlanetController>.Instance.RotateToAngleImmediate(new Vector3(0f, -129.735f, 0f));
            endSceneRocket.SetActive(true);
            // Timeline: wait 9 s, show the credits and a transparent skip button, restore the
            // cursor, wait 3 s, then fade the skip button in over 2 s. The button is fully visible
            // 14 s after the start.
            Sequence endSceneSequence = DOTween.Sequence();
            endSceneSequence.AppendInterval(9f);
            endSceneSequence.AppendCallback(() => {
                credits.gameObject.SetActive(true);
                skipCredits.gameObject.SetActive(true);
                skipCredits.alpha = 0f;
                CameraController.SetDefaultCursorLockState();
                Cursor.visible = true;
            });
            endSceneSequence.AppendInterval(3f);
            endSceneSequence.Append(skipCredits.DOFade(1f, 2f));
            endSceneSequence.Play();
        }

        public void SkipCredits()
        {
            // Turns screen-timeout suspension off, but only when a GameManager instance can be
            // found.
            if (BitCode.Singleton<GameManager>.TryGetInstance(out var gameManager))
            {
                gameManager.SuspendSystemScreenTimeout = false;
            }
            
            
            credits.gameObject.SetActive(false);
            PlayPostCreditsSequence();
        }
        
        /// <summary>
        /// Timeline: skip button fades out over 1 s and is hidden, banner fades in over 3 s, stays
        /// 8 s, fades out over 2 s, then 1 s of waiting. At 15 s the map is restored and progress
        /// effects play. At 17 s the airship and input come back and InEndGameSequence is cleared.
        /// </summary>
        public void PlayPostCreditsSequence()
        {
            planetReclaimedGroup.alpha = 0f;
            Sequence endSceneSequence = DOTween.Sequence();
            endSceneSequence.Append(skipCredits.DOFade(0f, 1f));
            endSceneSequence.AppendCallback(() => {
                skipCredits.gameObject.SetActive(false);
            });
            endSceneSequence.Append(planetReclaimedGroup.DOFade(1f, 3f));
            endSceneSequence.AppendInterval(8f);
            endSceneSequence.Append(planetReclaimedGroup.DOFade(0f, 2f));
            endSceneSequence.AppendInterval(1f);
            endSceneSequence.AppendCallback(() => {
                MonoSingleton<CampaignProgressBar>.Instance.Show(true);
                MonoSingleton<WorldMapSelectionHandler>.Instance.gameObject.SetActive(true);
                foreach (MissionSceneData missionSceneData in missionSceneDatas)
                {
                    // Mission.None means no mission is excluded from light beams here.
                    UpdateMissionBaseline(missionSceneData, Mission.None);
                }
                mainCanvas.DOFade(1f, 0.5f);
                MonoSingleton<CampaignProgressBar>.Instance.transform.SetScale(1f);
                // Uses the stored last played mission here, not the CoastalCity value used when
                // the sequence started.
                Mission lastPlayed = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.lastPlayedMission;

                MissionSceneData missionSceneDataLastPlayed = GetMissionSceneData(lastPlayed);
                if (missionSceneDataLastPlayed != null)
                {
                    // When WonLastLevel is false, the effects are skipped and the unlock step runs
                    // at once.
                    PlayGlobalProgressEffects(missionSceneDataLastPlayed, () => {
                        UnlockReachedTarget(Mission.None, lastPlayed);
                    });
                }
            });
            endSceneSequence.AppendInterval(2f);
            endSceneSequence.AppendCallback(() => {
                worldMapAirship.gameObject.SetActive(true);
                MonoSingleton<PlanetController>.Instance.Interactable = true;
                InEndGameSequence = false;
            });
            endSceneSequence.Play();
        }
        
        private void PlayUnlockSequence(Mission nextMission, Mission lastPlayed, float delay)
        {
            Vector3 target = GetZoomFromMission(nextMission);
            // The unlock runs only after the marker reaches the next mission's position.
            directionMarker.MoveTo(target, delay, () => {
                UnlockReachedTarget(nextMission, lastPlayed);
            });
        }

        /// <summary>
        /// Final step of every sequence. It restores cursor and input, writes last-seen values so
        /// the next visit does not animate the same gain again, reveals the next mission if there
        /// is one, and clears WonLastLevel.
        /// </summary>
        private void UnlockReachedTarget(Mission nextMission, Mission lastPlayed)
        {
            CameraController.SetDefaultCursorLockState();
            Cursor.visible = true;
            MonoSingleton<PlanetController>.Instance.Interactable = true;
            _isPlayingSequence = false;
            UpdateLastSeenValues();

            if (nextMission != Mission.None)
            {
                MonoSingleton<WorldMapSelectionHandler>.Instance.SetMissionInteractable(nextMission, true);
                MonoSingleton<WorldMapSelectionHandler>.Instance.SetMissionLocked(nextMission, false);
                MonoSingleton<WorldMapSelectionHandler>.Instance.SetMissionLightBeam(nextMission, true);
            }

            WonLastLevel = false;
        }

        /// <summary>
        /// Takes a fraction and shows a floored whole percent, with the percent sign at 60% size.
        /// For example, 0.457 becomes "45%". When IsTurkish is true, the sign comes before the
        /// number.
        /// </summary>
        private void SetProgressText(float value)
        {
            if (!MonoSingleton<StringsController>.Instance.IsTurkish)
            {
                globalProgressText.text = Mathf.FloorToInt(value * 100f).ToString() + "<size=60%>%</size>";
            }
            else
            {
                globalProgressText.text = "<size=60%>%</size>" + Mathf.FloorToInt(value * 100f).ToString();
            }
        }

        private void SetGlobalProgressToStoredValue()
        {
            float storedValue = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.lastSeenGlobalProgress;
            // NaN and negative values become 0, and values above 2 become 2. For example, 2.3
            // shows as "200%".
            if (float.IsNaN(storedValue) || storedValue < 0f)
            {
                storedValue = 0f;
            }
            else if (storedValue > 2f)
            {
                storedValue = 2f;
            }
            MonoSingleton<CampaignProgressBar>.Instance.SetProgress(storedValue);
            SetProgressText(storedValue);
        }

        private void SetAllRegionProgressToStoredValues(Mission lastPlayed)
        {
            MissionSceneData missionSceneDataLastPlayed = GetMissionSceneData(lastPlayed);
            // If the mission has no scene data, including Mission.None, lastPlayedRegion is
            // Region.None.
            Region lastPlayedRegion = missionSceneDataLastPlayed == null ? Region.None : missionSceneDataLastPlayed.worldMapMission.MissionData.Region;
            foreach (Region region in MonoSingleton<WorldMapSelectionHandler>.Instance.GetRegions())
            {
                SetRegionProgress(region, region == lastPlayedRegion);
            }
        }

        private void SetRegionProgress(Region region, bool useLastSeen)
        {
            MetaProgressState metaProgressState = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState;
            // The fraction is floored to a whole percent. For example, 0.629 becomes 62.
            float val = useLastSeen ? metaProgressState.GetLastSeenRegionProgress(region) : metaProgressState.GetRegionRestorationProgress(region);
            MonoSingleton<WorldMapSelectionHandler>.Instance.GetLabelForRegion(region).SetValue(Mathf.FloorToInt(val * 100f));
        }

        /// <summary>
        /// Takes the first run of digits in the label as the start value and caps the end at 100.
        /// Each frame it sets floor(Lerp(start, end, elapsed / timeUp)), capped at end, and finally
        /// sets end exactly. For example, with start 40, end 70 and timeUp 2, it shows 55 after 1
        /// s.
        /// </summary>
        IEnumerator CountUp(RegionProgressLabel label, int end, float timeUp)
        {
            int cur = int.Parse(Regex.Match(label.TextLabel.text, @"\d+").Value);
            int start = cur;
            float dT = 0f;
            end = Mathf.Min(end, 100);
            while (dT < timeUp)
            {
                dT += Time.deltaTime;
                cur = Mathf.FloorToInt(Mathf.Lerp(start, end, dT / timeUp));
                cur = Mathf.Min(cur, end);
                label.SetValue(cur);
                yield return null;
            }

            label.SetValue(end);
        }

        IEnumerator CountUp(TextMeshProUGUI text, int end, float timeUp)
        {
            // Tags are stripped before matching, so the 60 inside "<size=60%>" is not read as the
            // number. For example, "<size=60%>%</size>45" becomes "%45", which gives 45.
            int cur = int.Parse(Regex.Match(Regex.Replace(text.text, "<[^>]*>", string.Empty), @"\d+").Value);
            int start = cur;
            float dT = 0f;
            end = Mathf.Min(end, 100);
            while (dT < timeUp)
            {
                dT += Time.deltaTime;
                cur = Mathf.FloorToInt(Mathf.Lerp(start, end, dT / timeUp));
                cur = Mathf.Min(cur, end);
                // The number is written in the same order as SetProgressText, so the next parse of
                // the text still finds it.
                if (!MonoSingleton<StringsController>.Instance.IsTurkish)
                {
                    text.text = cur + "<size=60%>%</size>";
                }
                else
                {
                    text.text = "<size=60%>%</size>" + cur;
                }
                yield return null;
            }

            if (!MonoSingleton<StringsController>.Instance.IsTurkish)
            {
                text.text = end + "<size=60%>%</size>";
            }
            else
            {
                text.text = "<size=60%>%</size>" + end;
            }
        }

        /// <summary>
        /// Linear scan that returns the first entry for the mission, or null when there is none.
        /// </summary>
        private MissionSceneData GetMissionSceneData(Mission mission)
        {
            foreach (MissionSceneData missionSceneData in missionSceneDatas)
            {
                if (missionSceneData.mission == mission)
                {
                    return missionSceneData;
                }
            }

            return null;
        }
        
        private void PlayGlobalProgressEffects(MissionSceneData missionSceneData, Action onCompleteCallback)
        {
            // When WonLastLevel is true but no mission is recorded as last completed, nothing
            // plays and the callback is not invoked.
            if (WonLastLevel)
            {
                if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.lastCompletedMission == Mission.None)
                {
                    return;
                }
                
                StartCoroutine(PlayEffects(missionSceneData, onCompleteCallback));
            }
            else
            {
                onCompleteCallback?.Invoke();
            }
        }

        IEnumerator PlayEffects(MissionSceneData missionSceneData, Action onCompleteCallback)
        {
            // Greenery starts growing toward its target blend first. The false argument matches
            // the other animated calls.
            missionSceneData.worldMapMission.SetGreenery(GetTargetBlendForMission(missionSceneData.mission), false);

            yield return new WaitForSeconds(2f);

            Region region = missionSceneData.worldMapMission.MissionData.Region;
            RegionProgressLabel regionProgressLabel = MonoSingleton<WorldMapSelectionHandler>.Instance.GetLabelForRegion(region);
            // diff holds the region's current restoration progress, which becomes the target of
            // the count-up.
            float diff = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.GetRegionRestorationProgress(region);
            // Resources fly from the marker to the region label while the label counts up over 2
            // s.
            MonoSingleton<ResourceTornadoHandler>.Instance.SendResourcesFromAtoBLots(directionMarker.transform.position, regionProgressLabel.GetScreenProjectedPosition(12), 0);
            StartCoroutine(CountUp(regionProgressLabel, Mathf.FloorToInt(diff * 100f), 2f));

            yield return new WaitForSeconds(2f);

            // Then resources fly from the region label to the progress bar while the global text
            // counts up.
            MonoSingleton<ResourceTornadoHandler>.Instance.SendResourcesFromAtoBLots(regionProgressLabel.GetScreenProjectedPosition(12), MonoSingleton<CampaignProgressBar>.Instance.CurrentTargetWorldPosition, 0);
            float globalProgress = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.GetGlobalRestorationProgress();
            StartCoroutine(CountUp(globalProgressText, Mathf.FloorToInt(globalProgress * 100f), 2f));

            yield return new WaitForSeconds(0.5f);
            // The bar, sound and achievement update 0.5 s into the global count-up. The callback
            // runs 2 s later, 6.5 s after the effects start.
            MonoSingleton<CampaignProgressBar>.Instance.SetProgress(globalProgress);
            ScriptableObjectSingleton<AudioHolder>.Instance.plantsGrow.Play();
            MonoSingleton<AchievementsHandler>.Instance.EvaluateGlobalProgressCondition(globalProgress);

            yield return new WaitForSeconds(2f);

            onCompleteCallback?.Invoke();
        }


        /// <summary>
        /// Places a new text instance at pos, formats the string found under key with the localized
        /// name stored under "Mission.{mission}.Name", and returns the instance.
        /// </summary>
        TextMeshPro SpawnProgressTextPrefab(Vector3 pos, string key, Mission mission)
        {
            var progressText = Instantiate(progressTextPrefab, pos, Quaternion.identity);

            var format = MonoSingleton<StringsController>.Instance.GetStringOrDefault(key, false);
            var missionString = MonoSingleton<StringsController>.Instance.GetStringOrDefault($"Mission.{mission}.Name", false);

            string result = string.Format(format, missionString);
            progressText.text = result;
            return progressText;
        }

        public void MoveAirshipTo(Mission mission)
        {
            // Uses the same mission position as the marker and the camera zoom.
            Vector3 target = GetZoomFromMission(mission);
            worldMapAirship.MoveTo(target);
        }

        TextMeshPro SpawnProgressTextPrefab(string key, int val, int outOf)
        {
            // The instance is placed at the screen-space point of the direction marker, and the
            // format receives "val/outOf", for example "3/5".
            var progressText = Instantiate(progressTextPrefab, cam.WorldToScreenPoint(directionMarker.transform.position),
                Quaternion.identity);
            var format = MonoSingleton<StringsController>.Instance.GetStringOrDefault(key, false);
            string result = string.Format(format, $"{val}/{outOf}");
            progressText.text = result;
            return progressText;
        }

        public void PressPlayButton()
        {
            MissionData mission = MonoSingleton<WorldMapSelectionHandler>.Instance.SelectedMission.MissionData;
            MissionSceneData missionSceneData = GetMissionSceneData(mission.mission);
            // A mission that is not unlocked or completed does not start.
            if (!missionSceneData.IsUnlocked())
            {
                return;
            }
            mainCanvas.DOFade(0f, 1f);
            MonoSingleton<WorldMapSelectionHandler>.Instance.showLabels = false;
            MonoSingleton<PlanetController>.Instance.Interactable = false;
            // After the zoom in, the loader starts the selected mission as a new level in the
            // in-progress campaign with no saved game state.
            MonoSingleton<PlanetEffects>.Instance.AnimateZoom(true, GetZoomFromMission(mission.mission), 5f, () => {
                MonoSingleton<LoadingScreenManager>.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData
                {
                    LoadOperation = LoadingScreenManager.LoadOperation.LoadInProgressCampaign,
                    PlayerProfileState = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState,
                    NewMissionToStart = mission.mission,
                    IsStartingNewLevel = true,
                    GameState = null,
                });
            });
        }

        private Vector3 GetZoomFromMission(Mission mission)
        {
            // The selection handler supplies one position per mission, which is used for the
            // marker, the airship and the zoom.
            return MonoSingleton<WorldMapSelectionHandler>.Instance.GetMissionPosition(mission);
        }

        private float GetTargetBlendForMission(Mission mission)
        {
            MetaProgressState.MissionCompletionData data = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.GetMissionCompletionData(mission);
            // An incomplete mission gets blend 0. A complete one gets 1 when restoration is at
            // least 0.999999, which absorbs float error, and 0.5 otherwise. For example, 0.8 gives
            // 0.5.
            if (!data.MissionComplete)
            {
                return 0f;
            }

            if (data.GetRestorationProgress() >= 0.999999f)
            {
                return 1f;
            }

            return 0.5f;
        }

        private void InitSingletons()
        {
            _ = MonoSingleton<PauseMenu>.Instance;
            _ = MonoSingleton<ResourceTornadoHandler>.Instance;
            _ = MonoSingleton<CampaignProgressBar>.Instance;
            _ = MonoSingleton<WorldMapSelectionHandler>.Instance;
        }

        /// <summary>
        /// Pairs a mission with its world-map object. Its queries read the live profile each time,
        /// so results follow any unlock made in between.
        /// </summary>
        public class MissionSceneData
        {
            public Mission mission;
            public WorldMapMission worldMapMission;

            public bool IsCompleted()
            {
                return MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.completedMissions.Contains(mission);
            }
            
            public bool IsUnlocked()
            {
                MetaProgressState metaProgressState = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState;
                // A completed mission counts as unlocked even if it is not in unlockedMissions.
                return metaProgressState.unlockedMissions.Contains(mission) || metaProgressState.completedMissions.Contains(mission);
            }

            public bool IsInteractable()
            {
                MetaProgressState metaProgressState = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState;

                // Interactable only when every requirement is unlocked or completed. A mission
                // with no requirements is interactable.
                foreach (Mission requirement in MonoSingleton<CampaignStateManager>.Instance.campaignData.GetMissionRequirements(mission))
                {
                    if (!metaProgressState.unlockedMissions.Contains(requirement) && !metaProgressState.completedMissions.Contains(requirement))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
