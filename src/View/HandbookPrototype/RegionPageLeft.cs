/*
 * Builds the left-hand region page of the handbook for one mission: its title, description, page
 * number, background texture and three progress bars for biomes, animals and climate.
 * SetupStringLookups binds the text fields and records their default font sizes and label widths.
 * Initialize fills in the localized keys, applies per-language sizing and reads the mission's
 * completion data. It then shows the page or swaps in a locked placeholder. OnLanguageChanged
 * reapplies the same sizing from the stored defaults, so the defaults must be captured before any
 * language change.
 */
using System.Collections.Generic;
using Controller;
using DG.Tweening;
using Framework;
using Global;
using Model;
using RenmeVia.PlatformHandlers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Application = UnityEngine.Application;

namespace View.HandbookPrototype {
	public class RegionPageLeft : HandbookPage {
		public Region regionType;
		public Mission missionType;

		public Texture pageTexture;

		public TextMeshProUGUI biomes;
		public TextMeshProUGUI animals;
		public TextMeshProUGUI climate;
		public Image biomesFill;
		public Image animalFill;
		public Image climateFill;

		public GameObject title;
		public GameObject description;
		public GameObject progress;

		public Texture[] lockedImages;

		public RawImage pageImage;

		public bool forceAppearLocked;

		/// <summary>
		/// Languages in this list get TextMeshPro auto-sizing on the title; other languages keep
		/// the fixed heading size.
		/// </summary>
		[SerializeField] private List<AvailableLanguages> autoSizeHeadingLocals = new List<AvailableLanguages>();

		private float _defaultHeadingTextSize;
		
		/// <summary>
		/// Once Unlock has run, _isUnlocked keeps this true even if the campaign state later
		/// reports the mission as locked.
		/// </summary>
		public bool IsUnlockedInGame => _isUnlocked || IsUnlocked() || HandbookHandler.AllUnlocked;

		private bool _isUnlocked;
		private RawImage _pageImage;
		private TextMeshProUGUI _titleText;
		private TextMeshProUGUI _pageNumberText;
		private TextMeshProUGUI _descriptionText;

		private StringLookup biomesStringLookup;
		private StringLookup animalsStringLookup;
		private StringLookup climateStringLookup;
		private StringLookup titleTextStringLookup;
		private StringLookup descriptionStringLookup;

		private float _defaultTextSize;
		private float _defaultBiomeSize;
		private float _defaultAnimalSize;
		private float _defaultClimateSize;

		protected override void Awake() {
			base.Awake();
			if (!_titleText) {
				_titleText = transform.Find("Title").GetComponent<TextMeshProUGUI>();
			}

			// The heading size is read from the prefab here so that later language switches can
			// restore it after auto-sizing changed it.
			_defaultHeadingTextSize = _titleText.fontSize;
		}

		protected override void OnLanguageChanged(AvailableLanguages newLanguage) {
			base.OnLanguageChanged(newLanguage);
			// A null lookup means SetupStringLookups has not run yet, so the stored default sizes
			// would still be zero and must not be applied.
			if(descriptionStringLookup == null) return;
			descriptionStringLookup.text.fontSize = GetFontSizeForCurrentLanguage(_defaultTextSize);
			descriptionStringLookup.text.lineSpacing = GetLineSpacingForCurrentLanguage(12);
			// Widths are always computed from the widths captured at setup, not from the current
			// ones, so repeated language changes do not compound.
			biomes.rectTransform.SetLocalWidth(GetTextSizeWidthForBiomes(_defaultBiomeSize));
			animals.rectTransform.SetLocalWidth(GetTextSizeWidthForAnimals(_defaultAnimalSize));
			climate.rectTransform.SetLocalWidth(GetTextSizeWidthForClimates(_defaultClimateSize));

			if (!_titleText) {
				_titleText = transform.Find("Title").GetComponent<TextMeshProUGUI>();
			}

			_titleText.enableAutoSizing = autoSizeHeadingLocals.Contains(newLanguage);
			// The size is reset after toggling auto-size, so leaving an auto-size language returns
			// the title to its original size rather than the last auto-fitted one.
			_titleText.fontSize = _defaultHeadingTextSize;
		}

		protected override void SetupStringLookups() {
			biomesStringLookup = GetOrCreateStringLookup(biomes);
			animalsStringLookup = GetOrCreateStringLookup(animals);
			climateStringLookup = GetOrCreateStringLookup(climate);
			_titleText = transform.Find("Title").GetComponent<TextMeshProUGUI>();
			_descriptionText = transform.Find("Description").GetComponent<TextMeshProUGUI>();
			titleTextStringLookup = GetOrCreateStringLookup(_titleText);
			descriptionStringLookup = GetOrCreateStringLookup(_descriptionText);
			// These defaults are the baselines that every later per-language adjustment scales
			// from or falls back to.
			_defaultTextSize = descriptionStringLookup.text.fontSize;
			_defaultBiomeSize = biomes.rectTransform.GetLocalWidth();
			_defaultAnimalSize = animals.rectTransform.GetLocalWidth();
			_defaultClimateSize = climate.rectTransform.GetLocalWidth();
		}

