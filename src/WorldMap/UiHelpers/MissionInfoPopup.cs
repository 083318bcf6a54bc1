/*
 * Fills in and shows the world-map popup for one mission, using the player's progress from the
 * campaign state. If the mission is locked, Populate shows a requirements view with a button for
 * each unfinished prerequisite. If it is unlocked, it shows progress counts for biomes, animals
 * and climate. Either way it then rebuilds the biome and animal icons and sets the climate fill
 * bar. When unlock animation is on, the ticks, sounds and bar fill are scheduled as DOTween tweens
 * with staggered delays. Each tween uses this component as its id, so Show and Hide can kill them
 * all at once.
 */
using System.Linq;
using DG.Tweening;
using Controller;
using Data;
using Model;
using Model.State;
using Extensions;
using SoundManager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.UiHelpers;
using static Framework.TransformExtensions;
using Button = UnityEngine.UI.Button;

namespace WorldMap.UiHelpers
{
    public class MissionInfoPopup : MonoBehaviour
    {
        [SerializeField] private Image regionIcon;
        [SerializeField] private GameObject unlockRequirementsPanel;
        [SerializeField] private GameObject biomePanel;
        [SerializeField] private GameObject animalPanel;
        [SerializeField] private GameObject climatePanel;
        [SerializeField] private Transform biomeParent;
        [SerializeField] private Transform animalParent;
        [SerializeField] private GameObject animalPortraitPrefab;
        [SerializeField] private Image climateFill;
        [SerializeField] private Button mainButton;
        [SerializeField] private Button seedButton;
        [SerializeField] private StringLookup missionTitleStringLookup;
        [SerializeField] private StringLookup regionTitleStringLookup;
        [SerializeField] private StringLookup unlockRequirementsStringLookup;
        [SerializeField] private StringLookup biomeStringLookup;
        [SerializeField] private StringLookup animalLabelStringLookup;
        [SerializeField] private StringLookup climateLabelStringLookup;
        [SerializeField] private StringLookup mainButtonStringLookup;
        [SerializeField] private GameObject tickIconPrefab;
        private bool refereshOnOpen = true;

        [SerializeField] private Color buttonOrangeColour;
        [SerializeField] private Color buttonGreyColour;

        [SerializeField] private Transform unlockMissionButtons;
        [SerializeField] private UnlockMissionButton unlockMissionButtonPrefab;

        private UiPrefabObjectsHolder _uiPrefabObjectsHolder;
        private AnimalsPrefabHolder _animalsPrefabHolder;
        private MissionConfig _missionConfig;
        private AudioHolder _audioHolder;
        private Global.CampaignStateManager _campaignStateManager;
        private StringsController _stringsController;
        /// <summary>
        /// Set true only in Start and cleared at the end of every Populate, so only the first
        /// Populate after Start can animate. Later openings show progress instantly.
        /// </summary>
        private bool _animateUnlocks;

        private void Start()
        {
            // Hide also resets the selection handler's flags, so the map starts with labels shown
            // and no info open.
            Hide();
            // Populate reads these cached singletons, so it depends on Start having run first.
            _uiPrefabObjectsHolder = UiPrefabObjectsHolder.Instance;
            _animalsPrefabHolder = AnimalsPrefabHolder.Instance;
            _missionConfig = MissionConfig.Instance;
            _audioHolder = AudioHolder.Instance;
            _campaignStateManager = Global.CampaignStateManager.Instance;
            _stringsController = StringsController.Instance;
            _animateUnlocks = true;
            
            _stringsController.RefreshFonts();
        }

        public void ClearAnimations()
        {
            _animateUnlocks = false;
        }

