/*
 * Drives one handbook page for a mission. It fills three tier instruction texts from localized
 * keys and shows either those texts or a locked placeholder image, depending on campaign unlock
 * state. It highlights the player's current progression tier by greying later tiers and striking
 * through earlier ones. Initialize sets up components and lock state and may call HighlightTier.
 * HighlightTier with animated set stores a pending tier, which OnEnable turns into
 * TierAnimationRoutine. That routine reveals and strikes text a few characters per frame while
 * page turning is blocked, and any mouse button or key press jumps straight to the final
 * formatting through EndAnimation.
 */
using System;
using System.Collections;
using System.Text;
using Controller;
using DG.Tweening;
using Global;
using Model;
using Model.State;
using RenmeVia.PlatformHandlers;
using Utils;
using Utils.TransformExtensions;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace View.HandbookPrototype
{
    public class RegionPageRight : HandbookPage
    {
        /// <summary>
        /// Only used to build the page's name in GetPageName.
        /// </summary>
        public Region regionType;

        /// <summary>
        /// Selects the localization keys (Ui.Handbook.&lt;mission&gt;.TierNInstruction) and the
        /// unlock check. It also decides whether HighlightTier formats this page or resets it to
        /// plain colours.
        /// </summary>
        public Mission missionType;

        public Texture pageTexture;

        public GameObject tier1;

        public GameObject tier2;

        public GameObject tier3;

        /// <summary>
        /// Placeholder textures for a locked page; Lock picks one from the page number.
        /// </summary>
        public Texture[] lockedImages;

        /// <summary>
        /// Target of the texture swap in Lock and Unlock. Initialize separately gives the RawImage
        /// on this object the pageTexture.
        /// </summary>
        public RawImage pageImage;

        [SerializeField] SoundManager.EffectSoundBank strikethroughLoop;

        [SerializeField] SoundManager.EffectSoundBank writingLoop;

        /// <summary>
        /// Tier waiting to be animated when the page is next enabled; -1 means nothing is queued.
        /// HighlightTier sets it, and EndAnimation or a non-animated highlight resets it.
        /// </summary>
        private int _queueAnimationTier = -1;
        /// <summary>
        /// Looping sound handles are kept so EndAnimation can stop whichever loop is still playing
        /// when the animation is cut short.
        /// </summary>
        private SoundManager.EffectSoundInstance _strikethroughInstance;
        private SoundManager.EffectSoundInstance _writingInstance;

        /// <summary>
        /// Grey at 60% alpha, used for tiers that are not the current one.
        /// </summary>
        Color _grey = new Color(.6f, .6f, .6f, .6f);

        private RawImage _pageImage;
        private TextMeshProUGUI _pageNumberText;
        private TextMeshProUGUI _tier1Text;
        private TextMeshProUGUI _tier2Text;
        private TextMeshProUGUI _tier3Text;
        bool _isUnlocked;
        /// <summary>
        /// True if a previous Unlock cached the state, if the mission is in the campaign's unlocked
        /// list, or if the handbook-wide AllUnlocked flag is set.
        /// </summary>
        public bool IsUnlockedInGame => _isUnlocked || IsUnlocked() || HandbookHandler.AllUnlocked;
        /// <summary>
        /// Edit-mode only: when the application is not playing, Initialize forces the locked look.
        /// </summary>
        public bool forceAppearLocked;

        /// <summary>
        /// Baselines captured in Start from the tier-1 text. Language font sizing scales from the
        /// size, and HighlightTier restores the colour.
        /// </summary>
        private float _defaultTextSize;
        private Color _defaultCol;

        protected override void Awake()
        {
            base.Awake();
        }

        void Start()
        {
            // Caches the tier-1 text's authored colour and font size before any highlight or
            // language change alters them.
            _tier1Text = transform.FindDeepChild("Tier1Description").GetComponent<TextMeshProUGUI>();
            _defaultCol = _tier1Text.color;
            _defaultTextSize = _tier1Text.fontSize;
        }

        public override void Initialize(bool updatePageNumbers)
        {
            base.Initialize(updatePageNumbers);
            _pageImage = GetComponent<RawImage>();
            _pageNumberText = transform.Find("PageNumber").GetComponent<TextMeshProUGUI>();
            _tier1Text = transform.FindDeepChild("Tier1Description").GetComponent<TextMeshProUGUI>();
            _tier2Text = transform.FindDeepChild("Tier2Description").GetComponent<TextMeshProUGUI>();
            _tier3Text = transform.FindDeepChild("Tier3Description").GetComponent<TextMeshProUGUI>();

            _pageImage.texture = pageTexture;
            UpdateTextWithStringLookup(_tier1Text, $"Ui.Handbook.{missionType}.Tier1Instruction");
            UpdateTextWithStringLookup(_tier2Text, $"Ui.Handbook.{missionType}.Tier2Instruction");
            UpdateTextWithStringLookup(_tier3Text, $"Ui.Handbook.{missionType}.Tier3Instruction");
            // Formats the number as chapter 1 plus a two-digit page, e.g. pageNumber 7 gives
            // "1.07".
            _pageNumberText.text = $"1.{pageNumber:D2}";

            // Unlock or Lock also refreshes the cached _isUnlocked flag that IsUnlockedInGame
            // reads.
            if (IsUnlockedInGame)
            {
                Unlock();
            }
            else
            {
                Lock();
            }

            // Runs after the normal lock choice, so outside play mode it overrides an unlocked
            // page.
            if (forceAppearLocked && !Application.isPlaying)
            {
                Lock();
            }

            // A non-animated highlight of the current progression tier, which also clears any
            // queued animation. It is skipped when the page is locked or no GameController exists.
            if (Application.isPlaying && _isUnlocked && GameController.Instance)
            {
                HighlightTier(GameController.Instance.GameState.progressionState.ProgressionTier);
            }
            
            // Applies a language-dependent size, derived from the captured default size, and a
            // base line spacing of 12 to every tier text that was found.
            float newFontSize = GetFontSizeForCurrentLanguage(_defaultTextSize);
            float newLineSpacing = GetLineSpacingForCurrentLanguage(12f);
            
            if (_tier1Text != null)
            {
                _tier1Text.fontSize = newFontSize;
                _tier1Text.lineSpacing = newLineSpacing;
            }
            if (_tier2Text != null)
            {
                _tier2Text.fontSize = newFontSize;
                _tier2Text.lineSpacing = newLineSpacing;
            }
            if (_tier3Text != null)
            {
                _tier3Text.fontSize = newFontSize;
                _tier3Text.lineSpacing = newLineSpacing;
            }
        }
        
        /// <summary>
        /// Repeats the scaling from the end of Initialize, so a language switch resizes the tier
        /// texts without reinitializing the page.
        /// </summary>
        protected override void OnLanguageChanged(AvailableLanguages newLanguage)
        {
            base.OnLanguageChanged(newLanguage);
            
            float newFontSize = GetFontSizeForCurrentLanguage(_defaultTextSize);
            float newLineSpacing = GetLineSpacingForCurrentLanguage(12f);
            
            if (_tier1Text != null)
            {
                _tier1Text.fontSize = newFontSize;
                _tier1Text.lineSpacing = newLineSpacing;
            }
            if (_tier2Text != null)
            {
                _tier2Text.fontSize = newFontSize;
                _tier2Text.lineSpacing = newLineSpacing;
            }
            if (_tier3Text != null)
            {
                _tier3Text.fontSize = newFontSize;
                _tier3Text.lineSpacing = newLineSpacing;
            }
        }

        protected override string GetPageName()
        {
            // E.g. pageNumber 7 gives "7 <region> <mission> page " followed by GetLRStr.
            return $"{pageNumber} {regionType} {missionType} page {GetLRStr}";
        }

        /// <summary>
        /// Rewrites the three tier texts: the given tier gets the default colour, later tiers turn
        /// grey, and earlier tiers turn grey and are wrapped in &lt;s&gt; strikethrough tags. A
        /// tier outside 1 to 3 leaves texts and colours untouched but still runs font setup and
        /// queueing.
        /// </summary>
        public void HighlightTier(int tier, bool animated = false)
        {
            // Pages for other missions show all tiers in the default colour and return early,
            // leaving text, fonts and the animation queue as they were.
            if (missionType != GameController.Instance.GameState.missionKey)
            {
                _tier3Text.color = _tier2Text.color = _tier1Text.color = _defaultCol;
                return;
            }
            else
            {
                switch (tier)
                {
                    case 1:
                        _tier1Text.color = _defaultCol;
                        _tier2Text.color = _tier3Text.color = _grey;
                        _tier1Text.text = _stringsController.GetStringOrDefault($"Ui.Handbook.{missionType}.Tier1Instruction");
                        _tier2Text.text = _stringsController.GetStringOrDefault($"Ui.Handbook.{missionType}.Tier2Instruction");
                        _tier3Text.text = _stringsController.GetStringOrDefault($"Ui.Handbook.{missionType}.Tier3Instruction");
                        break;
                    case 2:
                        _tier1Text.color = _tier3Text.color = _grey;
                        _tier2Text.color = _defaultCol;
                        // TierAnimationRoutine relies on this exact "<s>" and "</s>" wrapping,
                        // since it strips three leading and four trailing characters.
                        _tier1Text.text = $"<s>{_stringsController.GetStringOrDefault($"Ui.Handbook.{missionType}.Tier1Instruction")}</s>";
                        _tier2Text.text = _stringsController.GetStringOrDefault($"Ui.Handbook.{missionType}.Tier2Instruction");
                        _tier3Text.text = _stringsController.GetStringOrDefault($"Ui.Handbook.{missionType}.Tier3Instruction");
                        break;
                    case 3:
                        _tier1Text.color = _tier2Text.color = _grey;
                        _tier3Text.color = _defaultCol;
                        _tier1Text.text = $"<s>{_stringsController.GetStringOrDefault($"Ui.Handbook.{missionType}.Tier1Instruction")}</s>";
                        _tier2Text.text = $"<s>{_stringsController.GetStringOrDefault($"Ui.Handbook.{missionType}.Tier2Instruction")}</s>";
                        _tier3Text.text = _stringsController.GetStringOrDefault($"Ui.Handbook.{missionType}.Tier3Instruction");
                        break;
                }
            }
            // The component SetUpFont returns replaces each cached field, so later code works on
            // whatever it returns.
            _tier1Text = _stringsController.SetUpFont(_tier1Text, true);
            _tier2Text = _stringsController.SetUpFont(_tier2Text, true);
            _tier3Text = _stringsController.SetUpFont(_tier3Text, true);

            // Animation is only queued for non-Arabic text, and it plays when OnEnable next runs.
            // Otherwise the static formatting above is final.
            if (animated && !_stringsController.IsArabic)
            {
                _queueAnimationTier = tier;
            }
            else
            {
                _queueAnimationTier = -1;
            }
        }

        void OnEnable()
        {
            // Plays a tier animation that HighlightTier queued while the page was inactive.
            if (_queueAnimationTier != -1)
            {
                StartCoroutine(TierAnimationRoutine(_queueAnimationTier));
            }
        }

        /// <summary>
        /// Animates the move to a tier. For tier 1 it types in the tier-1 text. For tiers 2 and 3
        /// it first strikes through the previous tier, fades that tier to grey over one second,
        /// then types in the new tier's text. It starts from the text HighlightTier already wrote,
        /// and on normal completion it calls EndAnimation and unblocks turning.
        /// </summary>
        IEnumerator TierAnimationRoutine(int tier)
        {
            // For tier 2 or 3 the tier-1 text already carries "<s>...</s>", so [3..^4] removes the
            // tags, e.g. "<s>Plant</s>" becomes "Plant". Tier 3 does the same for the tier-2 text.
            string origText1 = tier < 2 ? _tier1Text.text : _tier1Text.text[3..^4];
            string origText2 = tier < 3 ? _tier2Text.text : _tier2Text.text[3..^4];
            string origText3 = _tier3Text.text;

            // An opening tag whose RRGGBBAA colour has alpha 00, so every character after it is
            // drawn invisible.
            string colStart = "<color=#00000000>";
            string strikeEnd  = "</s>";

            // Minimum time per step for typing and striking. At a typical 60 fps one frame (about
            // 0.0167 s) already exceeds both, so each step waits a single frame.
            const float timeFrameWait = .005f;
            const float timeCharWait = .002f;

            // Prevents page turns while the text is being rewritten.
            HandbookHandler.Instance.BlockTurning();

            switch (tier)
            {
                case 1:
                    var sb = new StringBuilder(origText1.Length * 2);
                    // The text starts fully hidden: colStart, then the whole text, then </color>.
                    sb.AppendFormat("{0}{1}{2}", colStart, origText1, "</color>");
                    var colStartLength = colStart.Length;
                    var len = 0;

                    _writingInstance = writingLoop.Play();

                    while (len < origText1.Length)
                    {
                        // Moves the transparent-colour tag forward: remove it from its old index,
                        // advance len, and insert it at the new index, so the first len characters
                        // are visible.
                        sb.Remove(len, colStartLength);

                        // The step is deltaTime*200 rounded, with a minimum of one character. At
                        // 60 fps that is about 3 characters per frame, and it never passes the end
                        // of the text.
                        len = Mathf.Min(len + Mathf.Max(1, Mathf.RoundToInt(Time.deltaTime * 200f)), origText1.Length);

                        sb.Insert(len, colStart);

                        _tier1Text.text = sb.ToString();

                        // If the next hidden character is a space, the loop steps again without
                        // waiting, so spaces cost no frame.
                        if (len >= origText1.Length || origText1[len] != ' ')
                        {
                            var remainingTime = timeFrameWait;
                            while (remainingTime >= 0f)
                            {
                                // Any click or key press ends the animation at its final
                                // formatting.
                                if (InputDetected())
                                {
                                    EndAnimation(tier);
                                    yield break;
                                }

                                remainingTime -= Time.deltaTime;
                                yield return null;
                            }
                        }
                    }
                    _writingInstance.StopAndDestroy();
                    break;
                case 2:
                    // Starts as an empty "<s></s>" pair followed by the plain tier-1 text.
                    var sbStrikethrough = new StringBuilder(origText1.Length * 3);
                    sbStrikethrough.AppendFormat("{0}{1}{2}", "<s>", strikeEnd, origText1);
                    // Restores full colour so the strike is visible; the text fades to grey once
                    // the strike finishes.
                    _tier1Text.color = _defaultCol;

                    var i = 0;
                    // Hides the tier-2 text while tier 1 is struck through; the typing loop below
                    // rebuilds it from origText2.
                    _tier2Text.text = $"<color=#00000000>{_tier2Text.text}</color>";

                    _strikethroughInstance = strikethroughLoop.Play();

                    while (i < origText1.Length)
                    {
                        // Removes the four-character "</s>" that sits after "<s>" plus i
                        // characters, then reinserts it after the new i. For example, i=3 on
                        // "Plant trees" gives "<s>Pla</s>nt trees".
                        sbStrikethrough.Remove(3 + i, 4);

                        i = Mathf.Min(i + Mathf.Max(1, Mathf.RoundToInt(Time.deltaTime * 200f)), origText1.Length);

                        sbStrikethrough.Insert(3 + i, strikeEnd);

                        _tier1Text.text = sbStrikethrough.ToString();

                        if (i >= origText1.Length || origText1[i] != ' ')
                        {
                            // Striking waits the shorter per-character time instead of the typing
                            // wait.
                            var remainingTime = timeCharWait;
                            while (remainingTime >= 0f)
                            {
                                if (InputDetected())
                                {
                                    EndAnimation(tier);
                                    yield break;
                                }

                                remainingTime -= Time.deltaTime;
                                yield return null;
                            }
                        }
                    }
                    _strikethroughInstance.StopAndDestroy();
                    // DOTween fade of the struck tier to the past-tier grey over one second.
                    _tier1Text.DOColor(_grey, 1f);

                    var sb2 = new StringBuilder(origText2.Length * 2);
                    sb2.AppendFormat("{0}{1}{2}", colStart, origText2, "</color>");
                    var colStartLength2 = colStart.Length;
                    var len2 = 0;

                    _writingInstance = writingLoop.Play();

                    while (len2 < origText2.Length)
                    {
                        sb2.Remove(len2, colStartLength2);

                        len2 = Mathf.Min(len2 + Mathf.Max(1, Mathf.RoundToInt(Time.deltaTime * 200f)), origText2.Length);

                        sb2.Insert(len2, colStart);

                        _tier2Text.text = sb2.ToString();

                        if (len2 >= origText2.Length || origText2[len2] != ' ')
                        {
                            var remainingTime = timeFrameWait;
                            while (remainingTime >= 0f)
                            {
                                if (InputDetected())
                                {
                                    EndAnimation(tier);
                                    yield break;
                                }

                                remainingTime -= Time.deltaTime;
                                yield return null;
                            }
                        }
                    }
                    _writingInstance.StopAndDestroy();
                    break;
                case 3:
                    // Repeats the tier-2 steps one tier further: strike tier 2, grey it, then type
                    // in tier 3.
                    var sbStrikethrough2 = new StringBuilder(origText2.Length * 3);
                    sbStrikethrough2.AppendFormat("{0}{1}{2}", "<s>", strikeEnd, origText2);
                    _tier2Text.color = _defaultCol;

                    var j = 0;
                    _tier3Text.text = $"<color=#00000000>{_tier3Text.text}</color>";

                    _strikethroughInstance = strikethroughLoop.Play();

                    while (j < origText2.Length)
                    {
                        sbStrikethrough2.Remove(3 + j, 4);

                        j = Mathf.Min(j + Mathf.Max(1, Mathf.RoundToInt(Time.deltaTime * 200f)), origText2.Length);

                        sbStrikethrough2.Insert(3 + j, strikeEnd);

                        _tier2Text.text = sbStrikethrough2.ToString();

                        if (j >= origText2.Length || origText2[j] != ' ')
                        {
                            var remainingTime = timeCharWait;
                            while (remainingTime >= 0f)
                            {
                                if (InputDetected())
                                {
                                    EndAnimation(tier);
                                    yield break;
                                }

                                remainingTime -= Time.deltaTime;
                                yield return null;
                            }
                        }
                    }
                    _strikethroughInstance.StopAndDestroy();
                    _tier2Text.DOColor(_grey, 1f);

                    var sb3 = new StringBuilder(origText3.Length * 2);
                    sb3.AppendFormat("{0}{1}{2}", colStart, origText3, "</color>");
                    var colStartLength3 = colStart.Length;
                    var len3 = 0;

                    _writingInstance = writingLoop.Play();

                    while (len3 < origText3.Length)
                    {
                        sb3.Remove(len3, colStartLength3);

                        len3 = Mathf.Min(len3 + Mathf.Max(1, Mathf.RoundToInt(Time.deltaTime * 200f)), origText3.Length);

                        sb3.Insert(len3, colStart);

                        _tier3Text.text = sb3.ToString();

                        if (len3 >= origText3.Length || origText3[len3] != ' ')
                        {
                            var remainingTime = timeFrameWait;
                            while (remainingTime >= 0f)
                            {
                                if (InputDetected())
                                {
                                    EndAnimation(tier);
                                    yield break;
                                }

                                remainingTime -= Time.deltaTime;
                                yield return null;
                            }
                        }
                    }
                    _writingInstance.StopAndDestroy();
                    break;
            }

            // Applies HighlightTier's final formatting, clears the queue and stops any sound still
            // playing.
            EndAnimation(tier);

            HandbookHandler.Instance.UnblockTurning();
        }

        /// <summary>
        /// True on the frame any mouse button or any keyboard key goes down, read from the Input
        /// System's current devices.
        /// </summary>
        bool InputDetected()
        {
            return Mouse.current.leftButton.wasPressedThisFrame || Mouse.current.rightButton.wasPressedThisFrame ||
                   Mouse.current.middleButton.wasPressedThisFrame || Keyboard.current.anyKey.wasPressedThisFrame;
        }

        void EndAnimation(int tier)
        {
            // A non-animated highlight rewrites the text with the final strike tags and colours
            // and resets the queue.
            HighlightTier(tier);
            _queueAnimationTier = -1;
            // Skips handles that are null or already report IsPooled, so a loop the routine
            // stopped is not stopped again.
            if (_writingInstance != null && !_writingInstance.IsPooled)
            {
                _writingInstance.StopAndDestroy();
            }
            if (_strikethroughInstance != null && !_strikethroughInstance.IsPooled)
            {
                _strikethroughInstance.StopAndDestroy();
            }
        }

        bool IsUnlocked()
        {
            // Without a CampaignStateManager instance the page counts as unlocked; otherwise the
            // mission must be in the player's unlocked missions.
            return !CampaignStateManager.Instance ||
                   CampaignStateManager.Instance.PlayerProfileState.metaProgressState.unlockedMissions.Contains(
                       missionType);
        }

        /// <summary>
        /// Hides all three tier objects, swaps in a placeholder texture and clears the cached
        /// unlock flag.
        /// </summary>
        void Lock()
        {
            _isUnlocked = false;
            tier1.gameObject.SetActive(false);
            tier2.gameObject.SetActive(false);
            tier3.gameObject.SetActive(false);
            // Seeding System.Random with pageNumber gives a page the same placeholder on every
            // call. Next's upper bound is exclusive, so the index ranges from 0 to Length-2. A
            // single image gives Next(0,0) = 0, and an empty array makes Next throw.
            pageImage.texture = lockedImages[new System.Random(pageNumber).Next(0, lockedImages.Length - 1)];
        }

        /// <summary>
        /// Shows the tier objects, restores the page texture and caches the unlocked state.
        /// </summary>
        void Unlock()
        {
            _isUnlocked = true;
            tier1.gameObject.SetActive(true);
            tier2.gameObject.SetActive(true);
            tier3.gameObject.SetActive(true);
            pageImage.texture = pageTexture;
        }

        /// <summary>
        /// Public entry point that runs a full Initialize with page-number updating.
        /// </summary>
        public void Init()
        {
            Initialize(true);
        }
    }
}
