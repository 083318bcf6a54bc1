using System;
using System.Collections.Generic;
using Controller;
using RenmeVia.PlatformHandlers;
using TMPro;
using UnityEngine;
using Utils;

namespace View.HandbookPrototype
{
    /// <summary>
    /// One page of the handbook. Pages lie on top of each other at the book's centre; the page
    /// number decides the side (odd pages on the left, even on the right, page 0 alone on the
    /// right). A turn folds the leaving page shut against the spine over the first half of the
    /// duration and unfolds the arriving page over the second half.
    /// </summary>
    public abstract class HandbookPage : MonoBehaviour
    {
        /// <summary>
        /// Text sizes and widths for one language, where its words need other room than the
        /// layout's defaults.
        /// </summary>
        [Serializable]
        public class LanguageTextOverride
        {
            public AvailableLanguages language;
            public float fontSizeMultiplier = 1f;
            public bool overrideLineSpacing;
            public float lineSpacing;
            public bool enableRegionGoalLabelWidthOverride;
            public float biomeTextWidth;
            public float animalTextWidth;
            public float climateTextWidth;
        }

        public int pageNumber;
        public float turnDuration;

        [SerializeField]
        protected List<LanguageTextOverride> overrideTextLocale = new List<LanguageTextOverride>();

        protected StringsController _stringsController;

        private RectTransform _rectTransform;
        private bool _listeningForLanguage;

        // Turn animation: the fold goes from 0 (flat) to 1 (edge-on at the spine).
        private bool _turning;
        private bool _leaving;
        private float _turnTime;
        private float _turnLength;

        public RectTransform RectTransform
        {
            get
            {
                if (_rectTransform == null)
                    _rectTransform = transform as RectTransform;
                return _rectTransform;
            }
        }

        public bool IsLeft => pageNumber % 2 == 1;

        protected string GetLRStr => IsLeft ? "L" : "R";

        protected bool _IsMobileHandbook
        {
            get
            {
                var handler = GetComponentInParent<HandbookHandler>();
                return handler != null && handler.IsMobile;
            }
        }

        protected virtual void Awake()
        {
            _stringsController = StringsController.Instance;
            SetupStringLookups();
            if (_stringsController != null && !_listeningForLanguage)
            {
                _stringsController.LanguageChanged += OnLanguageChanged;
                _listeningForLanguage = true;
            }
        }

        protected virtual void OnDestroy()
        {
            if (_listeningForLanguage && _stringsController != null)
                _stringsController.LanguageChanged -= OnLanguageChanged;
            _listeningForLanguage = false;
        }

        /// <summary>
        /// Fills the page from the current state. With updatePageNumbers the page's object is
        /// renamed after its number and side.
        /// </summary>
        public virtual void Initialize(bool updatePageNumbers)
        {
            if (_stringsController == null)
                _stringsController = StringsController.Instance;
            if (updatePageNumbers)
                gameObject.name = GetPageName();
        }

        /// <summary>
        /// Finds the page's texts and their string lookups; runs once, on Awake.
        /// </summary>
        protected virtual void SetupStringLookups()
        {
        }

        protected virtual void OnLanguageChanged(AvailableLanguages newLanguage)
        {
        }

        protected virtual string GetPageName()
        {
            return $"{pageNumber} Page {GetLRStr}";
        }

        /// <summary>
        /// The page's line in the index; null for pages that are not listed.
        /// </summary>
        public virtual string GetIndexEntry()
        {
            return null;
        }

        protected StringLookup GetOrCreateStringLookup(TextMeshProUGUI text)
        {
            return StringLookupExtensions.GetOrCreateStringLookup(text);
        }

        protected void UpdateTextWithStringLookup(TextMeshProUGUI text, string key)
        {
            GetOrCreateStringLookup(text).UpdateKeyAndRefresh(key);
        }

        /// <summary>
        /// The default size scaled by the first override for the current language.
        /// </summary>
        protected float GetFontSizeForCurrentLanguage(float defaultSize)
        {
            var entry = GetOverrideForCurrentLanguage();
            return entry != null ? defaultSize * entry.fontSizeMultiplier : defaultSize;
        }

        protected float GetLineSpacingForCurrentLanguage(float defaultSpacing)
        {
            var entry = GetOverrideForCurrentLanguage();
            return entry != null && entry.overrideLineSpacing ? entry.lineSpacing : defaultSpacing;
        }

        /// <summary>
        /// Separates the columns of an index line.
        /// </summary>
        protected string GetTabCharacter()
        {
            return "\t";
        }

        /// <summary>
        /// Shows the page flat on its side of the spread, or hides it.
        /// </summary>
        public void ShowPage(bool show)
        {
            _turning = false;
            SetFold(0f);
            gameObject.SetActive(show);
        }

        /// <summary>
        /// Shows the page flat underneath the pages that are turning.
        /// </summary>
        public void ShowPageBehind()
        {
            ShowPage(true);
        }

        /// <summary>
        /// Turning towards later pages: a right page leaves, a left page arrives.
        /// </summary>
        public void TurnRight(float duration)
        {
            StartTurn(!IsLeft, duration);
        }

        /// <summary>
        /// Turning towards earlier pages: a left page leaves, a right page arrives.
        /// </summary>
        public void TurnLeft(float duration)
        {
            StartTurn(IsLeft, duration);
        }

        private void StartTurn(bool leaving, float duration)
        {
            gameObject.SetActive(true);
            // The turning pages are drawn over the pages shown behind them.
            transform.SetAsLastSibling();
            _leaving = leaving;
            _turnLength = Mathf.Max(0f, duration);
            _turnTime = 0f;
            _turning = true;
            SetFold(leaving ? 0f : 1f);
            if (_turnLength <= 0f)
                FinishTurn();
        }

        private void Update()
        {
            if (!_turning)
                return;

            _turnTime += Time.deltaTime;
            var half = _turnLength * 0.5f;
            if (_leaving)
            {
                SetFold(Mathf.Clamp01(_turnTime / half));
            }
            else
            {
                SetFold(1f - Mathf.Clamp01((_turnTime - half) / half));
            }

            if (_turnTime >= _turnLength)
                FinishTurn();
        }

        private void FinishTurn()
        {
            _turning = false;
            if (_leaving)
            {
                SetFold(0f);
                gameObject.SetActive(false);
            }
            else
            {
                SetFold(0f);
            }
        }

        /// <summary>
        /// Rotates the page about the spine: 0 lies flat, 1 stands edge-on. Left pages fold the
        /// other way round.
        /// </summary>
        private void SetFold(float fold)
        {
            var angle = 90f * fold * (IsLeft ? -1f : 1f);
            transform.localRotation = Quaternion.Euler(0f, angle, 0f);
        }

        private LanguageTextOverride GetOverrideForCurrentLanguage()
        {
            if (_stringsController == null || overrideTextLocale == null)
                return null;
            foreach (var entry in overrideTextLocale)
            {
                if (entry != null && entry.language == _stringsController.CurrentLanguage)
                    return entry;
            }
            return null;
        }
    }
}
