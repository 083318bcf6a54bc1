/*
 * Drives the lock overlay on a building button. The overlay stays hidden until a show condition
 * completes, then shows a progress ring toward an unlock condition, then plays an unlock animation
 * and destroys itself. Init picks the starting state from the building data. Update polls the
 * conditions every frame and advances the state through Reveal and then Unlock, which starts the
 * animated DestroyBlocker sequence. The static _isSomethingUnlocking is shared by every blocker:
 * it is set when an animation starts and cleared when Flash's fade ends, and while it is set
 * Unlock returns early and Update retries on a later frame.
 */
using System;
using DG.Tweening;
using Framework;
using Model;
using Model.State;
using TMPro;
using Utils;
using Data;
using Data.BuildingButtonUnlockConditions;
using DG.Tweening.Core;
using Global;
using Controller;
using Lib.Debug;
using DebugUtils = Lib.Debug.DebugUtils;
using SoundManager;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using Vector3 = UnityEngine.Vector3;
using Type = Model.Type;
using View.Handlers;
using View.Handlers.Selection;
using View.UiHelpers;

namespace View.Buildings
{
    public class BuildingButtonUnlockConditionBlocker : TouchablePopUp
    {
        #region Behavior
        /// <summary>
        /// Rate fed to the sine waves in Shake; the Y wave uses 0.7126 times this rate, so the two
        /// axes drift out of phase.
        /// </summary>
        public float ShakeFrequency = 10f;
        [SerializeField] CanvasGroup blocker;
        [SerializeField] Image progressFill;
        [SerializeField] Image progressFillProjection;
        /// <summary>
        /// Keeps values saved under the old name fillBackground; Reveal spawns its divider ticks
        /// under this image.
        /// </summary>
        [FormerlySerializedAs("fillBackground")] [SerializeField] Image dividersParent;
        [SerializeField] Image icon;
        [SerializeField] Image unlockFill;
        [SerializeField] Image parentImage;
        [SerializeField] RectTransform particleParent;
        [SerializeField] ParticleSystem unlockParticles;
        [SerializeField] CanvasGroup unlockFadeImage;
        [SerializeField] GameObject unlockParent;
        [SerializeField] Image undiscoveredImage;
        [SerializeField] CanvasGroup flash;
        [SerializeField] TextMeshProUGUI progressText;
        [SerializeField] Image divider;
        [SerializeField] EffectSoundBank unlockSound;
        /// <summary>
        /// Both conditions come from the building data in Init, and either may be null.
        /// </summary>
        [NonSerialized] private BuildingButtonUnlockCondition _unlockCondition;
        [NonSerialized] private BuildingButtonUnlockCondition _showCondition;
        [SerializeField] public UnlockState unlockState = UnlockState.None;
        /// <summary>
        /// While true, Update sets the fill and then returns, which skips the text, the unlock
        /// test, Shake, particle following and the difficulty check.
        /// </summary>
        bool _projectingProgress;
        private Type _willUnlock;
        /// <summary>
        /// A value of -1 means unlock progress has not yet reached 1. Update stores Time.time on
        /// the first frame it does, which starts a 5-second fallback that unlocks even if the
        /// animated fill is still catching up.
        /// </summary>
        private float _startedUnlockingAt = -1f;
        /// <summary>
        /// Multiplier on Shake's offset; DestroyBlocker tweens it up to 3 and back to 0.
        /// </summary>
        public float _shakeStrength;

        public BuildingButtonUnlockCondition UnlockCondition => _unlockCondition;
        public BuildingButtonUnlockCondition ShowCondition => _showCondition;

        private RectTransform _rectTransform;

        /// <summary>
        /// Shared by every blocker, so at most one unlock animation is started at a time.
        /// </summary>
        private static bool _isSomethingUnlocking;

        /// <summary>
        /// Level time recorded by Init; Update makes a reveal instant if it comes within 1 second
        /// of this.
        /// </summary>
        private float _timeSinceLoad = 0;
        #endregion
        #region Init

        public void Init(Data.BuildingData buildingData)
        {
            // Every Init clears the shared flag for all blockers, including one whose animation
            // may still be running.
            _isSomethingUnlocking = false;
            _unlockCondition = buildingData.GetUnlockCondition();
            _showCondition = buildingData.GetShowCondition();
            _willUnlock = buildingData.buildingType;
            _rectTransform = GetComponent<RectTransform>();
            
            // A show condition takes priority. Otherwise an unlock condition is revealed
            // instantly, and with no conditions at all the blocker is marked Unlocked and
            // destroyed at once. After Init the state is never None.
            if (_showCondition != null)
            {
                unlockState = UnlockState.WorkingOnShow;
                undiscoveredImage.gameObject.SetActive(true);
                unlockParent.gameObject.SetActive(false);
                progressFill.fillAmount = 0;
            }
            else if (_unlockCondition != null)
            {
                Reveal(true);
            }
            else
            {
                unlockState = UnlockState.Unlocked;
                DestroyBlocker(true);
            }
            
            _timeSinceLoad = Time.timeSinceLevelLoad;

        }
        #endregion


