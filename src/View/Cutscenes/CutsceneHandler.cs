/*
 * Ends the intro cutscene and leads into the starting handbook. EndOfIntroCutscene starts a fade
 * to the fade colour. After 2 seconds it disables the cutscene object, unloads the cutscene scene
 * and switches to difficulty selection. At 2.05 seconds it recentres the camera, opens the
 * handbook and activates the blocker. When the blocker is pressed, ProgressIntroAfterHandbook
 * closes the handbook, marks it as seen and autosaves.
 */
using Config;
using Controller;
using Framework;
using Global;
using Lib.InteractionModes;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using View.HandbookPrototype;

namespace View.Cutscenes
{
	[DisallowMultipleComponent]
	public class CutsceneHandler : MonoSingleton<CutsceneHandler>
	{
		[FormerlySerializedAs("_introCutsceneBlocker")]
		[SerializeField]
		IntroCutsceneBlocker introCutsceneBlocker;
		
		public SceneReference introCutscene;

		public void EndOfIntroCutscene()
		{
			GlobalCanvas.Instance.FadeToColor(GameConstants.FadeColour, 2, 0);
			CoroutineUtils.AfterSecondsRoutine(2f, () =>
			{
				IntroCutsceneObject.Instance.Disable();
				UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(introCutscene.SceneName);
				GameController.Instance.ChangeInteractionMode<DifficultySelectInteractionMode>(true);
			});

			// Scheduled 0.05 s after the unload and mode change, so these steps come after them.
			CoroutineUtils.AfterSecondsRoutine(2.05f, () =>
			{
				// The pivot goes to a quarter of the map size on X and Z; a MapSize of 40 gives
				// (10, 0, 10).
				CameraController.Instance.pivot.position = new Vector3(GameConstants.MapSize/4f, 0, GameConstants.MapSize/4f);
				HandbookHandler.Instance.ToggleState(true);
				introCutsceneBlocker.gameObject.SetActive(true);
			});

			GlobalCanvas.Instance.FadeFromColor(GameConstants.FadeColour, 2, 3);
		}

		public void ProgressIntroAfterHandbook()
		{
			introCutsceneBlocker.gameObject.SetActive(false);
			HandbookHandler.Instance.ToggleState(false);

			// The flag is set before the autosave so that the save includes it.
			CampaignStateManager.Instance.PlayerProfileState.hasSeenStartingHandbook = true;
			CampaignStateManager.Instance.AutosaveCurrentGameState();
		}
	}
}
