/*
 * Renders the region description page: the mission name as title, a localized region description,
 * a sidebar sprite and a "1.NN" page number. SetupStringLookups binds the title and description
 * texts to string lookups, and Initialize then points those lookups at their keys, so
 * SetupStringLookups must run first. A page is unlocked when its mission is unlocked, when no
 * CampaignStateManager exists, or when HandbookHandler.AllUnlocked is set. Locking hides the text
 * and sidebar and swaps in placeholder art. GetIndexEntry lists the page under the mission's name.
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

namespace View.HandbookPrototype
{
    public class RegionPageMobileDescription : HandbookPage
    {
        public Region regionType = default;

        public Mission missionType = default;

        public Texture pageTexture = default;

        public Sprite sidebarSprite = default;
        public GameObject title = default;
        public GameObject description = default;
        public Texture[] lockedImages = default;
        public RawImage pageImage = default;
        public bool forceAppearLocked = false;

        private bool _isUnlocked = false;
        public bool IsUnlockedInGame => _isUnlocked || IsUnlocked() || HandbookHandler.AllUnlocked;

        private RawImage _pageImage;
        private Image _sideBarImageLeft;
        private TextMeshProUGUI _titleText;
        private TextMeshProUGUI _pageNumberText;
        private TextMeshProUGUI _descriptionText;
        private StringLookup _titleTextStringLookup = null;
        private StringLookup _descriptionTextStringLookup = null;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void SetupStringLookups()
        {
            // Children are found by exact name; if Title or Description is renamed, Find returns
            // null and the GetComponent call throws.
            _titleText = transform.Find("Title").GetComponent<TextMeshProUGUI>();
            _descriptionText = transform.Find("Description").GetComponent<TextMeshProUGUI>();
            _titleTextStringLookup = GetOrCreateStringLookup(_titleText);
            _descriptionTextStringLookup = GetOrCreateStringLookup(_descriptionText);

        }

        public override void Initialize(bool updatePageNumbers)
        {
            base.Initialize(updatePageNumbers);
            _pageImage = GetComponent<RawImage>();
            _sideBarImageLeft = transform.Find("Image").GetComponent<Image>();
            _pageNumberText = transform.Find("PageNumber").GetComponent<TextMeshProUGUI>();

            _pageImage.texture = pageTexture;

            // The title uses the mission's name key, the same one GetIndexEntry reads.
            _titleTextStringLookup.UpdateKeyAndRefresh($"Mission.{missionType}.Name");

            _descriptionTextStringLookup.UpdateKeyAndRefresh($"Ui.Handbook.{regionType}.RegionDescription");

            _pageNumberText.text = $"1.{pageNumber:D2}";

            _sideBarImageLeft.sprite = sidebarSprite;

            if (IsUnlockedInGame)
            {
                Unlock();
            }
            else
            {
                Lock();
            }

            // Applied last so it overrides the state above, and only outside play mode.
            if (forceAppearLocked && !Application.isPlaying)
            {
                Lock();
            }

        }


        protected override string GetPageName()
        {
            return $"{pageNumber} {regionType} page {GetLRStr}";
        }
        private bool IsUnlocked()
        {
            if (!MonoSingleton<CampaignStateManager>.Instance)
            {
                // No campaign manager means every mission counts as unlocked.
                return true;
            }

            return MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.unlockedMissions
                .Contains(missionType);
        }

        private void Lock()
        {
            _isUnlocked = false;
            title.gameObject.SetActive(false);
            description.gameObject.SetActive(false);
            // Seeded by pageNumber, so the placeholder stays stable for each page; lockedImages
            // must not be empty.
            pageImage.texture = lockedImages[new System.Random(pageNumber).Next(0, lockedImages.Length - 1)];
            // _sideBarImageLeft is assigned only in Initialize, so Lock must not run before it.
            _sideBarImageLeft.gameObject.SetActive(false);
        }
        private void Unlock()
        {
            _isUnlocked = true;
            title.gameObject.SetActive(true);
            description.gameObject.SetActive(true);
            pageImage.texture = pageTexture;
            _sideBarImageLeft.gameObject.SetActive(true);
        }

        public override string GetIndexEntry()
        {
            // Tab, page number, tab, then the localized mission name.
            return $"\t{pageNumber}\t{MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault($"Mission.{missionType}.Name")}";
        }

        public void Init()
        {
            Initialize(true);
        }
    }
}
