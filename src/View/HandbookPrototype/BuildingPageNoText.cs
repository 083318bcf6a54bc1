/*
 * Shows one building's handbook page. On initialization it sets the page image and a "2.NN" page
 * number, mirrors the number's margins for left or right pages, and then picks locked or unlocked
 * art. A page is unlocked when the campaign's meta progress has the building unlocked, when
 * HandbookHandler.AllUnlocked is set, or when no CampaignStateManager exists. forceAppearLocked
 * turns the page locked, but only outside play mode. Lock and Unlock swap textures and keep
 * _isDiscovered in step, and IsDiscovered combines that flag with the live unlock state.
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
    public class BuildingPageNoText : HandbookPage
    {
        public Texture buildingTex = default;
        public Model.Type buildingType = default;
        public Sprite[] paragraphMarks = default;
        public Texture[] lockedPageImagesLeft = default;
        public Texture[] lockedPageImagesRight = default;
        public RawImage toAdditionallyLock;
        public Texture unlockedForm;
        public bool forceAppearLocked = false;

        private bool _isDiscovered = false;
        /// <summary>
        /// True once Unlock has run, or whenever meta progress reports the building unlocked, so a
        /// page locked at initialization still reads as discovered after the profile unlocks it.
        /// </summary>
        public bool IsDiscovered => _isDiscovered || MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.IsBuildingUnlocked(buildingType);

        private RawImage _buildingImage;
        private TextMeshProUGUI _pageNumberText;

        protected override void Awake()
        {
            base.Awake();
        }

        private bool IsMonorailNode()
        {
            return buildingType == Model.Type.MonorailPylon;
        }

        public override void Initialize(bool updatePageNumbers)
        {
            base.Initialize(updatePageNumbers);
            
            _buildingImage = GetComponent<RawImage>();
            _pageNumberText = transform.Find("PageNumber").GetComponent<TextMeshProUGUI>();

            _buildingImage.texture = buildingTex;
            // D2 pads to at least two digits: page 7 gives "2.07" and page 12 gives "2.12".
            _pageNumberText.text = $"2.{pageNumber:D2}";

            // Left pages put the wide 180 margin on the left and right pages put it on the right,
            // mirroring the number across the spread.
            if (IsLeft)
            {
                _pageNumberText.GetComponent<RectTransform>().SetLeftMargin(180);
                _pageNumberText.GetComponent<RectTransform>().SetRightMargin(50);
            }
            else
            {
                _pageNumberText.GetComponent<RectTransform>().SetRightMargin(180);
                _pageNumberText.GetComponent<RectTransform>().SetLeftMargin(50);
            }

            // Reset unlocks only if we're in game.
            if (MonoSingleton<CampaignStateManager>.Instance)
            {
                if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.IsBuildingUnlocked(buildingType) 
                    || HandbookHandler.AllUnlocked)
                {
                    Unlock();   
                }
                else
                {
                    Lock();
                }  
            }
            else
            {
                // With no CampaignStateManager instance, every building page shows unlocked.
                Unlock();
            }

            // Runs last, so it overrides whichever state was chosen above, and only when not
            // playing, so a running game is unaffected.
            if (forceAppearLocked && !Application.isPlaying)
            {
                Lock();
            }
        }

        private void Lock()
        {
            _isDiscovered = false;

            if (IsLeft)
            {
                // The generator is seeded with pageNumber, so a given page picks the same locked
                // image every time it is built; an empty array makes Next throw.
                _buildingImage.texture = lockedPageImagesLeft[new System.Random(pageNumber).Next(0, lockedPageImagesLeft.Length - 1)];
            }
            else
            {
                _buildingImage.texture = lockedPageImagesRight[new System.Random(pageNumber).Next(0, lockedPageImagesRight.Length - 1)];
            }

            if (toAdditionallyLock != null)
            {
                // The extra image always takes its locked art from the right-hand set with the
                // same seed, whichever side the page is on.
                toAdditionallyLock.texture = lockedPageImagesRight[new System.Random(pageNumber).Next(0, lockedPageImagesRight.Length - 1)];
            }
        }

        private void Unlock()
        {
            _isDiscovered = true;
            // Puts back the real building texture, which Lock may have replaced.
            _buildingImage.texture = buildingTex;
            if (toAdditionallyLock != null)
            {
                toAdditionallyLock.texture = unlockedForm;
            }
        }
        protected override string GetPageName()
        {
            return $"{pageNumber} {buildingType} page {GetLRStr}";
        }

        public override string GetIndexEntry()
        {
            // Tab, page number, tab, then the localized building name from the key
            // Building.<type>.Name.
            return $"\t{pageNumber}\t{MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault($"Building.{buildingType}.Name")}";
        }

        /// <summary>
        /// Parameterless shortcut that always initializes with page-number updating turned on.
        /// </summary>
        public void Init()
        {
            Initialize(true);
        }
    }
}
