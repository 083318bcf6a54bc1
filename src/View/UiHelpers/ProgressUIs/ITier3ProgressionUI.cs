/*
 * IProgressionUI builds a display from a ProgressionState, refreshes it, and shows or clears a
 * projected GameState. ITier3ProgressionUI adds accessors for a launch button, an animal button
 * and an AnimalGoalPopup.
 */
using Model.State;
using UnityEngine;
using UnityEngine.UI;
using View.UiHelpers.AnimalInterface;

namespace View.UiHelpers.ProgressUIs
{
	public interface IProgressionUI
	{
		void Create(ProgressionState progressionState);
		void Update();

		void Project(GameState projectedState);
		void HideProjection();
	}

	public interface ITier3ProgressionUI : IProgressionUI
	{
		Button LaunchButton();
	
		GameObject AnimalButton();

		AnimalGoalPopup AnimalGoalPopup();
	}
}
