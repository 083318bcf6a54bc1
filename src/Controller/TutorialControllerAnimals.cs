/*
 * Steps a player through the animal tutorial as a chain of numbered step methods found by name.
 * StartAnimalTutorial sets the flag, switches to the intro or goal interaction mode, moves the
 * tutorial panel and resets the step counter. Each IncrementStep call hides the pointer and
 * schedules the next "IntroStepN" or "GoalStepN" method. The first missing number ends the
 * tutorial, which records the matching profile flag, saves the profile and restores the default
 * interaction mode.
 */
using UnityEngine;
using Utils;
using View;
using View.Handlers;
using View.UiHelpers;
using View.UiHelpers.AnimalInterface;
using View.UiHelpers.Panels;
using Lib.InteractionModes;
using Utils.UiAnimation;
using Framework;

namespace Controller
{
    public class TutorialControllerAnimals : MonoSingleton<TutorialControllerAnimals>
    {
        /// <summary>
        /// Static, so it is shared and can be read without the singleton. It is true from
        /// StartAnimalTutorial until TriggerEndOfTutorial.
        /// </summary>
        public static bool AnimalTutorialInProgress;

        [SerializeField] private RectTransform pointer;

        private int step;
        public int Step => step;

        /// <summary>
        /// Chooses the step-method prefix and which profile flag TriggerEndOfTutorial sets.
        /// </summary>
        private bool tutorialIntroNotGoal;

        public void StartAnimalTutorialIntro()
        {
            MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.hasPlayedAnimalTutorialIntro = true;
        }

        public void StartAnimalTutorialGoal()
        {
            StartAnimalTutorial(false);
        }

        private void StartAnimalTutorial(bool introNotGoal)
        {
            AnimalTutorialInProgress = true;
            tutorialIntroNotGoal = introNotGoal;

            if (introNotGoal)
            {
                MonoSingleton<GameController>.Instance.ChangeInteractionMode<TutorialAnimalInteractionModeIntro>(true);
            }
            else
            {
                MonoSingleton<GameController>.Instance.ChangeInteractionMode<TutorialAnimalInteractionModeGoal>(true);
            }
            MonoSingleton<TutorialPanel>.Instance.Hide();

            // Screen.width is an int divided by a float, so the ratio can be fractional. With a
            // 3840-pixel screen and a 1920 reference width the ratio is 2, and the panel's X
            // becomes 2400.
            var screenRatio = Screen.width / MonoSingleton<UIHandler>.Instance.canvasScaler.referenceResolution.x;

            MonoSingleton<TutorialPanel>.Instance.transform.SetX(1200 * screenRatio);

            // Resetting to 0 before IncrementStep makes the first scheduled method step 1.
            step = 0;
            IncrementStep();
        }

        public void IncrementStep()
        {
            step++;

            HidePointer();

            // A goal run at step 1 builds "GoalStep1". At step 2 it builds "GoalStep2", which does
            // not exist, so the goal tutorial ends after one step; an intro run has three steps.
            var methodName = (tutorialIntroNotGoal ? "Intro" : "Goal") + "Step" + step;

            // GetMethod given only a name finds public methods only, so step methods must stay
            // public to be found. Invoke then calls the method after 0.25 s.
            if (GetType().GetMethod(methodName) != null)
            {
                Invoke(methodName, .25f);
            }
            else
            {
                TriggerEndOfTutorial();
            }
        }

        public void TriggerEndOfTutorial()
        {
            AnimalTutorialInProgress = false;

            if (tutorialIntroNotGoal)
            {
                MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.hasPlayedAnimalTutorialIntro = true;
            }
            else
            {
                MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.hasPlayedAnimalTutorialGoal = true;
            }
            MonoSingleton<Global.CampaignStateManager>.Instance.SaveCurrentPlayerProfile();

            MonoSingleton<GameController>.Instance.ChangeInteractionMode<DefaultInteractionMode>(true);
            MonoSingleton<TutorialPanel>.Instance.Hide();

            pointer.GetComponent<UiTweener>().Hide();
        }

        public void IntroStep1()
        {
            MonoSingleton<TutorialPanel>.Instance.ShowWithKey("AnimalTutorialWelcome", false, true);
        }

        public void IntroStep2()
        {
            MonoSingleton<TutorialPanel>.Instance.ShowWithKey("AnimalTutorialNeeds", false, true);

            ViewAnimalGroup viewAnimalGroup = null;

            // Takes the first animal group that has a view; if none has one, ShowInfo receives
            // null.
            foreach (var animalGroup in MonoSingleton<Global.CampaignStateManager>.Instance.GameState.animalState.GetGroups())
            {
                var findViewAnimalGroup = MonoSingleton<AnimalController>.Instance.GetViewAnimalGroup(animalGroup);
                if (findViewAnimalGroup != null)
                {
                    viewAnimalGroup = findViewAnimalGroup;
                    break;
                }
            }

            MonoSingleton<AnimalNeedsDock>.Instance.ShowInfo(viewAnimalGroup);


        }

        public void IntroStep3()
        {
            MonoSingleton<TutorialPanel>.Instance.ShowWithKey("AnimalTutorialLeaving", false, true);
        }

        public void GoalStep1()
        {
            MonoSingleton<TutorialPanel>.Instance.ShowWithKey("AnimalTutorialCustodians", false, true);
            PointAt(MonoSingleton<UIHandler>.Instance.goalPanel.transform, new Vector2(140, -60));
        }

        private void PointAt(Transform target, Vector2 offset)
        {
            pointer.GetComponent<UiTweener>().Show();

            // localScale.magnitude is the length of the scale vector, so a uniform scale of 1
            // gives about 1.73 rather than 1.
            var scale = MonoSingleton<UIHandler>.Instance.canvasScaler.GetComponent<RectTransform>().localScale.magnitude;
            pointer.position = target.position.ToVector2() + offset * scale;
            // The angle points from the target to the pointer, and adding 90 degrees turns the
            // pointer image. For offset (140, -60) the angle is about -23 degrees, giving a
            // rotation of about 67 degrees.
            var angle = Mathf.Atan2(pointer.position.y - target.position.y, pointer.position.x - target.position.x);
            pointer.rotation = Quaternion.Euler(0, 0, (angle * Mathf.Rad2Deg) + 90);
        }

        private void HidePointer()
        {
            pointer.GetComponent<UiTweener>().Hide();
        }
    }
}
