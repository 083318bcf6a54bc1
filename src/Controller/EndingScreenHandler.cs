/*
 * Runs the screen shown after a level is won. FadeInEndingCanvas reveals a "wasteland reclaimed"
 * message and then the buttons. PressContinueButton starts a whoosh sound, a canvas fade, a camera
 * zoom and a white fade on the way to the world map. PlayEndingVideo plays a closing clip,
 * destroys the map tiles, waits for the clip to stop and then loads the world map as the end of
 * the game. Both exits go through LoadWorldMap, which evaluates achievements, autosaves and asks
 * LoadingScreenManager for the world map. The GameManager reference is taken in Start, so these
 * paths rely on Start having run first.
 */
using Lib.Debug;
using DebugUtils = Lib.Debug.DebugUtils;
using Model;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.UiHelpers;
using Data;
using DG.Tweening;
using WorldMap;
using SoundManager;
using Global;
using Controller.Map;
using UnityEngine.Video;
using Config;
using BitCode;
using Framework;

namespace Controller
{
    public class EndingScreenHandler : MonoSingleton<EndingScreenHandler>
    {
        /// <summary>
        /// Holds the ending message text, which WastelandReclaimedFadeIn fades in.
        /// </summary>
        [SerializeField] private CanvasGroup wastelandReclaimedMessage;
        /// <summary>
        /// Stays hidden under footage capture; otherwise it fades in after the message.
        /// </summary>
        [SerializeField] private CanvasGroup buttonsGroup;
        [SerializeField] public CanvasGroup fullCanvasGroup;

        [SerializeField] private TextMeshProUGUI endingMessageWastelandReclaimed;

        [SerializeField] private Button continueButton;

        [SerializeField] private ParticleSystem cloudParticles;
        [SerializeField] private GameObject[] toDisable;

        [SerializeField] private VideoPlayer endingVideoPlayer;
        [SerializeField] private VideoClip endingVideo;

        private GameManager gameManager;

        public View.UiHelpers.Appreciate appreciate;

        /// <summary>
        /// Set to true by PlayEndingVideo.
        /// </summary>
        public bool IsPlayingVideo { get; private set; }
        private bool _canPressKey;
        private AsyncOperation _worldMapSceneLoad;

        void Start()
        {
            gameManager = Singleton<GameManager>.Instance;
        }

        public void FadeInEndingCanvas()
        {
            fullCanvasGroup.gameObject.SetActive(true);
            wastelandReclaimedMessage.alpha = 0;
            buttonsGroup.alpha = 0;
            // Under footage capture the message is blank and the buttons are skipped later, so no
            // text or buttons appear on screen.
            endingMessageWastelandReclaimed.text = DebugUtils.FootageCaptureEnabled() ? "" : MonoSingleton<StringsController>.Instance.GetStringOrDefault("Ui.LevelEndScreen.WastelandReclaimed", false);
            // SetUpFont returns the component to use, so the field is reassigned from its result.
            endingMessageWastelandReclaimed = MonoSingleton<StringsController>.Instance.SetUpFont(endingMessageWastelandReclaimed, true);
            StartCoroutine(WastelandReclaimedFadeIn(5));
        }

        /// <summary>
        /// With duration 5, it waits 2.5 s and then fades the message from 0 to 1 over 5 s, so the
        /// message is fully visible at 7.5 s. The buttons then fade over 5 s after a further 2.5 s
        /// delay and are fully visible at 15 s.
        /// </summary>
        private IEnumerator WastelandReclaimedFadeIn(float duration)
        {
            yield return new WaitForSeconds(duration / 2);
            float dt = 0;
            while (dt < duration)
            {
                dt += Time.deltaTime;
                // Mathf.Lerp clamps its factor to 0..1, so a last frame that overshoots still
                // gives 1. The assignment after the loop pins the exact end value.
                wastelandReclaimedMessage.alpha = Mathf.Lerp(0, 1, dt / duration);
                yield return null;
            }

            wastelandReclaimedMessage.alpha = 1;

            if (!DebugUtils.FootageCaptureEnabled())
            {
                buttonsGroup.gameObject.SetActive(true);
                buttonsGroup.GetComponent<CanvasGroup>().alpha = 0;
                buttonsGroup.GetComponent<CanvasGroup>().DOFade(1, duration).SetDelay(duration / 2);
            }
        }

        /// <summary>
        /// Fades the whole ending canvas from visible to hidden over duration seconds. It starts
        /// from 1 whatever the current alpha is.
        /// </summary>
        private IEnumerator EndingCanvasFadeOut(float duration)
        {
            fullCanvasGroup.alpha = 1;
            float dt = 0;
            while (dt < duration)
            {
                dt += Time.deltaTime;
                fullCanvasGroup.alpha = Mathf.Lerp(1, 0, dt / duration);
                yield return null;
            }

            fullCanvasGroup.alpha = 0;
        }

