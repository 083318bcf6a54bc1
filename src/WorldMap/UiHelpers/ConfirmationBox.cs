/*
 * Drives a modal dialog that either asks the player to confirm an unlock priced with a
 * research-points sprite or shows a plain acknowledgement. SetConfirmText or SetOkText fills the
 * labels and shows or hides the confirm button. Show pops the box open with a short scale tween.
 * Confirm passes the choice back to the BuildingPool stored by SetConfirmText.
 */
using DG.Tweening;
using Data;
using Global;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WorldMap.UiHelpers
{
    public class ConfirmationBox : MonoBehaviour
    {
        [SerializeField] private GameObject boxParent;
        [SerializeField] private Transform dialogBox;
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI confirmText;
        [SerializeField] private TextMeshProUGUI cancelText;
        [SerializeField] private TextMeshProUGUI descriptionText;
        [SerializeField] private Button confirmButton;
        private BuildingPool _caller;

        private void Start()
        {
            Hide();
        }

        public void Show()
        {
            gameObject.SetActive(true);
            dialogBox.localScale = Vector3.one * .1f;
            // The box starts at a tenth of its size and eases out to full size over 0.15 seconds.
            dialogBox.DOScale(Vector3.one, 0.15f).SetEase(Ease.OutExpo);
        }

        public void Hide()
        {
            boxParent.SetActive(false);
        }


        public void SetConfirmText(string title, string description, int cost, BuildingPool caller)
        {
            titleText.text = title;
            // The cost is drawn after an inline TextMeshPro sprite, so a cost of 50 shows the icon
            // followed by 50.
            confirmText.text = $"<sprite name=\"researchPoints\" tint=1>{cost}";
            descriptionText.text = description;
            _caller = caller;
            cancelText.text = "Cancel";
            confirmButton.gameObject.SetActive(true);
        }

        public void SetOkText(string title, string description)
        {
            titleText.text = title;
            descriptionText.text = description;
            cancelText.text = "Ok";
            // With the confirm button hidden, the cancel button, relabelled Ok, is the only choice
            // left.
            confirmButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Depends on SetConfirmText having stored the caller. The reference is cleared afterwards
        /// so a later dialog cannot unlock the same pool again.
        /// </summary>
        public void Confirm()
        {
            _caller.ConfirmUnlock();
            boxParent.SetActive(false);
            _caller = null;
        }
    }
}
