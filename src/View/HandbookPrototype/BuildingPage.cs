/*
 * Fills one handbook page for a building type: its texture, localized name, description with hint,
 * and a page number. Awake caches the child widgets and default font sizes, SetupStringLookups
 * wraps the title in a StringLookup, and Initialize sets the content and side margins before
 * locking or unlocking the page. Unlocking depends on the profile's unlocked buildings or
 * HandbookHandler.AllUnlocked. OnLanguageChanged rebuilds the text and reapplies heading and
 * description sizing, and layout differs between left and right pages and between the mobile and
 * desktop handbook.
 */
using System;
using System.Collections.Generic;
using Framework;
using Global;
using RenmeVia.PlatformHandlers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Utils;
using static Utils.TransformExtensions.TransformDeepChildExtension;
using Controller;

namespace View.HandbookPrototype
{
    public class BuildingPage : HandbookPage
    {
        [SerializeField]
        private List<AvailableLanguages> autoSizeHeadingLocals = new List<AvailableLanguages>();
        [SerializeField]
        private Vector4 defaultHeadingMargin = Vector4.zero;
        /// <summary>
        /// TextMeshPro margins are left, top, right, bottom, so Arabic headings get 45 units on the
        /// right.
        /// </summary>
        [SerializeField]
        private Vector4 arabicHeadingMargin = new Vector4(0, 0, 45, 0);
        /// <summary>
        /// The serialized value is replaced in Awake by the description component's own font size.
        /// </summary>
        [SerializeField]
        private float defaultDescriptionTextSize = 28f;
        /// <summary>
        /// Languages whose description uses reducedDescriptionTextSize instead of the
        /// language-scaled default.
        /// </summary>
        [SerializeField]
        private List<AvailableLanguages> reduceDescriptionSizeForLanguage;
        [SerializeField]
        private float reducedDescriptionTextSize;
        
        public Texture buildingTex;
        public Sprite sidebarSprite;
        public Model.Type buildingType;
        public Sprite[] paragraphMarks;
        public Texture[] lockedPageImagesLeft;
        public Texture[] lockedPageImagesRight;

        public bool forceAppearLocked;
        private bool _isDiscovered;

        /// <summary>
        /// True once Unlock has run, or whenever the profile lists the building as unlocked, even
        /// if the page was locked later.
        /// </summary>
        public bool IsDiscovered { get => _isDiscovered || MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.unlockedBuildings.Contains(buildingType); }

        private RawImage _buildingImage;
        private Image _sideBarImageLeft;
        private Image _sideBarImageRight;
        private Image _paragraphMarkLeft;
        private Image _paragraphMarkRight;
        private TextMeshProUGUI _titleText;
        private TextMeshProUGUI _pageNumberText;
        private TextMeshProUGUI _descriptionText;
        private StringLookup titleTextStringLookup;
        private float defaultHeadingSize;
        private float _defaultDescriptionFontSize;

        protected override void Awake()
        {            
            _sideBarImageLeft = transform.Find("SidebarImageLeft").GetComponent<Image>();
            _sideBarImageRight = transform.Find("SidebarImageRight").GetComponent<Image>();
            _paragraphMarkLeft = transform.Find("ParagraphMarkLeft").GetComponent<Image>();
            _paragraphMarkRight = transform.Find("ParagraphMarkRight").GetComponent<Image>();
            _pageNumberText = transform.Find("PageNumber").GetComponent<TextMeshProUGUI>();
            _titleText = transform.Find("Title").GetComponent<TextMeshProUGUI>();
            _descriptionText = transform.Find("Description").GetComponent<TextMeshProUGUI>();
            // Caching before base.Awake keeps the authored sizes before any sizing logic alters
            // them.
            defaultDescriptionTextSize = _descriptionText.fontSize;
            defaultHeadingSize = _titleText.fontSize;
            base.Awake();
        }

        protected override void SetupStringLookups()
        {
            titleTextStringLookup = GetOrCreateStringLookup(_titleText);
            // The title field is redirected to the text component the lookup controls, so later
            // title changes act on that component.
            _titleText = titleTextStringLookup.text;
        }

        /// <summary>
        /// Text is rebuilt first and the description size set last, so the size applies to the
        /// refreshed text.
        /// </summary>
        protected override void OnLanguageChanged(AvailableLanguages newLanguage)
        {                    
            SetDescriptionAndPageNumber();
            AdjustHeadingSize();
            AdjustDescriptionSize();
        }

