/*
 * Drives the animal counter button. It hides itself unless the observatory building is unlocked,
 * rewrites the active animal type count every frame, and tints its border on hover, press and
 * release. A click toggles the animal goal popup.
 */
using Global;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using View.Handlers;

namespace View.UiHelpers.AnimalInterface
{
    public class AnimalDisplayPanel : MonoSingleton<AnimalDisplayPanel>, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private TextMeshProUGUI animalCounter = default;

        [SerializeField]
        private Image buttonBorder = default;

        [SerializeField]
        public GameObject dropdownButton = default;

        [SerializeField]
        private Color normal = default;
        [SerializeField]
        private Color hover = default;
        [SerializeField]
        private Color down = default;

        private RectTransform _rectTransform;

        public override void Awake()
        {
            base.Awake();
            _rectTransform = GetComponent<RectTransform>();
        }

        void Start()
        {
            // Checked once at Start, so an observatory unlocked later in the session does not
            // reveal the panel through this method.
            if(!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.unlockedBuildings.Contains(Model.Type.AnimalObservatory))
            {
                Hide();
            }
        }

        private void OnEnable()
        {
            UpdateAnimalCount();
        }
        /// <summary>
        /// Refreshing every frame keeps the count current without any event from AnimalsHandler.
        /// OnEnable does the same, so the text is right before the first Update runs.
        /// </summary>
        void Update()
        {
            UpdateAnimalCount();
        }

        public void Show()
        {

        }

        /// <summary>
        /// The dropdown button is a separate object, so it has to be deactivated on its own.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            dropdownButton.gameObject.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            SetButtonBorderColour(hover);
        }

        private void UpdateAnimalCount()
        {
            if (animalCounter)
            {
                // Only the count and a slash are written, for example 3 becomes "3/"; this text
                // holds no total.
                animalCounter.text = string.Format("{0}/",
                    MonoSingleton<AnimalsHandler>.Instance.GetNumOfActiveAnimalTypes());
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetButtonBorderColour(normal);
        }

        private void SetButtonBorderColour(Color c)
        {
            if (buttonBorder)
            {
                buttonBorder.color = c;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Branches on the popup's current state, so successive clicks alternate between
            // showing and hiding it.
            if (MonoSingleton<AnimalGoalPopup>.Instance.IsHidden)
            {
                MonoSingleton<AnimalGoalPopup>.Instance.Show();
            }
            else
            {
                MonoSingleton<AnimalGoalPopup>.Instance.Hide(true);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            SetButtonBorderColour(down);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // On release the border returns to the hover colour only if the pointer is still over
            // this panel. For example, dragging off the panel before letting go restores the
            // normal colour.
            var inBounds = RectTransformUtility.RectangleContainsScreenPoint(_rectTransform, eventData.position);
            SetButtonBorderColour(inBounds ? hover : normal);
        }
    }
}