        #region Calc Results
        /// <summary>
        /// Fills the preview image with progress computed against projectedState instead of the
        /// live state. The fill is only updated in WorkingOnUnlock, so in other states the image is
        /// shown with its previous fill.
        /// </summary>
        public void ProjectProgress(GameState projectedState)
        {
            _projectingProgress = true;
            progressFillProjection.gameObject.SetActive(true);
            if (unlockState == UnlockState.WorkingOnUnlock)
            {
                progressFillProjection.fillAmount = _unlockCondition.GetProgress(projectedState);
            }
        }

        public void StopProjectingProgress()
        {
            _projectingProgress = false;
            progressFillProjection.gameObject.SetActive(false);
        }

        #endregion
        #region Update
        protected void Update()
        {
            if (unlockState == UnlockState.WorkingOnShow && _showCondition != null)
            {
                var progress = _showCondition.GetProgress();
                
                if(_projectingProgress)
                    return;
                // Reveals when the show condition completes, when the debug flag forces unlocks,
                // or when the profile already lists this building as unlocked.
                if (progress >= 1f || DebugUtils.ForceUnlockAllBuildings || MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.unlockedBuildings.Contains(_willUnlock))
                {
                    // For example, Init at 3.0 s and completion at 3.8 s gives 0.8 ≤ 1, so the
                    // reveal is instant and skips the fade-in.
                    bool reveal_instant = Time.timeSinceLevelLoad - _timeSinceLoad <= 1;
                    Reveal(reveal_instant);
                }
            }

            // A building with a show condition only unlocks once revealed; Reveal's Unlock waits while
            // another blocker is mid-animation, so it is retried here.
            if (unlockState == UnlockState.WorkingOnUnlock && _unlockCondition == null)
            {
                Unlock();
            }

            if (unlockState == UnlockState.WorkingOnUnlock && _unlockCondition != null)
            {
                var progress = _unlockCondition.GetProgress();
                print($"{progress} {Time.time - _startedUnlockingAt > 5f}");
                // Only the first frame at full progress is recorded, so the 5-second window is
                // never restarted.
                if (progress >= 1f &&
                    _startedUnlockingAt < 0)
                {
                    _startedUnlockingAt = Time.time;
                }

                // The fill jumps straight to progress when fewer than 10 units are required (the
                // divider case), while projecting, or when progress is not more than 0.0001 above
                // the fill, which includes drops. Otherwise it eases toward progress by a
                // deltaTime fraction: fill 0.2, progress 0.6 and deltaTime 0.016 give 0.2 + 0.4 ×
                // 0.016 = 0.2064.
                progressFill.fillAmount = _unlockCondition.GetProgressRequired() < 10 || _projectingProgress || progress - progressFill.fillAmount < 0.0001f ? progress : Mathf.Lerp(progressFill.fillAmount, progress, Time.deltaTime);
                
                if(_projectingProgress)
                    return;
                
                if (_unlockCondition.AppendPercentage())
                {
                    // Turkish writes the percent sign before the number.
                    if (!MonoSingleton<StringsController>.Instance.IsTurkish)
                    {
                        progressText.text = $"<color=green>{_unlockCondition.GetProgressRequired()}%</color>";
                    }
                    else
                    {
                        progressText.text = $"<color=green>%{_unlockCondition.GetProgressRequired()}</color>";
                    }
                }
                else if (_unlockCondition is RecycleBuildingsUnlockCondition)
                {
                    progressText.text = $"<color=green>{_unlockCondition.GetProgressRemaining()}</color>";
                }
                else
                {
                    // The remaining count is derived from the displayed fill, not the raw
                    // progress: 40 required at fill 0.25 gives Lerp(40, 0, 0.25) = 30.
                    int textToShow = Mathf.RoundToInt(Mathf.Lerp(_unlockCondition.GetProgressRequired(), 0, progressFill.fillAmount));
                    progressText.text = $"<color=green>{textToShow}</color>";
                }
                
                bool isUnlocked = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.unlockedBuildings.Contains(_willUnlock);
                bool reUnlockEveryLevel = _unlockCondition.haveToReUnlockEveryLevel;
                // Unlocks when the fill is full, when the debug flag is set, when 5 seconds have
                // passed since progress first reached 1, or when the profile already holds the
                // building and it need not be re-unlocked each level.
                if (progressFill.fillAmount >= 1f || DebugUtils.ForceUnlockAllBuildings || ((_startedUnlockingAt > 0 && ((Time.time - _startedUnlockingAt) > 5)) || isUnlocked && !reUnlockEveryLevel ))
                {
                    Unlock();
                }
            }

            Shake();
            // The particles are reparented away during the unlock animation, so they are moved
            // back onto this object every frame.
            particleParent.transform.position = transform.position;
            bool buildingUnlocks =
                MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableBuildingUnlocks;
            // If the difficulty turns building unlocks off, the blocker is removed at once. A
            // condition with haveToReUnlockEveryLevel keeps it, and this check then repeats every
            // frame.
            if (!buildingUnlocks)
            {
                DestroyBlocker(true);
            }
        }

