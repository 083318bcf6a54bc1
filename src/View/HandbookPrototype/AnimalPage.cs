/*
 * Fills one handbook page that describes two animals, a top and a bottom slot, from sprites,
 * animal types and flags set on the component. Awake records the prefab font sizes, and Initialize
 * then finds the child widgets by name and picks a seeded background. It sets the habitat text and
 * page numbers, then asks the campaign profile whether each animal is discovered and ideally happy
 * to choose the real or placeholder art, name and stamp. Heading auto-sizing depends on the
 * discovery flags, so it runs after them, and OnLanguageChanged repeats the sizing for a new
 * language.
 */
using Global;
using RenmeVia.PlatformHandlers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using static Utils.TransformExtensions.TransformDeepChildExtension;
using Utils;
using System;
using Controller;
using Model;

namespace View.HandbookPrototype
{
    public class AnimalPage : HandbookPage
    {
        /// <summary>
        /// Languages for which the top animal's name heading may shrink to fit, applied only while
        /// that animal is discovered.
        /// </summary>
        [SerializeField]
        private List<AvailableLanguages> autoSizeTopHeadingLocals = new List<AvailableLanguages>();
        [SerializeField]
        private List<AvailableLanguages> autoSizeBottomHeadingLocals = new List<AvailableLanguages>();

        public Sprite topAnimalSprite;
        public Sprite topAnimalSpriteUndiscovered;
        public Sprite topAnimalIcon;
        public Sprite topSidebarSprite;
        public Sprite topAnimalStamp;
        public Sprite botAnimalSprite;
        public Sprite botAnimalSpriteUndiscovered;
        public Sprite botAnimalIcon;
        public Sprite botSidebarSprite;
        public Sprite botAnimalStamp;

        public AnimalType topAnimalType;
        public AnimalType botAnimalType;
        public Texture[] blankPages;
        public Sprite[] undiscoveredIcons;

        public bool IsTopDiscovered { get => _isTopDiscovered; }
        public bool IsBotDiscovered { get => _isBotDiscovered; }

        /// <summary>
        /// When set, every bottom-slot widget is deactivated, giving a page with only the top
        /// animal.
        /// </summary>
        public bool hideBottomAnimal;
        /// <summary>
        /// Shows both animals as undiscovered in the editor outside play mode, regardless of
        /// profile state.
        /// </summary>
        public bool forceAppearLocked;

        private bool _isTopDiscovered;
        private bool _isBotDiscovered;
        private RawImage _page;

        private Image _sidebarImageTop;
        private Image _sidebarImageBot;
        private Image _animalImageTop;
        private Image _animalImageBot;
        private Image _animalIconTop;
        private Image _animalIconBot;
        private Image _animalStampTop;
        private Image _animalStampBot;
        private TextMeshProUGUI _animalTopName;
        private TextMeshProUGUI _animalTopDesc;
        private TextMeshProUGUI _animalBotName;
        private TextMeshProUGUI _animalBotDesc;
        private TextMeshProUGUI _pageNumberTextTop;
        private TextMeshProUGUI _pageNumberTextBot;
        /// <summary>
        /// Font sizes read from the prefab in Awake; the sizing methods always start from these, so
        /// repeated language changes never compound.
        /// </summary>
        private float _defaultHeadingSizeTop;
        private float _defaultHeadingSizeBottom;
        private float _defaultDescSizeTop;
        private float _defaultDescSizeBottom;

        protected override void Awake()
        {
            // The default sizes are captured here, before base.Awake and before any sizing method
            // changes fontSize, so they hold the authored values.
            _animalTopName = transform.Find("AnimalTopName").GetComponent<TextMeshProUGUI>();
            _animalTopDesc = transform.Find("AnimalTopDesc").GetComponent<TextMeshProUGUI>();
            _animalBotName = transform.Find("AnimalBotName").GetComponent<TextMeshProUGUI>();
            _animalBotDesc = transform.Find("AnimalBotDesc").GetComponent<TextMeshProUGUI>();
            _defaultHeadingSizeTop = _animalTopName.fontSize;
            _defaultHeadingSizeBottom = _animalBotName.fontSize;
            _defaultDescSizeTop = _animalTopDesc.fontSize;
            _defaultDescSizeBottom = _animalBotDesc.fontSize;

            base.Awake();
        }

