/*
 * Shows a hover popup with a localised mood text when the pointer is over an animal group's
 * happiness bar and hides it on exit. The group comes from the parent AnimalGroupPanel, and both
 * handlers act only in the main scene while a UIHandler exists.
 */
namespace View.UiHelpers
{
    using Controller;
    using Framework;
    using Handlers;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using Utils;
    using AnimalInterface;

    public class AnimalHappinessBarHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private RectTransform _rectTransform;
        private AnimalGroupPanel _groupPanel;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            // The bar must sit under an AnimalGroupPanel, whose target group supplies the
            // happiness values.
            _groupPanel = GetComponentInParent<AnimalGroupPanel>();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (MonoSingleton<SceneReferences>.Instance.IsCurrentSceneMain)
            {
                if (MonoSingleton<UIHandler>.Instance)
                {
                    var current = _groupPanel.TargetGroup.AnimalGroup.GetCurrentHappiness();
                    // The popup is placed a third of the bar's width right and half its height up
                    // from its position.
                    MonoSingleton<UIHandler>.Instance.hoverPopup.ShowAtPosition(_rectTransform.position + new Vector3(_rectTransform.GetLocalWidth() / 3f, _rectTransform.GetLocalHeight() / 2f),
                        MonoSingleton<StringsController>.Instance.GetStringOrDefault(GetMoodLocString(), false));
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (MonoSingleton<SceneReferences>.Instance.IsCurrentSceneMain)
            {
                if (MonoSingleton<UIHandler>.Instance)
                {
                    MonoSingleton<UIHandler>.Instance.hoverPopup.Hide();
                }
            }
        }

        /// <summary>
        /// Below the adequate threshold gives Sad, below ideal gives Adequate, otherwise Ideal.
        /// With adequate 40 and ideal 70, happiness 55 maps to Adequate and exactly 70 to Ideal.
        /// </summary>
        private string GetMoodLocString()
        {
            var animalGroup = _groupPanel.TargetGroup.AnimalGroup;
            var happiness = animalGroup.GetCurrentHappiness();
            if (happiness < animalGroup.Data.happiness.adequate)
            {
                return "Ui.Animals.Mood.Sad";
            }

            if (happiness < animalGroup.Data.happiness.ideal)
            {
                return "Ui.Animals.Mood.Adequate";
            }

            return "Ui.Animals.Mood.Ideal";
        }
    }
}