        /// <summary>
        /// Sets both components of the anchored position to sine waves of time and scales them by
        /// _shakeStrength, so a strength of 0 holds the button at its anchor.
        /// </summary>
        void Shake()
        {
            _rectTransform.anchoredPosition = _rectTransform.anchoredPosition
                .WithX(Mathf.Sin(Time.time * ShakeFrequency))
                .WithY(Mathf.Sin(Time.time * ShakeFrequency * 0.7126f)) * _shakeStrength;
        }
        #endregion

        #region State Transitions
        /// <summary>
        /// Returns early in WorkingOnUnlock or Unlocked, so repeated calls from Update do nothing.
        /// The state changes before the null check so that Unlock's guard accepts the call.
        /// </summary>
        void Reveal(bool instant)
        {
            if (unlockState == UnlockState.WorkingOnUnlock || unlockState == UnlockState.Unlocked)
            {
                return;
            }

            unlockState = UnlockState.WorkingOnUnlock;
            undiscoveredImage.gameObject.SetActive(false);
            if (_unlockCondition == null)
            {
                Unlock();
                return;
            }
            unlockParent.gameObject.SetActive(true);
            progressFillProjection.gameObject.SetActive(false);

            // Set up the icon, do we use a prefab's sprite or a default lock empty lock icon?            
            if (_unlockCondition.type != Type.None)
            {
                icon.sprite = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetSpriteForType(_unlockCondition.type);    
            }
            else
            {
                if (_unlockCondition.GetIconForCondition() != null)
                {
                    icon.sprite = _unlockCondition.GetIconForCondition();
                }
                else
                {
                    Debug.LogError($"Null icon for {_unlockCondition}");
                    icon.sprite = null;
                }
            }

            // Tracking starts here and is stopped in Unlock.
            _unlockCondition.StartTracking();
            // Small requirements get one tick per unit around the ring. For example, 4 required
            // gives 90° steps, with ticks at 90°, 180°, 270° and 360°.
            if (_unlockCondition.GetProgressRequired() < 10)
            {
                float angle = 360f / _unlockCondition.GetProgressRequired();
                for (int i = 0; i < _unlockCondition.GetProgressRequired(); ++i)
                {
                    var divider_inst = Instantiate(divider, dividersParent.transform);
                    divider_inst.rectTransform.rotation = Quaternion.Euler(0,0,i * angle + 90);
                    divider_inst.color = Color.white;
                    // UI draws children in sibling order, so first siblings render behind the
                    // other children of dividersParent.
                    divider_inst.transform.SetAsFirstSibling();
                    divider_inst.transform.SetScaleY(0.5f);
                }
            }

            progressFill.fillAmount = 0;
            
            // A non-instant reveal shows the fade image at full alpha, then fades it out over 0.5
            // s after a 2.5 s delay.
            if (!instant)
            {
                unlockFadeImage.alpha = 1f;
                unlockFadeImage.DOFade(0.0f, 0.5f).SetDelay(2.5f);
            }
        }

        /// <summary>
        /// Proceeds only from WorkingOnUnlock and only while no other blocker is animating;
        /// otherwise it returns and Update calls it again. It records the unlock in the player
        /// profile before the animation starts.
        /// </summary>
        void Unlock()
        {
            if (unlockState != UnlockState.WorkingOnUnlock)
                return;
            if (_isSomethingUnlocking)
                return;
            
            unlockState = UnlockState.Unlocked;

            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.UnlockBuilding(_willUnlock);
            
            _unlockCondition?.StopTracking();

            DestroyBlocker(false);
        }