        public override void Initialize(bool updatePageNumbers)
        {
            base.Initialize(updatePageNumbers);
            _page = GetComponent<RawImage>();
            _sidebarImageTop = transform.Find("SidebarTop").GetComponent<Image>();
            _sidebarImageBot = transform.Find("SidebarBot").GetComponent<Image>();
            _animalImageTop = transform.Find("AnimalTop").GetComponent<Image>();
            _animalImageBot = transform.Find("AnimalBot").GetComponent<Image>();
            _animalIconTop = transform.Find("AnimalIconTop").GetComponent<Image>();
            _animalIconBot = transform.Find("AnimalIconBot").GetComponent<Image>();
            _animalStampBot = transform.Find("AnimalStampBot").GetComponent<Image>();
            _animalStampTop = transform.Find("AnimalStampTop").GetComponent<Image>();
            _animalTopName = transform.Find("AnimalTopName").GetComponent<TextMeshProUGUI>();
            _animalTopDesc = transform.Find("AnimalTopDesc").GetComponent<TextMeshProUGUI>();
            _animalBotName = transform.Find("AnimalBotName").GetComponent<TextMeshProUGUI>();
            _animalBotDesc = transform.Find("AnimalBotDesc").GetComponent<TextMeshProUGUI>();

            _pageNumberTextTop = transform.Find("PageNumberTop").GetComponent<TextMeshProUGUI>();
            _pageNumberTextBot = transform.Find("PageNumberBot").GetComponent<TextMeshProUGUI>();

            // The generator is seeded with pageNumber, so a page gets the same blank texture on
            // every build and run; an empty blankPages array makes Next throw.
            _page.texture = blankPages[new System.Random(pageNumber).Next(0, blankPages.Length - 1)];

            _sidebarImageTop.sprite = topSidebarSprite;
            _sidebarImageBot.sprite = botSidebarSprite;

            UpdateTextWithStringLookup(_animalTopDesc, string.Format("Animal.{0}.Habitat", topAnimalType.ToString()));
            UpdateTextWithStringLookup(_animalBotDesc, string.Format("Animal.{0}.Habitat", botAnimalType.ToString()));

            _animalTopDesc = transform.Find("AnimalTopDesc").GetComponent<TextMeshProUGUI>();
            _animalBotDesc = transform.Find("AnimalBotDesc").GetComponent<TextMeshProUGUI>();

            // With pageNumber 7 this gives "3.07.1" for the top slot and "3.07.2" for the bottom
            // one.
            _pageNumberTextTop.text = string.Format("3.{0:D2}.1", pageNumber);
            _pageNumberTextBot.text = string.Format("3.{0:D2}.2", pageNumber);
            _sidebarImageBot.gameObject.SetActive(!hideBottomAnimal);
            _animalImageBot.gameObject.SetActive(!hideBottomAnimal);
            _animalIconBot.gameObject.SetActive(!hideBottomAnimal);
            _animalStampBot.gameObject.SetActive(!hideBottomAnimal);
            _animalBotName.gameObject.SetActive(!hideBottomAnimal);
            _animalBotDesc.gameObject.SetActive(!hideBottomAnimal);

            // Without a campaign manager both animals count as discovered and the stamp objects
            // keep their prefab state; HandbookHandler.AllUnlocked forces discovery and stamps on.
            if (MonoSingleton<CampaignStateManager>.Instance)
            {
                //Hide or show based on discovery
                if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.AnimalDiscovered(topAnimalType) || HandbookHandler.AllUnlocked)
                {
                    ShowTopDiscovered();
                }
                else
                {
                    ShowTopUndiscovered();
                }
                if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.AnimalDiscovered(botAnimalType) || HandbookHandler.AllUnlocked)
                {
                    ShowBotDiscovered();
                }
                else
                {
                    ShowBotUndiscovered();
                }