        private void AdjustDescriptionSize()
        {
            // A null language list skips all description sizing, including the language-scaled
            // default.
            if (_descriptionText == null || reduceDescriptionSizeForLanguage == null)
                return;

            // The default is applied first; a listed language then overrides it with the fixed
            // reduced size.
            _descriptionText.fontSize = GetFontSizeForCurrentLanguage(defaultDescriptionTextSize);

            if (reduceDescriptionSizeForLanguage.Contains(_stringsController.CurrentLanguage))
            {
                _descriptionText.fontSize = reducedDescriptionTextSize;
                return;
            }
        }

        private void AdjustHeadingSize()
        {
            if (titleTextStringLookup == null)
            {
                return;
            }

            // StringLookup adjusts instantly with default size.
            // Wants to adjust heading size after string lookup is adjusted
            TextMeshProUGUI titleTextComponent = titleTextStringLookup.text;
            bool autoSize = autoSizeHeadingLocals.Contains(_stringsController.CurrentLanguage);
            // Arabic titles get the right-hand margin to suit right-aligned text, and all other
            // languages get the default margin.
            bool rightAligned = _stringsController.IsArabic;
            titleTextComponent.enableAutoSizing = autoSize;
            titleTextComponent.fontSize = defaultHeadingSize;
            titleTextComponent.margin = rightAligned ? arabicHeadingMargin : defaultHeadingMargin;
        }

        private void SetDescriptionAndPageNumber()
        {
            // Joins the intro and the hint keyed by building type with one space; SetUpFont's
            // returned component is stored back in the field.
            _descriptionText.text = _stringsController.GetStringOrDefault(string.Format("Building.{0}.HandbookIntro", buildingType)) + " " + _stringsController.GetStringOrDefault(string.Format("Building.{0}.HandbookHint", buildingType));
            _descriptionText = _stringsController.SetUpFont(_descriptionText);
            // With pageNumber 5 this gives "2.05".
            _pageNumberText.text = string.Format("2.{0:D2}", pageNumber);
            _pageNumberText = _stringsController.SetUpFont(_pageNumberText);
            _descriptionText.lineSpacing = GetLineSpacingForCurrentLanguage(12f);
        }

        public override void Initialize(bool updatePageNumbers)
        {
            base.Initialize(updatePageNumbers);
            _buildingImage = GetComponent<RawImage>();
            _buildingImage.texture = buildingTex;
            // Requires titleTextStringLookup to be set already by SetupStringLookups; the name key
            // is built from the building type.
            titleTextStringLookup.UpdateKeyAndRefresh(string.Format("Building.{0}.Name", buildingType));
            SetDescriptionAndPageNumber();
            if (_titleText == null)
            {
                _titleText = transform.Find("Title").GetComponent<TextMeshProUGUI>();
            }

            // Margins and sidebar choice are set before Lock or Unlock, which only toggle the
            // GameObjects and keep these settings.
            SetMargins();
            AdjustHeadingSize();
            
            //Hide or show based on discovery
            if (MonoSingleton<CampaignStateManager>.Instance)
            {
                if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.unlockedBuildings.Contains(buildingType) || HandbookHandler.AllUnlocked)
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
                Unlock();
            }

            // Applied after the profile check so the editor preview can show the locked look
            // outside play mode.
            if (forceAppearLocked && !Application.isPlaying)
            {
                Lock();
            }
        }

