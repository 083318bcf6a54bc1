/*
 * Drives the right-hand region infographics page, which carries the localized tier-3 instruction
 * text and a footer image. Awake grabs the tier-3 text. Initialize sets the textures, footer
 * sprite and page number, binds the text to a string lookup, stores its font size as the base for
 * language scaling, and then locks or unlocks the page. The page is unlocked when the mission is
 * among the profile's unlocked missions, when no CampaignStateManager exists, or when
 * HandbookHandler.AllUnlocked is set. forceAppearLocked forces locked art outside play mode.
 * HighlightTier greys or darkens the tier-3 text.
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
    public class RegionPageInfographicsRight : HandbookPage
    {
        public Region regionType = default;

        public Mission missionType = default;

        public Texture pageTexture = default;

        private bool _isUnlocked = false;
        /// <summary>
        /// Evaluated live: besides a prior Unlock, it re-queries the profile and the global
        /// all-unlocked flag on every read.
        /// </summary>
        public bool IsUnlockedInGame => _isUnlocked || IsUnlocked() || HandbookHandler.AllUnlocked;

        public Sprite pageFooter = default;
        public GameObject tier3 = default;
        public GameObject pageFooterImage = default;
        public Texture[] lockedImages = default;
        public RawImage pageImage = default;
        public bool forceAppearLocked = false;

        private RawImage _pageImage;
        private TextMeshProUGUI _pageNumberText;
        
        private TextMeshProUGUI _tier3Text;
        
        [SerializeField] private bool adjustThaiFontSize = false;
        private StringLookup _tier3TexStringLookup = null;
        private Image _pageFooter;
        private float defaultTextSize = 24;
        private Color _grey = new Color(0.6f, 0.6f, 0.6f, 0.6f);
        private Color _defaultCol;

        protected override void Awake()
        {
            base.Awake();
            _tier3Text = transform.FindDeepChild("Tier3Description").GetComponent<TextMeshProUGUI>();
        }

        protected override void OnLanguageChanged(AvailableLanguages newLanguage)
        {
            base.OnLanguageChanged(newLanguage);

            // A language change can arrive before Initialize has created the lookup; this guard
            // keeps the font update from dereferencing null.
            if (_tier3TexStringLookup == null)
            {
                return;
            }

            // Scales from the size stored in Initialize rather than the current size, so repeated
            // language switches don't compound.
            _tier3TexStringLookup.text.fontSize = GetFontSizeForCurrentLanguage(defaultTextSize);
        }

        public override void Initialize(bool updatePageNumbers)
        {
            base.Initialize(updatePageNumbers);
            _pageImage = GetComponent<RawImage>();
            _pageNumberText = transform.Find("PageNumber").GetComponent<TextMeshProUGUI>();
            _pageImage.texture = pageTexture;
            _pageFooter = transform.Find("Image").GetComponent<Image>();
            _pageFooter.sprite = pageFooter;

            _tier3Text = transform.FindDeepChild("Tier3Description").GetComponent<TextMeshProUGUI>();
            _tier3TexStringLookup = GetOrCreateStringLookup(_tier3Text);
            _tier3TexStringLookup.UpdateKeyAndRefresh($"Ui.Handbook.{regionType}.Tier3Instruction");
            // Stored as the base size that OnLanguageChanged scales from.
            defaultTextSize = _tier3TexStringLookup.text.fontSize;
            
            // Page 3 becomes "1.03"; region pages use the "1." prefix, building pages use "2.".
            _pageNumberText.text = $"1.{pageNumber:D2}";
            if (IsUnlockedInGame)
            {
                Unlock();
            }
            else
            {
                Lock();
            }

            // Applied after the normal decision so it wins, but only outside play mode.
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
            // Tiers 1 and 2 grey the tier-3 text and tier 3 turns it black, with the key refreshed
            // in each case; any other value leaves the text untouched.
            switch (tier)
            {
                case 1:
                    _tier3Text.color = _grey;
                    _tier3TexStringLookup.UpdateKeyAndRefresh($"Ui.Handbook.{regionType}.Tier3Instruction");
                    break;
                case 2:
                    _tier3Text.color = _grey;
                    _tier3TexStringLookup.UpdateKeyAndRefresh($"Ui.Handbook.{regionType}.Tier3Instruction");
                    break;
                case 3:
                    _tier3Text.color = Color.black;
                    _tier3TexStringLookup.UpdateKeyAndRefresh($"Ui.Handbook.{regionType}.Tier3Instruction");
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
            tier3.gameObject.SetActive(false);
            pageFooterImage.gameObject.SetActive(false);
            // Writes to the serialized pageImage, not the RawImage found on this object. The
            // generator is seeded by pageNumber, so each page keeps the same placeholder, and
            // lockedImages must not be empty.
            pageImage.texture = lockedImages[new System.Random(pageNumber).Next(0, lockedImages.Length - 1)];
        }
        private void Unlock()
        {
            _isUnlocked = true;
            tier3.gameObject.SetActive(true);
            pageFooterImage.gameObject.SetActive(true);
            // Restores the real page texture that Lock replaced.
            pageImage.texture = pageTexture;
        }

        public void Init()
        {
            Initialize(true);
        }
    }
}