        private void Populate(MissionData missionData)
        {
            // update based on progress
            var mission = missionData.mission;
            var state = _campaignStateManager.PlayerProfileState.metaProgressState;
            var missionCompletionData = state.GetMissionCompletionData(mission, true);
            var missionUnlocked = state.unlockedMissions.Contains(mission);

            missionTitleStringLookup.UpdateKeyAndRefresh($"Mission.{mission.ToString()}.Name");
            regionTitleStringLookup.UpdateKeyAndRefresh($"Region.{missionData.Region.ToString()}.Name");
            regionIcon.sprite = missionData.missionIcon;
            // Old requirement buttons are removed on every open, so an unlocked mission, which
            // skips the loop below, shows none.
            unlockMissionButtons.DestroyChildren();

            if (!missionUnlocked)
            {
                unlockRequirementsPanel.SetActive(true);
                biomePanel.SetActive(false);
                animalPanel.SetActive(false);
                climatePanel.SetActive(false);

                unlockRequirementsStringLookup.UpdateKeyAndRefresh($"Ui.Basics.UnlockRequirements");

                var requirements = _campaignStateManager.campaignData.GetMissionRequirements(mission);
                
                // Only prerequisites that are not yet completed get a button. If all are met, the
                // list stays empty even though the mission is locked.
                foreach (var req in requirements)
                {
                    if(state.completedMissions.Contains(req))
                    {
                        continue;
                    }

                    Instantiate(unlockMissionButtonPrefab, unlockMissionButtons).Populate(req);
                }
            }
            else
            {
                unlockRequirementsPanel.SetActive(false);
                biomePanel.SetActive(true);
                animalPanel.SetActive(true);
                climatePanel.SetActive(true);

                // Counts go in as a preformatted suffix, so 2 completed biomes out of 5 gives
                // (2/5).
                biomeStringLookup.UpdateKeyWithFormattedString("Ui.WorldMap.BiomesRestored", $"({missionCompletionData.biomesCompleted.Count}/{missionCompletionData.biomesAll.Count})");
                animalLabelStringLookup.UpdateKeyWithFormattedString("Ui.WorldMap.AnimalsIdealHappy", $"({missionCompletionData.animalsIdealHappy.Count}/{missionCompletionData.animalsAll.Count})");
                climateLabelStringLookup.UpdateKeyWithFormattedString("Ui.WorldMap.ClimateThresholdsAchieved", $"({missionCompletionData.climateCompleted.Count}/{missionCompletionData.climateAll.Count})");
            }

            // The label, interactivity and colour of the main button all follow the unlocked flag,
            // so a locked mission shows a grey, disabled Locked button.
            mainButtonStringLookup.UpdateKeyAndRefresh(missionUnlocked ? $"Ui.Basics.Play" : $"Ui.Basics.Locked");
            mainButton.interactable = missionUnlocked;
            mainButton.GetComponent<Image>().color = missionUnlocked ? buttonOrangeColour : buttonGreyColour;

            seedButton.gameObject.SetActive(missionUnlocked);

            // biomes
            biomeParent.DestroyChildren();
            // delay is one running schedule shared by biomes, animals and climate. Each completed
            // biome or animal adds 0.25 seconds and each section gap adds 0.5. With 2 done biomes
            // and 1 happy animal: ticks at 1.5 and 1.75, the animal at 2.5, and the bar fill at
            // 3.25.
            var delay = 1.5f;
            var biomesInserted = 0;
            foreach (var biome in missionData.tier2Types)
            {
                var uiPrefab = _uiPrefabObjectsHolder.GetObjectForType(biome);
                // A biome with no UI prefab is logged and skipped, and it moves neither the delay
                // nor the sound count.
                if (uiPrefab != null)
                {
                    var biomeObj = Instantiate(uiPrefab, biomeParent);
                    if (missionCompletionData.biomesCompleted.Contains(biome))
                    {
                        if (_animateUnlocks)
                        {
                            // Copied into a local so each closure keeps its own index. The pitch
                            // rises by 0.2 per tick: 1.0, 1.2, 1.4.
                            var soundsPlayed = biomesInserted;
                            Sequence s = DOTween.Sequence();
                            // The id lets DOTween.Kill(this) in Show or Hide cancel ticks that
                            // have not fired yet.
                            s.SetId(this);
                            s.AppendInterval(delay);
                            s.AppendCallback(() =>
                            {
                                Instantiate(tickIconPrefab, biomeObj.transform);
                                _audioHolder.wmBiomeComplete.Play().PitchMultiplier = 1f + (soundsPlayed * .2f);
                            });
                        }
                        else
                        {
                            // Without animation the tick is added at once, but the delay still
                            // grows, though nothing reads it.
                            Instantiate(tickIconPrefab, biomeObj.transform);
                        }
                        delay += 0.25f;
                        biomesInserted++;
                    }
                }
                else
                {
                    Debug.LogError($"We haven't set up UI assets for {biome}.");
                }
            }

            // animals
            delay += 0.5f;
            animalParent.DestroyChildren();
            var animalsInserted = 0;
            foreach (var animalKvp in missionData.animalsPresent)
            {
                // Animals with a count of zero or less get no portrait.
                if (animalKvp.Value > 0)
                {
                    var animalType = animalKvp.Key;

                    var iconHolder = Instantiate(animalPortraitPrefab, animalParent);
                    var iconHover = iconHolder.GetComponent<IconHover>();
                    var animalSeen = missionCompletionData.animalsSeen.Contains(animalType);
                    // Animals the player has not seen show the shared undiscovered name, and the
                    // icon lookup is told whether the animal was seen.
                    iconHover.nameKey = animalSeen ? $"Animal.{animalType.ToString()}.Name" : $"Animal.Undiscovered.Name";
                    // note may be null if this animal is to be implemetned at a later date
                    iconHolder.transform.GetChild(0).GetComponent<Image>().sprite = _animalsPrefabHolder.GetAnimalIcon(animalType, animalSeen);

                    if (missionCompletionData.animalsIdealHappy.Contains(animalType))
                    {
                        if (_animateUnlocks)
                        {
                            // Animal ticks count pitch separately from biomes, so the first animal
                            // starts again at pitch 1.0.
                            var soundsPlayed = animalsInserted;
                            Sequence s = DOTween.Sequence();
                            s.SetId(this);
                            s.AppendInterval(delay);
                            s.AppendCallback(() =>
                            {
                                Instantiate(tickIconPrefab, iconHolder.transform);
                                _audioHolder.wmAnimalComplete.Play().PitchMultiplier = 1f + (soundsPlayed * .2f);
                            });
                        }
                        else
                        {
                            Instantiate(tickIconPrefab, iconHolder.transform);
                        }
                        animalsInserted++;
                        delay += 0.25f;
                    }
                }
            }

            // climate
            delay += 0.5f; // a little longer wait before adding this one
            // The counts are cast to float before dividing, so 1 of 4 thresholds gives 0.25.
            var climateProgress = (float)missionCompletionData.climateCompleted.Count / missionCompletionData.climateAll.Count;
            if (_animateUnlocks)
            {
                // The bar is reset to empty so the fill starts from zero, and the fill sound plays
                // when the delayed tween actually begins.
                climateFill.fillAmount = 0;
                climateFill.DOFillAmount(climateProgress, 1f).SetId(this).SetDelay(delay)
                    .OnStart(() => _audioHolder.wmBarFill.Play());
            }
            else
            {
                climateFill.fillAmount = climateProgress;
            }

            _animateUnlocks = false;
        }

        public void Show(MissionData missionData)
        {
            // Animation is kept only when reopening the last played mission; any other mission's
            // popup shows its state without ticks.
            if (missionData.mission != Global.CampaignStateManager.Instance.PlayerProfileState.metaProgressState.lastPlayedMission)
            {
                _animateUnlocks = false;
            }

            // Killing first stops queued ticks from a previous open from firing after Populate
            // destroys and rebuilds the icons.
            DOTween.Kill(this);
            Populate(missionData);
            gameObject.SetActive(true);
            transform.localScale = Vector3.one * .1f;
            transform.DOScale(Vector3.one, 0.15f).SetId(this).SetEase(Ease.OutExpo);

            // Tells the selection handler that a popup is open and hides the map labels; Hide sets
            // both back.
            WorldMapSelectionHandler.Instance.InfoIsShowing = true;
            WorldMapSelectionHandler.Instance.showLabels = false;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            WorldMapSelectionHandler.Instance.InfoIsShowing = false;
            WorldMapSelectionHandler.Instance.showLabels = true;
            // Stops any pending tick, sound or fill tween so none fire while the popup is hidden.
            DOTween.Kill(this);
        }
    }
}
