/*
 * Routes every scene change through an intermediate loading scene. LoadCampaignState stores the
 * request in a static field, fades the global overlay over the current scene, and after the fade
 * loads TransitionalLoadingScreen. The sceneLoaded listener then runs ExecuteLoadOperation, which
 * prepares campaign state for the requested operation and starts an async load of the target
 * scene. When that load completes, GameplayLoaded advances the loading bar, fades the overlay away
 * and clears IsLoading. All steps read the same stored request, so a second request made before
 * the first finishes replaces it.
 */
using System;
using System.Collections;
using Config;
using Framework;
using Model;
using Model.State;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
using View.Handlers;
using WorldMap;

namespace Global {
  /// <summary>
  /// Load scenes with a loading screen and a progress bar. Both the menu and the game have to work through here.
  /// </summary>
  public class LoadingScreenManager : MonoSingleton<LoadingScreenManager> {
    private static LoadingScreenManager _instance;
    /// <summary>
    /// Carries the pending request from LoadCampaignState to the callbacks that run after the scene
    /// has changed.
    /// </summary>
    static LoadOperationData _loadOperationData;
    /// <summary>
    /// Set in LoadCampaignState and cleared in GameplayLoaded. It stays true if
    /// ExecuteLoadOperation returns early on a null profile.
    /// </summary>
    public static bool IsLoading;

    /// <summary>
    /// Which fields are read depends on LoadOperation. For example, NewMissionToStart is used only
    /// by LoadInProgressCampaign when GameState is null, and IsEndGame only by LoadWorldMap.
    /// </summary>
    public struct LoadOperationData {
      public LoadOperation LoadOperation;
      public PlayerProfileState PlayerProfileState;
      public GameState GameState;
      public bool FinishedLevel;
      public bool ClearGameState;
      public bool IsEndGame;
      public bool IsStartingNewLevel;
      public Mission NewMissionToStart;

      public override string ToString() {
        return $"{nameof(LoadOperation)}: {LoadOperation}," +
          $" {nameof(PlayerProfileState)}: {PlayerProfileState}," +
          $" {nameof(GameState)}: {GameState}," +
          $" {nameof(FinishedLevel)}: {FinishedLevel}," +
          $" {nameof(NewMissionToStart)}: {NewMissionToStart}";
      }
    }

    public enum LoadOperation {
      NewGame,
      LoadInProgressCampaign,
      LoadMainMenu,
      LoadWorldMap,
    }

    /// <summary>
    /// Called from the delayed callback that FadeInNewScene sets up for every target scene except
    /// WorldMap.
    /// </summary>
    public static Action SceneTransitionFadePostDelay = null;
    GameManager gameManager;
    string _loadedSceneName;

    /// <summary>
    /// Only the first instance subscribes to sceneLoaded and persists, and duplicates destroy
    /// themselves. GameManager.Instance is cached in either case.
    /// </summary>
    public override void Awake() {
      base.Awake();
      if (_instance == null) {
        SceneManager.sceneLoaded += LoadingScreenLoaded;

        DontDestroyOnLoad(this);
        _instance = this;
      } else {
        gameObject.SetActive(false);
        Destroy(gameObject);
      }

      gameManager = GameManager.Instance;
    }

    /// <summary>
    /// Start a new campaign from the main menu.
    /// </summary>
    /// <param name="loadOperationData"></param>
    public void LoadCampaignState(LoadOperationData loadOperationData) {
      // Stored before anything else so the sceneLoaded handler can read it after the scene change.
      _loadOperationData = loadOperationData;

      IsLoading = true;
      
      var fadeDuration = 0.5f;
      // Kick off the fade animation to the loading screen that will be finished by the loading scene
      FadeOutCurrentScene(loadOperationData, SceneManager.GetActiveScene().name, fadeDuration);
      
      // Screen timeout stays suspended for the whole load. It is restored in GameplayLoaded, or
      // earlier in ExecuteLoadOperation for the main menu.
      gameManager.SuspendSystemScreenTimeout = true;

      if (GlobalCanvas.Instance) {
        if (loadOperationData.LoadOperation == LoadOperation.LoadMainMenu) {
          GlobalCanvas.Instance.ShowVersionText();
        } else {
          GlobalCanvas.Instance.HideVersionText();
        }
      }

      // The switch to the loading scene is deferred by fadeDuration through
      // CoroutineUtils.AfterSeconds, which gives the 0.5 s fade time to cover the old scene.
      StartCoroutine(CoroutineUtils.AfterSeconds(fadeDuration, LoadLoadingScreenForReal));
    }

    private void LoadLoadingScreenForReal() {
      gameManager.SetPlatformUI(false);
      SceneManager.LoadScene("TransitionalLoadingScreen");
    }