		public override void Initialize(bool updatePageNumbers) {
			base.Initialize(updatePageNumbers);
			_pageImage = GetComponent<RawImage>();
			_pageNumberText = transform.Find("PageNumber").GetComponent<TextMeshProUGUI>();
			// The D2 format pads to two digits, so page 7 shows as "1.07".
			_pageNumberText.text = $"1.{pageNumber:D2}";
			_pageImage.texture = pageTexture;

			// The calls below dereference the lookups created in SetupStringLookups, which must
			// already have run.
			titleTextStringLookup.UpdateKeyAndRefresh($"Mission.{missionType}.Name");
			descriptionStringLookup.UpdateKeyAndRefresh($"Ui.Handbook.{missionType}.RegionDescription");
			descriptionStringLookup.text.fontSize = GetFontSizeForCurrentLanguage(_defaultTextSize);
			descriptionStringLookup.text.lineSpacing = GetLineSpacingForCurrentLanguage(12);
			biomes.rectTransform.SetLocalWidth(GetTextSizeWidthForBiomes(_defaultBiomeSize));
			animals.rectTransform.SetLocalWidth(GetTextSizeWidthForAnimals(_defaultAnimalSize));
			climate.rectTransform.SetLocalWidth(GetTextSizeWidthForClimates(_defaultClimateSize));

			if (!_titleText) {
				_titleText = transform.Find("Title").GetComponent<TextMeshProUGUI>();
			}

			_titleText.enableAutoSizing = autoSizeHeadingLocals.Contains(_stringsController.CurrentLanguage);
			_titleText.fontSize = _defaultHeadingTextSize;

			// Without a campaign manager, the progress labels and fills keep whatever they held
			// before.
			if (MonoSingleton<CampaignStateManager>.Instance) {
				var missionCompletion =
					MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState
						.GetMissionCompletionData(missionType, true);

				biomesStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Biomes",
					$"{missionCompletion.biomesCompleted.Count}/{missionCompletion.biomesAll.Count}");
				biomesFill.fillAmount = missionCompletion.GetBiomesProgress();

				animalsStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Animals",
					$"{missionCompletion.animalsIdealHappy.Count}/{missionCompletion.animalsAll.Count}");
				animalFill.fillAmount = missionCompletion.GetAnimalsProgress();

				climateStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Climate",
					$"{missionCompletion.climateCompleted.Count}/{missionCompletion.climateAll.Count}");
				climateFill.fillAmount = missionCompletion.GetClimateProgress();
			}

			if (IsUnlockedInGame) {
				Unlock();
			} else {
				Lock();
			}

			// Outside play mode IsUnlocked reports true because no campaign manager exists, so
			// this flag lets the editor preview the locked look.
			if (forceAppearLocked && !Application.isPlaying) Lock();
		}

		protected override string GetPageName() {
			return $"{pageNumber} {regionType} page {GetLRStr}";
		}

		private bool IsUnlocked() {
			// A missing campaign manager counts as unlocked.
			return MonoSingleton<CampaignStateManager>.Instance == null || MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.unlockedMissions.Contains(missionType);
		}

		private void Lock() {
			_isUnlocked = false;
			title.gameObject.SetActive(false);
			description.gameObject.SetActive(false);
			progress.gameObject.SetActive(false);
			// Seeding Random with the page number makes the same page pick the same locked image
			// on every call.
			pageImage.texture = lockedImages[new System.Random(pageNumber).Next(0, lockedImages.Length - 1)];
		}

		private void Unlock() {
			_isUnlocked = true;
			title.gameObject.SetActive(true);
			description.gameObject.SetActive(true);
			progress.gameObject.SetActive(true);
			pageImage.texture = pageTexture;
		}

		protected float GetTextSizeWidthForBiomes(float defaultWidth)
		{
			// The first override entry for the current language with the width flag set wins. For
			// example, a matching entry with biomeTextWidth 180 sets the label to 180 whatever the
			// prefab width was.
			foreach (var l in overrideTextLocale)
			{
				if (l.language == _stringsController.CurrentLanguage && l.enableRegionGoalLabelWidthOverride)
				{
					return l.biomeTextWidth;
				}
			}

			return defaultWidth;
		}

		protected float GetTextSizeWidthForAnimals(float defaultWidth)
		{
			foreach (var l in overrideTextLocale)
			{
				if (l.language == _stringsController.CurrentLanguage && l.enableRegionGoalLabelWidthOverride)
				{
					return l.animalTextWidth;
				}
			}
			return defaultWidth;
		}
		protected float GetTextSizeWidthForClimates(float defaultWidth)
		{
			foreach (var l in overrideTextLocale)
			{
				if (l.language == _stringsController.CurrentLanguage && l.enableRegionGoalLabelWidthOverride)
				{
					return l.climateTextWidth;
				}
			}
			return defaultWidth;
		}

		public override string GetIndexEntry() {
			var tabCharacter = GetTabCharacter();
			// Gives the index line as tab, page number, tab, localized mission name.
			return $"{tabCharacter}{pageNumber}{tabCharacter}{StringsController.Instance.GetStringOrDefault($"Mission.{missionType}.Name", false)}";
		}

		public void Init() {
			Initialize(true);
		}
	}
}