        public void PressContinueButton()
        {
            // The whoosh is stored in the static PlanetEffects.WhooshEffect, where other code can
            // reach it, and is set to fade in, loop and persist.
            PlanetEffects.WhooshEffect = SoundManager.EffectSoundBankExtenstions.Play(ScriptableObjectSingleton<AudioHolder>.Instance.cloudsWhoosh);
            PlanetEffects.WhooshEffect.FadeIn(1, true);
            PlanetEffects.WhooshEffect.SetLooping(true);
            PlanetEffects.WhooshEffect.SetPersistant(true);

            StartCoroutine(EndingCanvasFadeOut(1));

            // zoom and fade out
            CameraController.maxZoomMultiplier = 3;
            MonoSingleton<CameraController>.Instance.LerpToCenterEndGame(4, 10, Ease.InQuad);
            MonoSingleton<GlobalCanvas>.Instance.FadeToColor(GameConstants.CloudWhiteColour, 2, 2, true);

            // Hides the loading, generating and autosave indicators and the loading slider, so
            // none of them shows over the white fade.
            MonoSingleton<GlobalCanvas>.Instance.loadingCanvasGroup.alpha = 0;
            MonoSingleton<GlobalCanvas>.Instance.generatingCanvasGroup.alpha = 0;
            MonoSingleton<GlobalCanvas>.Instance.savesAutoCanvasGroup.alpha = 0;
            MonoSingleton<GlobalCanvas>.Instance.loadingSlider.gameObject.SetActive(false);

            if (cloudParticles)
            {
                cloudParticles.Play();
            }

            Framework.CoroutineUtils.AfterSecondsRoutine(4.1f, () => { LoadWorldMap(); });

            // Ambience, effects and thunder are muted as the level is left.
            Singleton<SettingsHandler>.Instance.SetAmbienceVolumeToZero();
            Singleton<SettingsHandler>.Instance.SetEffectsVolumeToZero();
            Singleton<SettingsHandler>.Instance.SetThunderVolumeToZero();
        }

        public void PressRecapButton()
        {
            MonoSingleton<Utils.Timelapse.TimelapseInterface>.Instance.Show();
        }

        /// <summary>
        /// isEndGame is true only when VideoCheckRoutine calls this; the continue path uses the
        /// default false.
        /// </summary>
        private void LoadWorldMap(bool isEndGame = false)
        {
            MonoSingleton<External.AchievementsHandler>.Instance.EvaluateWonLevelAchievements(
            MonoSingleton<GameController>.Instance.GameState.missionKey, MonoSingleton<GameController>.Instance.GameState);

            // The map capture is taken only for these three missions; all others skip it.
            if (MonoSingleton<GameController>.Instance.Mission == Mission.TemperateRiver
                || MonoSingleton<GameController>.Instance.Mission == Mission.TropicalIsland
                || MonoSingleton<GameController>.Instance.Mission == Mission.PolarVolcano)
            {
                MonoSingleton<View.Effects.MapCapture>.Instance.CaptureAndSave();
            }

            // The autosave runs before the load request. The request carries only the player
            // profile, with GameState null and FinishedLevel set.
            MonoSingleton<CampaignStateManager>.Instance.AutosaveCurrentGameState();

            LoadingScreenManager.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData
            {
                LoadOperation = LoadingScreenManager.LoadOperation.LoadWorldMap,
                PlayerProfileState = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState,
                FinishedLevel = true,
                GameState = null,
                IsEndGame = isEndGame
            });

            // Clears the screen-timeout suspension that VideoCheckRoutine sets, on both exit
            // paths.
            gameManager.SuspendSystemScreenTimeout = false;
        }

        /// <summary>
        /// Destroys the GameObject of every gameplay tile and every landscape tile. PlayEndingVideo
        /// calls this right after starting playback.
        /// </summary>
        private void Cleanup()
        {
            foreach (var tile in MonoSingleton<MapController>.Instance.GetAllGameplayTiles())
            {
                Destroy(tile.gameObject);
            }
            foreach (var tile in MonoSingleton<MapController>.Instance.GetAllLandscapeTiles())
            {
                Destroy(tile.gameObject);
            }
        }

        public void PlayEndingVideo()
        {
            IsPlayingVideo = true;
            // The clip is rendered to the main camera.
            endingVideoPlayer.clip = endingVideo;
            endingVideoPlayer.targetCamera = MonoSingleton<CameraController>.Instance.MainCamera;
            endingVideoPlayer.Play();
            Cleanup();

            StartCoroutine(VideoCheckRoutine());
        }

        private IEnumerator VideoCheckRoutine()
        {
            gameManager.SuspendSystemScreenTimeout = true;      

            // The one-second wait gives the player time to start before isPlaying is polled.
            // VideoPlayer prepares a clip asynchronously, so polling at once could end the loop
            // before playback begins.
            yield return new WaitForSeconds(1);
            while (endingVideoPlayer.isPlaying)
            {
                yield return null;
            }

            gameManager.SuspendSystemScreenTimeout = false;
            LoadWorldMap(true);
        }
    }
}
