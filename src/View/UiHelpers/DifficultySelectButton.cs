/*
 * A selectable card for one difficulty preset. Init fills its title and description through
 * localized string lookups and sets the preset image. Press gives the card a short shrink pulse
 * and reports it to the difficulty panel. The panel then shows or hides the card's selection
 * border, and hovering plays a sound.
 */
using DG.Tweening;
using RTLTMPro;
using Settings.Difficulty;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using View.UiHelpers.Panels;
using static AudioManager;
using SoundManager;

namespace View.UiHelpers
{
    public class DifficultySelectButton : MonoBehaviour, IPointerEnterHandler
    {
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI descText;
        [SerializeField] private Image image;
        [SerializeField] private GameObject selectionBorder;

        [SerializeField] private EffectSoundBank hoverSound;

        public DifficultySettingsObject difficultySettingsObject;
        private RectTransform _rectTransform;

        private StringLookup titleStringLookup;
        private StringLookup descriptionStringLookup;

        /// <summary>
        /// Stores the preset so the panel can read it when this card is pressed.
        /// </summary>
        public void Init(DifficultySettingsObject difficultySettingsObject)
        {
            this.difficultySettingsObject = difficultySettingsObject;

            this.descriptionStringLookup = UpdateWithLocalizedFont(titleText, difficultySettingsObject.localizedNameKey);
            this.titleText =  descriptionStringLookup.text;
            
            this.descriptionStringLookup = UpdateWithLocalizedFont(descText, difficultySettingsObject.DescriptionKey);
            this.descText = descriptionStringLookup.text;
            
            image.sprite = difficultySettingsObject.presetImage;
            _rectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Gets or creates the text's lookup component and points it at the key, which refreshes
        /// the shown string.
        /// </summary>
        private StringLookup UpdateWithLocalizedFont(TextMeshProUGUI text, string key)
        {
            var descriptionStringLookup = text.GetOrCreateStringLookup();
            descriptionStringLookup.UpdateKeyAndRefresh(key);
            return descriptionStringLookup;
        }
        

        public void Press()
        {
            // A negative punch scale briefly shrinks the card by 5% over 0.2 seconds.
            _rectTransform.DOPunchScale(-Vector3.one*0.05f, 0.2f);
            DifficultySelectPanel.Instance.PressDifficultyButton(this);
        }

        public void ShowSelectionBorder(bool show)
        {
            selectionBorder.SetActive(show);
            // The image is fully opaque only while the card is selected and fully transparent
            // otherwise.
            image.color = new Color(1,1,1, show ? 1 : 0);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            hoverSound.Play();
        }
    }
}