    /// <summary>
    /// Listener that starts the main loading operation when a scene transition ends.
    /// </summary>
    /// <param name="scene">The frickin' Scene, dawg.</param>
    /// <param name="mode">The loadin mode, fool.</param>
    void LoadingScreenLoaded(Scene scene, LoadSceneMode mode) {
      // Other scenes and additive loads are ignored, so loading the target scene afterwards does
      // not trigger the operation again.
      if (scene.name.Equals("TransitionalLoadingScreen") && mode.Equals(LoadSceneMode.Single)) {
        Cursor.visible = false;
        ExecuteLoadOperation();
      }
    }
    
    /// <summary>
    /// Perform the load operation. Should only run when the loading scene has been loaded.
    /// </summary>
    void ExecuteLoadOperation() {
      print(_loadOperationData);
      GlobalCanvas.Instance.ResetLoadingBar();
      // If a case returns early on a null profile, no target scene load is started and the loading
      // screen stays up.
      switch (_loadOperationData.LoadOperation) {
        case LoadOperation.NewGame:
          CampaignStateManager.Instance.SetProfileState(_loadOperationData.PlayerProfileState);
          // A new game always begins with the TemperateRiver mission, whatever the request holds.
          CampaignStateManager.Instance.StartMission(Mission.TemperateRiver);
          StartCoroutine(LoadScene("Main"));
          break;
        case LoadOperation.LoadInProgressCampaign:
          if (_loadOperationData.PlayerProfileState == null) {
            Debug.LogError("Tried to load a null profile state");
            return;
          }

          CampaignStateManager.Instance.SetProfileState(_loadOperationData.PlayerProfileState);
          // A saved GameState takes precedence. Otherwise a mission other than None is started
          // fresh and the airship intro flag is set. With neither, only the profile is applied.
          if (_loadOperationData.GameState != null) {
            CampaignStateManager.Instance.SetCurrentGameState(_loadOperationData.GameState);
          } else if (_loadOperationData.NewMissionToStart != Mission.None) {
            CampaignStateManager.Instance.StartMission(_loadOperationData.NewMissionToStart);
            AirshipDecontructIntroHandler.ShowAirshipDeconstructionSequence = true;
          }

          StartCoroutine(LoadScene("Main"));
          break;
        case LoadOperation.LoadWorldMap:
          if (_loadOperationData.PlayerProfileState == null) {
            Debug.LogError("Tried to load a null player profile state");
            return;
          }

          // A finished level completes the current mission, and an unfinished one has its game
          // state cleared. In both cases the profile is applied afterwards.
          if (_loadOperationData.FinishedLevel) {
            CampaignStateManager.Instance.CompleteCurrentMission();
          } else {
            CampaignStateManager.Instance.ClearGameState();
          }

          CampaignStateManager.Instance.SetProfileState(_loadOperationData.PlayerProfileState);
          // These static flags hand the outcome to the world map handler before its scene loads.
          WorldMapSceneHandler.WonLastLevel = _loadOperationData.FinishedLevel;
          WorldMapSceneHandler.WasEndGame = _loadOperationData.IsEndGame;
          StartCoroutine(LoadScene("WorldMap"));
          break;
        case LoadOperation.LoadMainMenu:
          gameManager.SuspendSystemScreenTimeout = false;
          if (_loadOperationData.ClearGameState) {
            CampaignStateManager.Instance.ClearGameState();
          }

          if (_loadOperationData.PlayerProfileState != null) {
            ProfileSelectionHandler.LoadedProfileName = _loadOperationData.PlayerProfileState.profileName;
          }


          StartCoroutine(LoadScene("MainMenu"));
          break;
      }
    }

    IEnumerator LoadScene(string sceneName) {
      // Each frame waits until the platform reports it is initialized before any progress is shown
      // or the load starts.
      while (!GameManager.Instance.Platform.IsInitialized) {
        yield return null;
      }

      GlobalCanvas.Instance.AddLoadingBarProgress(0.1f);
      yield return null;
      _loadedSceneName = sceneName;
      // The coroutine ends right after starting the load. Completion is handled entirely by
      // GameplayLoaded, attached to the operation.
      var asyncLoad = SceneManager.LoadSceneAsync(sceneName);
      asyncLoad.completed += GameplayLoaded;
      // A priority of -100 orders this load after queued async operations with higher priority.
      asyncLoad.priority = -100;
      yield return null;
    }

    IEnumerator LoadSceneAsync() {
      var asyncLoad = SceneManager.LoadSceneAsync("Scene2");

      while (!asyncLoad.isDone) {
        yield return null;
      }
    }

