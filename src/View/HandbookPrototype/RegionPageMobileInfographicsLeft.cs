/*
 * Runs the left-hand region infographics page, which holds the tier-1 and tier-2 instruction
 * texts. SetupStringLookups finds both texts, binds them to string lookups and stores tier 1's
 * font size as the shared base. Initialize then sets the texture and page number, assigns the
 * instruction keys, scales both fonts for the current language, and locks or unlocks the page.
 * OnLanguageChanged rescales the fonts once the lookups exist. HighlightTier colours the current
 * tier black and greys the other, striking through any tier already passed.
 */
using System;
using Framework;
using Global;
using Model;
using RenmeVia.PlatformHandlers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.TransformExtensions;

namespace View.HandbookPrototype
{
    public class RegionPageMobileInfographicsLeft : HandbookPage
    {
        public Region regionType = default;

        public Mission missionType = default;

        public Texture pageTexture = default;

        private bool _isUnlocked = false;
        /// <summary>
        /// A prior Unlock, an unlocked mission, a missing campaign manager or the global
        /// all-unlocked flag each make this true.
        /// </summary>
        public bool IsUnlockedInGame => _isUnlocked || IsUnlocked() || HandbookHandler.AllUnlocked;

        public GameObject tier1 = default;
        public GameObject tier2 = default;
        public Texture[] lockedImages = default;
        public RawImage pageImage = default;
        public bool forceAppearLocked = false;

        private RawImage _pageImage;
        private TextMeshProUGUI _pageNumberText;

        private TextMeshProUGUI _tier1Text;
        private TextMeshProUGUI _tier2Text;
        
        [SerializeField] private bool adjustThaiFontSize = false;
        private StringLookup _tier1TextStringLookup = null;
        private StringLookup _tier2TextStringLookup = null;
        private float defaultTextSize = 24;
        private Color _grey = new Color(0.6f, 0.6f, 0.6f, 0.6f);
        private Color _defaultCol;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnLanguageChanged(AvailableLanguages newLanguage)
        {
            base.OnLanguageChanged(newLanguage);

            // Either lookup may still be null if the language changes before SetupStringLookups
            // has run.
            if (_tier1TextStringLookup == null || _tier2TextStringLookup == null)
            {
                return;
            }

            // Both texts scale from the one base size taken from tier 1, so they stay the same
            // size as each other.
            _tier1TextStringLookup.text.fontSize = GetFontSizeForCurrentLanguage(defaultTextSize);
            _tier2TextStringLookup.text.fontSize = GetFontSizeForCurrentLanguage(defaultTextSize);
        }

        protected override void SetupStringLookups()
        {
            _tier1Text = transform.FindDeepChild("Tier1Description").GetComponent<TextMeshProUGUI>();
            _tier2Text = transform.FindDeepChild("Tier2Description").GetComponent<TextMeshProUGUI>();

            _tier1TextStringLookup = GetOrCreateStringLookup(_tier1Text);
            _tier2TextStringLookup = GetOrCreateStringLookup(_tier2Text);
            
            // Only tier 1's size is recorded, and tier 2 is sized from this same value.
            defaultTextSize = _tier1TextStringLookup.text.fontSize;
        }


        private void Start()
        {
            _tier1Text = transform.FindDeepChild("Tier1Description").GetComponent<TextMeshProUGUI>();
            // Finds the tier-1 text again and caches its starting colour in _defaultCol.
            _defaultCol = _tier1Text.color;
        }

