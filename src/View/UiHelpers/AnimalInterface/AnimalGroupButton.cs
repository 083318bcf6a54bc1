/*
 * Shows one animal group as a dock button with its name, a happiness sprite and an animal icon.
 * SetData binds the group and its AnimalNeedsDock, fills in the visuals, routes clicks to the
 * dock's ShowInfo and plays a short flash. UpdateString and UpdateEmotion refresh the name and
 * happiness afterwards; they rely on the text, group and dock that SetData stores, so SetData must
 * run first.
 */
using Controller;
using Data;
using DG.Tweening;
using Framework;
using Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace View.UiHelpers.AnimalInterface
{
    public class AnimalGroupButton : MonoBehaviour
    {
        [SerializeField] private Image happiness;
        [SerializeField] private Image flash;
        [SerializeField] private Image icon;
        private ViewAnimalGroup _targetAnimalGroup;
        private AnimalNeedsDock _dock;
        private TextMeshProUGUI _buttonText;

        public ViewAnimalGroup TargetAnimalGroup => _targetAnimalGroup;

        private void Init()
        {
            if (_buttonText == null)
            {
                // Looked up once, including inactive children, then reused on later SetData calls.
                _buttonText = GetComponentInChildren<TextMeshProUGUI>(true);
            }
            _buttonText.gameObject.GetComponent<FontLookup>().InitBaseFontType();
            _buttonText = StringsController.Instance.SetUpFont(_buttonText);
            // Caps auto-sized text at 32 after the font has been set up.
            _buttonText.fontSizeMax = 32f;
        }
        public void SetData(ViewAnimalGroup @group, AnimalNeedsDock dock)
        {
            Init();
            _targetAnimalGroup = @group;
            _dock = dock;
            UpdateString();
            happiness.sprite = dock.GetSprite(_targetAnimalGroup.AnimalGroup.Data.happiness, _targetAnimalGroup.AnimalGroup.GetCurrentHappiness());
            icon.sprite = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.GetAnimalIcon(group.Type, true);
            icon.GetComponent<IconHover>().nameKey = StringsController.Instance.GetStringOrDefault("Animal." + _targetAnimalGroup.Type + ".Name");
            // Existing listeners are removed first, so repeated SetData calls leave exactly one
            // click handler.
            GetComponent<Button>().onClick.RemoveAllListeners();
            GetComponent<Button>().onClick.AddListener(() =>
            {
                // The handler reads the fields when clicked, so it always opens the most recently
                // bound group.
                _dock.ShowInfo(_targetAnimalGroup);
            });
#pragma warning disable CS0612
            // Flashes white and then fades the flash image's alpha to zero over 0.3 seconds with
            // DOTween.
            flash.color = Color.white;
            flash.DOFade(0f, 0.3f);
#pragma warning restore CS0612
        }

        public void UpdateString()
        {
            _buttonText.text = _targetAnimalGroup.Name;
            _buttonText = StringsController.Instance.SetUpFont(_buttonText);
        }

        public void UpdateEmotion()
        {
            happiness.sprite = _dock.GetSprite(_targetAnimalGroup.AnimalGroup.Data.happiness, _targetAnimalGroup.AnimalGroup.GetCurrentHappiness());
            _ = _targetAnimalGroup.AnimalGroup.GetCurrentHappiness();
            // The happiness hover label comes from the dock, using the same data and current
            // happiness as the sprite.
            happiness.GetComponent<IconHover>().nameKey = _dock.GetHappinessLabel(_targetAnimalGroup.AnimalGroup.Data.happiness, _targetAnimalGroup.AnimalGroup.GetCurrentHappiness());
        }
    }
}