    /// <summary>
    /// Finalize the scene transition to the loaded scene
    /// </summary>
    /// <param name="asyncOperation"></param>
    void GameplayLoaded(AsyncOperation asyncOperation) {
      // Bar totals per target: Main adds 0.15 after the earlier 0.1, giving 0.25. MainMenu and
      // WorldMap add 1, giving 1.1, which the slider clamps to its maximum.
      if (_loadedSceneName.Equals("Main")) {
        GlobalCanvas.Instance.AddLoadingBarProgress(0.15f);
      } else if (_loadedSceneName.Equals("MainMenu")) {
        GlobalCanvas.Instance.AddLoadingBarProgress(1f);
      } else if (_loadedSceneName.Equals("WorldMap")) {
        // After a finished level the cursor stays hidden. Otherwise it is shown and its lock state
        // is reset here, because FadeInNewScene returns early for WorldMap.
        if (_loadOperationData.FinishedLevel) {
          Cursor.visible = false;
        } else {
          Cursor.visible = true;
          CameraController.SetDefaultCursorLockState();
        }

        GlobalCanvas.Instance.AddLoadingBarProgress(1f);
      }

      FadeInNewScene(_loadedSceneName);

      IsLoading = false;

      gameManager.SuspendSystemScreenTimeout = false;
    }

    /// <summary>
    /// Update the loading screen to the correct UI for the operation
    /// </summary>
    /// <param name="loadOperation"></param>
    /// <param name="currentSceneName"></param>
    /// <param name="duration"></param>
    void FadeOutCurrentScene(
      LoadOperationData loadOperation,
      string currentSceneName,
      float duration) {
      Debug.Log(loadOperation.ToString() + "\n" + currentSceneName);
      // Picks which overlay label is visible. "Generating" shows for a new game or a new level,
      // "loading" shows otherwise, and the auto-save notice shows only for the main menu.
      switch (loadOperation.LoadOperation) {
        case LoadOperation.NewGame:
          GlobalCanvas.Instance.FadeToColor(GameConstants.FadeColour, duration, startFromZero: true, 
            showProgressSaved: false);
          GlobalCanvas.Instance.generatingCanvasGroup.alpha = 1;
          GlobalCanvas.Instance.loadingCanvasGroup.alpha = 0;
          GlobalCanvas.Instance.savesAutoCanvasGroup.alpha = 0;

          break;
        case LoadOperation.LoadInProgressCampaign:
          GlobalCanvas.Instance.FadeToColor(GameConstants.FadeColour, duration, startFromZero: true, 
            showProgressSaved: false);
          if (loadOperation.IsStartingNewLevel) {
            GlobalCanvas.Instance.generatingCanvasGroup.alpha = 1;
            GlobalCanvas.Instance.loadingCanvasGroup.alpha = 0;
          } else {
            GlobalCanvas.Instance.generatingCanvasGroup.alpha = 0;
            GlobalCanvas.Instance.loadingCanvasGroup.alpha = 1;
          }

          GlobalCanvas.Instance.savesAutoCanvasGroup.alpha = 0;

          break;
        case LoadOperation.LoadMainMenu:
          // Main menu
          GlobalCanvas.Instance.FadeToColor(GameConstants.FadeColour, duration, startFromZero: true,
            showProgressSaved: true);
          GlobalCanvas.Instance.generatingCanvasGroup.alpha = 0;
          GlobalCanvas.Instance.loadingCanvasGroup.alpha = 1;
          GlobalCanvas.Instance.savesAutoCanvasGroup.alpha = 1;

          break;
        case LoadOperation.LoadWorldMap:
          // Reads the stored static data rather than the parameter, which holds the same request
          // because LoadCampaignState stores it first. After a finished level no FadeToColor
          // starts here, so the overlay keeps its current state.
          if (!_loadOperationData.FinishedLevel) {
            GlobalCanvas.Instance.FadeToColor(GameConstants.FadeColour, duration, startFromZero: true,
              showProgressSaved: false);
            GlobalCanvas.Instance.loadingCanvasGroup.alpha = 1;
          } else {
            GlobalCanvas.Instance.loadingCanvasGroup.alpha = 0;
          }

          GlobalCanvas.Instance.generatingCanvasGroup.alpha = 0;
          GlobalCanvas.Instance.savesAutoCanvasGroup.alpha = 0;

          break;
      }
    }

    void FadeInNewScene(string newSceneName) {
      // The world map fades out from the overlay's current colour with no delay. Other scenes fade
      // from the fixed fade colour after a 1 s delay.
      if (newSceneName.Equals("WorldMap")) {
        GlobalCanvas.Instance.FadeFromColor(
          GlobalCanvas.Instance.FullscreenColor, 1, 0);
        return;
      }

      GlobalCanvas.Instance.FadeFromColor(
        GameConstants.FadeColour, 1, 1);
      
      // The timings line up with the fade: 1 s matches the fade's delay, and 2.5 s falls after the
      // 1 s delay plus the 1 s fade.
      CoroutineUtils.AfterSecondsRoutine(1, () => {
          Cursor.visible = true;
          CameraController.SetDefaultCursorLockState();
          SceneTransitionFadePostDelay?.Invoke();
      });

      CoroutineUtils.AfterSecondsRoutine(2.5f, () => {
          GlobalCanvas.Instance.ResetLoadingBar();
      });
    }
  }
}