        public override void Initialize(bool updatePageNumbers)
        {
            base.Initialize(updatePageNumbers);
            _pageImage = GetComponent<RawImage>();
            _pageNumberText = transform.Find("PageNumber").GetComponent<TextMeshProUGUI>();

            _pageImage.texture = pageTexture;
            
            // These calls dereference both lookups, so SetupStringLookups must have run before
            // Initialize.
            _tier1TextStringLookup.UpdateKeyAndRefresh($"Ui.Handbook.{regionType}.Tier1Instruction");
            _tier2TextStringLookup.UpdateKeyAndRefresh($"Ui.Handbook.{regionType}.Tier2Instruction");

            // Scaling is repeated here, so a page initialized after a language switch still gets
            // the right size.
            _tier1TextStringLookup.text.fontSize = GetFontSizeForCurrentLanguage(defaultTextSize);
            _tier2TextStringLookup.text.fontSize = GetFontSizeForCurrentLanguage(defaultTextSize);
            
            _pageNumberText.text = $"1.{pageNumber:D2}";
            if (IsUnlockedInGame)
            {
                Unlock();
            }
            else
            {
                Lock();
            }

            if (forceAppearLocked && !Application.isPlaying)
            {
                Lock();
            }         
        }
        
        protected override string GetPageName()
        {
            return $"{pageNumber} {regionType} page {GetLRStr}";
        }

        public void HighlightTier(int tier)
        {
            // Tier 1: tier 1 black and tier 2 grey, both plain. Tier 2: tier 1 grey and wrapped in
            // <s>…</s> strikethrough, tier 2 black. Tier 3: both grey and struck through. Any
            // other value changes nothing. For example, HighlightTier(2) with a tier-1 string
            // "Plant trees" shows "<s>Plant trees</s>".
            switch (tier)
            {
                case 1:
                    _tier1Text.color = Color.black;
                    _tier2Text.color = _grey;
                    // Text is written straight from StringsController, bypassing the string
                    // lookups, so the strikethrough tags can be wrapped around it.
                    _tier1Text.text = MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault($"Ui.Handbook.{regionType}.Tier1Instruction");
                    _tier2Text.text = MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault($"Ui.Handbook.{regionType}.Tier2Instruction");
                    // The field is reassigned with whatever SetUpFont returns, so later calls work
                    // on that component.
                    _tier1Text = _stringsController.SetUpFont(_tier1Text, true);

                    _tier2Text = _stringsController.SetUpFont(_tier2Text, true);
                    break;
                case 2:
                    _tier1Text.color = _grey;
                    _tier2Text.color = Color.black;
                    _tier1Text.text = $"<s>{MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault($"Ui.Handbook.{regionType}.Tier1Instruction")}</s>";
                    _tier2Text.text = MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault($"Ui.Handbook.{regionType}.Tier2Instruction");
                    _tier1Text = _stringsController.SetUpFont(_tier1Text, true);

                    _tier2Text = _stringsController.SetUpFont(_tier2Text, true);
                    break;
                case 3:
                    _tier1Text.color = _grey;
                    _tier2Text.color = _grey;
                    _tier1Text.text = $"<s>{MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault($"Ui.Handbook.{regionType}.Tier1Instruction")}</s>";
                    _tier2Text.text = $"<s>{MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault($"Ui.Handbook.{regionType}.Tier2Instruction")}</s>";
                    _tier1Text = _stringsController.SetUpFont(_tier1Text, true);

                    _tier2Text = _stringsController.SetUpFont(_tier2Text, true);
                    break;
            }
        }
        private bool IsUnlocked()
        {
            if (!MonoSingleton<CampaignStateManager>.Instance)
            {
                // Without a campaign manager, every mission counts as unlocked.
                return true;
            }

            return MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.unlockedMissions
                .Contains(missionType);
        }

        private void Lock()
        {
            _isUnlocked = false;
            tier1.gameObject.SetActive(false);
            tier2.gameObject.SetActive(false);
            // Seeded by pageNumber, so the same placeholder shows each time; lockedImages must not
            // be empty.
            pageImage.texture = lockedImages[new System.Random(pageNumber).Next(0, lockedImages.Length - 1)];
        }
        private void Unlock()
        {
            _isUnlocked = true;
            tier1.gameObject.SetActive(true);
            tier2.gameObject.SetActive(true);
            // Restores the real texture and shows both tier blocks again.
            pageImage.texture = pageTexture;
        }

        public void Init()
        {
            // Always initializes with page-number updating turned on.
            Initialize(true);
        }
    }
}