                //Get and show stamped sprite based on whether animal is in ideal habitats
                if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.AnimalIdealHappy(topAnimalType) || HandbookHandler.AllUnlocked)
                {
                    ShowTopHappy();
                }
                else
                {
                    ShowTopNotHappy();
                }
                if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.AnimalIdealHappy(botAnimalType) || HandbookHandler.AllUnlocked)
                {
                    ShowBotHappy();
                }
                else
                {
                    ShowBotNotHappy();
                }
            }
            else
            {
                ShowTopDiscovered();
                ShowBotDiscovered();
            }

            // Runs after the profile checks so it overrides them; it leaves the happiness stamps
            // as the checks set them.
            if(forceAppearLocked && !Application.isPlaying)
            {
                ShowTopUndiscovered();
                ShowBotUndiscovered();
            }

            // Must follow the Show calls, since heading auto-sizing reads the discovery flags they
            // set.
            AdjustHeadingSize();
            SetDescriptionOverride();
        }

        /// <summary>
        /// Sets the flag read by IsTopDiscovered and AdjustHeadingSize, and shows the real icon,
        /// art and localized name keyed by the animal type.
        /// </summary>
        private void ShowTopDiscovered()
        {            
            _isTopDiscovered = true;
            _animalIconTop.sprite = topAnimalIcon;
            _animalImageTop.sprite = topAnimalSprite;            
            UpdateTextWithStringLookup(_animalTopName, string.Format("Animal.{0}.Name", topAnimalType.ToString()));
        }
        /// <summary>
        /// The placeholder icon uses the same page-number seed as both slots, so top and bottom
        /// undiscovered icons on one page match.
        /// </summary>
        private void ShowTopUndiscovered()
        {
            _isTopDiscovered = false;
            _animalImageTop.sprite = topAnimalSpriteUndiscovered;
            _animalIconTop.sprite = undiscoveredIcons[new System.Random(pageNumber).Next(0, undiscoveredIcons.Length - 1)];
            UpdateTextWithStringLookup(_animalTopName, "Animal.Undiscovered.Name");
        }
        private void ShowBotDiscovered()
        {
            _isBotDiscovered = true;
            _animalIconBot.sprite = botAnimalIcon;
            _animalImageBot.sprite = botAnimalSprite;           
            UpdateTextWithStringLookup(_animalBotName, string.Format("Animal.{0}.Name", botAnimalType.ToString()));
        }
        private void ShowBotUndiscovered()
        {
            _isBotDiscovered = false;
            _animalImageBot.sprite = botAnimalSpriteUndiscovered;            
            _animalIconBot.sprite = undiscoveredIcons[new System.Random(pageNumber).Next(0, undiscoveredIcons.Length - 1)];
            UpdateTextWithStringLookup(_animalBotName, "Animal.Undiscovered.Name");
        }

        /// <summary>
        /// A null stamp sprite leaves whatever sprite the stamp image already has and only makes it
        /// visible.
        /// </summary>
        private void ShowTopHappy()
        {
            if (topAnimalStamp)
                _animalStampTop.sprite = topAnimalStamp;
            _animalStampTop.gameObject.SetActive(true);
        }
        private void ShowTopNotHappy()
        {
            _animalStampTop.gameObject.SetActive(false);
        }
        private void ShowBotHappy()
        {
            if (botAnimalStamp)
                _animalStampBot.sprite = botAnimalStamp;
            _animalStampBot.gameObject.SetActive(true);
        }
        private void ShowBotNotHappy()
        {
            _animalStampBot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Recomputes both description sizes from the prefab defaults for the current language,
        /// with 12 as the base line spacing.
        /// </summary>
        private void SetDescriptionOverride()
        {
            _animalTopDesc.fontSize = GetFontSizeForCurrentLanguage(_defaultDescSizeTop);

            _animalTopDesc.lineSpacing = GetLineSpacingForCurrentLanguage(12f);
            _animalBotDesc.fontSize = GetFontSizeForCurrentLanguage(_defaultDescSizeBottom);
            _animalBotDesc.lineSpacing = GetLineSpacingForCurrentLanguage(12f);
        }

        protected override string GetPageName()
        {
            return String.Format("{0} {1}/{2} page {3}", pageNumber, topAnimalType, botAnimalType, GetLRStr);
        }

        /// <summary>
        /// Produces tab, page number, tab, localized name, for example "\t12\tName"; it uses the
        /// real name even when the animal is undiscovered.
        /// </summary>
        public string GetIndexEntryTop()
        {
            String tabChar = GetTabCharacter();
            return String.Format("{0}{1}{2}{3}", tabChar, pageNumber, tabChar, MonoSingleton<StringsController>.Instance.GetStringOrDefault(string.Format("Animal.{0}.Name", topAnimalType.ToString())));
        }

        public string GetIndexEntryBot()
        {
            String tabChar = GetTabCharacter();
            return String.Format("{0}{1}{2}{3}", tabChar, pageNumber, tabChar, MonoSingleton<StringsController>.Instance.GetStringOrDefault(string.Format("Animal.{0}.Name", botAnimalType.ToString())));
        }

        /// <summary>
        /// The text fields are found again if unset, so this can run before Awake or Initialize has
        /// assigned them.
        /// </summary>
        protected override void OnLanguageChanged(AvailableLanguages newLanguage)
        {
            if (!_animalTopName)
            {
                _animalTopName = transform.Find("AnimalTopName").GetComponent<TextMeshProUGUI>();
            }
            if (!_animalTopDesc)
            {
                _animalTopDesc = transform.Find("AnimalTopDesc").GetComponent<TextMeshProUGUI>();
            }
            if (!_animalBotName)
            {
                _animalBotName = transform.Find("AnimalBotName").GetComponent<TextMeshProUGUI>();
            }
            if (!_animalBotDesc)
            {
                _animalBotDesc = transform.Find("AnimalBotDesc").GetComponent<TextMeshProUGUI>();
            }

            AdjustHeadingSize();
            SetDescriptionOverride();
        }

        /// <summary>
        /// Auto-sizing is on only for a listed language and a discovered animal; the placeholder
        /// name keeps the fixed default size, which is restored on each call.
        /// </summary>
        private void AdjustHeadingSize()
        {
            bool autoSizeTop = autoSizeTopHeadingLocals.Contains(_stringsController.CurrentLanguage) && _isTopDiscovered;
            _animalTopName.enableAutoSizing = autoSizeTop;
            _animalTopName.fontSize = _defaultHeadingSizeTop;

            bool autoSizeBottom = autoSizeBottomHeadingLocals.Contains(_stringsController.CurrentLanguage) && _isBotDiscovered;
            _animalBotName.enableAutoSizing = autoSizeBottom;
            _animalBotName.fontSize = _defaultHeadingSizeBottom;
        }

        /// <summary>
        /// Parameterless entry point that initializes and also updates page numbers.
        /// </summary>
        public void Init()
        {
            Initialize(true);
        }
    }
}