        /// <summary>
        /// On the desktop handbook the sidebar sits on the page's outer edge: a left page uses the
        /// left sidebar and 180 units of left margin with 50 on the right, and a right page mirrors
        /// this. The mobile handbook skips sidebars and the title and description margins, changing
        /// only the page number.
        /// </summary>
        private void SetMargins()
        {
            if (IsLeft)
            {
                if (!_IsMobileHandbook)
                {
                    _sideBarImageLeft.enabled = true;
                    _sideBarImageRight.enabled = false;
                    _sideBarImageLeft.sprite = sidebarSprite;
                    _titleText.GetComponent<RectTransform>().SetLeftMargin(180);
                    _titleText.GetComponent<RectTransform>().SetRightMargin(50);
                    _descriptionText.GetComponent<RectTransform>().SetLeftMargin(180);
                    _descriptionText.GetComponent<RectTransform>().SetRightMargin(50);
                }

                _pageNumberText.GetComponent<RectTransform>().SetLeftMargin(180);
                _pageNumberText.GetComponent<RectTransform>().SetRightMargin(50);
            }
            else
            {
                if (!_IsMobileHandbook)
                {
                    _sideBarImageRight.enabled = true;
                    _sideBarImageLeft.enabled = false;
                    _sideBarImageRight.sprite = sidebarSprite;
                    _titleText.GetComponent<RectTransform>().SetRightMargin(180);
                    _titleText.GetComponent<RectTransform>().SetLeftMargin(50);
                    _descriptionText.GetComponent<RectTransform>().SetRightMargin(180);
                    _descriptionText.GetComponent<RectTransform>().SetLeftMargin(50);
                }

                _pageNumberText.GetComponent<RectTransform>().SetRightMargin(180);
                _pageNumberText.GetComponent<RectTransform>().SetLeftMargin(50);
            }
        }

        /// <summary>
        /// Picks a locked texture for the page's side, seeded by page number so it is stable, and
        /// hides the title, description, sidebars and paragraph marks.
        /// </summary>
        private void Lock()
        {
            _isDiscovered = false;
            if (IsLeft)
            {
                _buildingImage.texture = lockedPageImagesLeft[new System.Random(pageNumber).Next(0, lockedPageImagesLeft.Length - 1)];
            }
            else
            {
                _buildingImage.texture = lockedPageImagesRight[new System.Random(pageNumber).Next(0, lockedPageImagesRight.Length - 1)];
            }
            _titleText.gameObject.SetActive(false);
            _descriptionText.gameObject.SetActive(false);
            _sideBarImageLeft.gameObject.SetActive(false);
            _sideBarImageRight.gameObject.SetActive(false);
            _paragraphMarkLeft.gameObject.SetActive(false);
            _paragraphMarkRight.gameObject.SetActive(false);
        }
        private void Unlock()
        {
            _isDiscovered = true;
            _buildingImage.texture = buildingTex;
            
            _titleText.gameObject.SetActive(true);
            _descriptionText.gameObject.SetActive(true);
            
            // Both sidebar GameObjects are activated, but SetMargins enabled only one Image, so
            // only the outer-side sidebar shows.
            if (!_IsMobileHandbook)
            {
                _sideBarImageLeft.gameObject.SetActive(true);
                _sideBarImageRight.gameObject.SetActive(true);
                _paragraphMarkLeft.gameObject.SetActive(false);
                _paragraphMarkRight.gameObject.SetActive(false);
            }
            else
            {
                _paragraphMarkLeft.gameObject.SetActive(true);
            }
        }
        private void LateUpdate()
        {
        }

        private void UpdateParagraphMark()
        {
            if (IsLeft)
            {
                if (_titleText.textInfo.lineCount == 1) //one line for paragraph mark            
                {
                    _paragraphMarkRight.enabled = true;
                    _paragraphMarkLeft.enabled = false;
                    _paragraphMarkRight.sprite = paragraphMarks[new System.Random(pageNumber).Next(0, paragraphMarks.Length - 1)];
                    return;
                }
                _paragraphMarkLeft.enabled = false;
                _paragraphMarkRight.enabled = false;
            }
            else
            {
                if (_titleText.textInfo.lineCount == 1)
                {
                    _paragraphMarkLeft.enabled = true;
                    _paragraphMarkRight.enabled = false;
                    _paragraphMarkLeft.sprite = paragraphMarks[new System.Random(pageNumber).Next(0, paragraphMarks.Length - 1)];
                    return;
                }
                _paragraphMarkLeft.enabled = false;
                _paragraphMarkRight.enabled = false;
            }
        }

        protected override string GetPageName()
        {
            return String.Format("{0} {1} page {2}", pageNumber, buildingType, GetLRStr);
        }

        /// <summary>
        /// Tab, page number, tab, localized building name; the name is shown even for a locked
        /// building.
        /// </summary>
        public override string GetIndexEntry()
        {
            String tabChar = GetTabCharacter();
            return String.Format("{0}{1}{2}{3}", tabChar, pageNumber, tabChar, MonoSingleton<StringsController>.Instance.GetStringOrDefault(string.Format("Building.{0}.Name", buildingType)));
        }

        public void Init()
        {
            Initialize(true);
        }
    }
}