        /// <summary>
        /// The immediate path skips all animation: it keeps the blocker for conditions that must be
        /// re-unlocked each level and destroys it otherwise. The animated path runs the unlock
        /// effects and timeline.
        /// </summary>
        void DestroyBlocker(bool immediate = false)
        {
            if (immediate)
            {
                if (_unlockCondition != null && _unlockCondition.haveToReUnlockEveryLevel)
                {
                    return;
                }
                else
                {
                    Destroy(gameObject);
                    return;
                }
            }
            
            // Cleared only when Flash's fade completes, which blocks other Unlock calls until
            // then.
            _isSomethingUnlocking = true;

            unlockSound.Play();
            
            unlockFill.DOFillAmount(1, 1).SetEase(Ease.OutQuad);
            DOTween.To(() => {
                    return _shakeStrength;
                }, x => _shakeStrength = x, 
                3, 
                1f);
            
            // World position is kept when the particles move under the button holder, and Update
            // keeps them aligned. They are destroyed on their own timer alongside this object.
            particleParent.SetParent(MonoSingleton<UIHandler>.Instance.buildingPanelButtonHolder.transform, true);
            
            unlockParticles.Play();

            // Timeline: scale to 1.1 over 1 s, show the flash, wait 0.2 s, then run Flash, hide
            // the overlay and schedule both destroys 0.8 s later, then ease the shake back to 0
            // over 0.1 s. Flash's 0.6 s fade clears the shared flag before those destroys run.
            Sequence seq = DOTween.Sequence();
        
            seq.Append(transform.DOScale(Vector3.one * 1.1f, 1f));
            seq.AppendCallback(() =>
            {
                flash.alpha = 1f;
                flash.transform.SetScale(1f);
            });
            seq.AppendInterval(0.2f);
            seq.AppendCallback(() =>
            {
                Flash();
                unlockParent.SetActive(false);
                parentImage.enabled = false;
                Destroy(gameObject, 0.8f);
                Destroy(particleParent.gameObject, 0.8f);
            });
            seq.Append(DOTween.To(() => {
                        return _shakeStrength;
                    }, x => _shakeStrength = x, 
                    0f,
                    0.1f));
            seq.Play();
        }

        /// <summary>
        /// The punch (0.4 s) and the settle (0.2 s) run in sequence and deactivate the flash at the
        /// end. The parallel 0.6 s alpha fade clears the shared unlocking flag when it completes.
        /// </summary>
        public void Flash()
        {
            flash.alpha = 1f;
            flash.transform.SetScale(1f);
            var scaleSeq = DOTween.Sequence();
            
            scaleSeq.Append(flash.transform.DOPunchScale(new Vector3(0.1f, 0.1f), 0.4f, 10, 1f).SetEase(Ease.InOutBounce));
            scaleSeq.Append(flash.transform.DOScale(1f, 0.2f).SetEase(Ease.InOutSine));
            scaleSeq.AppendCallback(() => { flash.gameObject.SetActive(false);});

            scaleSeq.Play();

            flash.DOFade(0f, 0.6f).OnComplete(() => { _isSomethingUnlocking = false; });
            
            flash.gameObject.SetActive(true);
        }
        #endregion

        #region Event Handling
        public override void OnPointerEnter(PointerEventData eventData)
        {
            // Get center of this, negate the scale of the badge panel and move it under, something like that
            var position = transform.position + new Vector3(-50f, 50f) *
                           MonoSingleton<UIHandler>.Instance.canvasScaler.GetComponent<RectTransform>().localScale.magnitude;
            position = position.WithZ(0f);
            if (unlockState == UnlockState.WorkingOnShow)
            {
                MonoSingleton<UIHandler>.Instance.hoverPopup.ShowAtPosition(position,
                    MonoSingleton<StringsController>.Instance.GetStringOrDefault("Ui.MenuContent.UndiscoveredBuilding", false));
            }
            else if (_unlockCondition != null)
            {
                // Reached in the WorkingOnUnlock and Unlocked states as well as None; a building
                // with a show condition only has no unlock condition to tell of.
                string hoverText = _unlockCondition.GetUnlockHoverText();
                Sprite icon = null;
                if (_unlockCondition.type != Type.None)
                {
                    icon = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetSpriteForType(_unlockCondition.type);
                }
                MonoSingleton<UIHandler>.Instance.hoverPopup.ShowAtPosition(position, hoverText, icon);
            }
        }
        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(null); // Mask exit so it won't hide in here, otherwise the hover will disappear
            // In touch mode the popup is not hidden on exit.
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                return;
            }

            OnPointerExitFunctions();
        }

        protected override void OnPointerExitFunctions()
        {
            MonoSingleton<UIHandler>.Instance.hoverPopup.Hide();
        }
        #endregion

        /// <summary>
        /// Init leaves a blocker in WorkingOnShow, WorkingOnUnlock or Unlocked; the flow only moves
        /// forward through these values.
        /// </summary>
        public enum UnlockState
        {
            None,
            WorkingOnShow,
            WorkingOnUnlock,
            Unlocked
        }
    }
}
