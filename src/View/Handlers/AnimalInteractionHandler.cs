/*
 * Starts a player interaction with an animal when the player clicks it, outside cutscenes and
 * while no building or power is selected. Update polls for the click each frame, and
 * EvaluateAnimalTarget raycasts against the Animal layer and lets the animal's behaviour
 * controller decide whether it may be interrupted.
 */
namespace View.Handlers
{
    using Controller;
    using Lib.InteractionModes;
    using UnityEngine;
    using Utils;
    using View.Animals;
    using View.Handlers.Selection;

    public class AnimalInteractionHandler : MonoSingleton<AnimalInteractionHandler>
    {
        private void Update()
        {
            // Clicks are ignored during cutscenes.
            if (MonoSingleton<GameController>.Instance.CurrentInteractionMode is CutsceneInteractionMode)
            {
                return;
            }

            if (MonoSingleton<ControlsHandler>.Instance.PlaceBuildingButtonClick())
            {
                EvaluateAnimalTarget();
            }
        }

        /// <summary>
        /// Returns true only when an interaction behaviour was started.
        /// </summary>
        public bool EvaluateAnimalTarget()
        {
            if (MonoSingleton<SelectionHandler>.Instance.CurrentlySelectedBuilding || MonoSingleton<SelectionHandler>.Instance.CurrentlySelectedPower)
            {
                return false;
            }

            Vector2 mousePosition = MonoSingleton<ControlsHandler>.Instance.GetMousePosition();
            RaycastHit hit;
            // Only colliders on the Animal layer within 1000 units of the camera count; the Animal
            // component may sit on a parent of the hit collider.
            if (!Physics.Raycast(Camera.main.ScreenPointToRay(mousePosition), out hit, 1000f, LayerMask.GetMask("Animal")))
            {
                return false;
            }

            if (!hit.transform.GetComponentInParent<Animal>())
            {
                return false;
            }

            Animal animal = hit.transform.GetComponentInParent<Animal>();
            Debug.Log(string.Format("{0} was hit!", animal.AnimalTypeType));

            // An override that is set with a false state blocks interaction even when the current
            // step would allow it.
            if (animal.behaviourController.OverridenInterruptable && !animal.behaviourController.OverridenInterruptableState)
            {
                return false;
            }

            // Without a blocking override the current execution step decides first; if it refuses,
            // a set override with a true state still allows interaction.
            if (animal.behaviourController.executionQueue.GetCurrentExecutionStep().Interruptable())
            {
                Debug.Log("Starting interaction behaviour!");
                animal.behaviourController.StartPlayerInteractionBehaviour();
                return true;
            }

            if (animal.behaviourController.OverridenInterruptable && animal.behaviourController.OverridenInterruptableState)
            {
                Debug.Log("Starting interaction behaviour!");
                animal.behaviourController.StartPlayerInteractionBehaviour();
                return true;
            }

            // No override and a non-interruptable step: nothing starts.
            return false;
        }
    }
}
