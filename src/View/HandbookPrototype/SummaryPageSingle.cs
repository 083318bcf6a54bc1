/*
 * Builds a single summary page for one mission: a localized heading plus biome, animal and climate
 * progress labels and fill bars. It uses the same setup order as the region pages:
 * SetupStringLookups binds the text fields and records the heading size, then Initialize fills in
 * the text and progress and chooses between unlocked and locked display. The locked display hides
 * one container object and picks a placeholder texture from a left or right set, depending on
 * which side the page sits.
 */
using System;
using Controller;
using Global;
using Model;
using Settings;
using RenmeVia.PlatformHandlers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace View.HandbookPrototype {
	public class SummaryPageSingle : HandbookPage {
		public Region region;
		public Mission mission;

		public GameObject GO;
		public TextMeshProUGUI Heading;
		public TextMeshProUGUI Biomes;
		public TextMeshProUGUI Animals;
		public TextMeshProUGUI Climate;
		public Image BiomesFill;
		public Image AnimalFill;
		public Image ClimateFill;

		public bool IsUnlockedInGame => _isUnlocked || IsUnlocked() || HandbookHandler.AllUnlocked;

		/// <summary>
		/// Fallback heading size used until SetupStringLookups replaces it with the heading's
		/// actual font size.
		/// </summary>
		private float defaultHeadingSize = 28;

		public Texture[] lockedPageImagesLeft;
		public Texture[] lockedPageImagesRight;

		public RawImage pageImage;
		public Texture pageTexLeft;
		public Texture pageTexRight;

		public bool forceAppearLocked;

		private StringLookup headingStringLookup;
		private StringLookup biomesStringLookup;
		private StringLookup animalsStringLookup;
		private StringLookup climateStringLookup;

		private bool _isUnlocked;

		protected override void Awake() {
			base.Awake();
		}

		protected override void OnLanguageChanged(AvailableLanguages newLanguage) {
			base.OnLanguageChanged(newLanguage);
			// Only the heading is rescaled per language; the progress labels keep their sizes.
			if (headingStringLookup == null) return;
			headingStringLookup.text.fontSize = GetFontSizeForCurrentLanguage(defaultHeadingSize);
		}

		protected override void SetupStringLookups() {
			headingStringLookup = GetOrCreateStringLookup(Heading);
			biomesStringLookup = GetOrCreateStringLookup(Biomes);
			animalsStringLookup = GetOrCreateStringLookup(Animals);
			climateStringLookup = GetOrCreateStringLookup(Climate);
			defaultHeadingSize = headingStringLookup.text.fontSize;
		}

		public override void Initialize(bool updatePageNumbers) {
			base.Initialize(updatePageNumbers);
			headingStringLookup.UpdateKeyAndRefresh($"Mission.{mission}.Name");

			if (MonoSingleton<CampaignStateManager>.Instance) {
				var missionCompletion =
					MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState
						.GetMissionCompletionData(mission, true);

				// Fills each label with a "done/total" count, such as "2/4", and sets the matching
				// bar from the completion data's own progress value.
				biomesStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Biomes",
					$"{missionCompletion.biomesCompleted.Count}/{missionCompletion.biomesAll.Count}");
				BiomesFill.fillAmount = missionCompletion.GetBiomesProgress();

				animalsStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Animals",
					$"{missionCompletion.animalsIdealHappy.Count}/{missionCompletion.animalsAll.Count}");
				AnimalFill.fillAmount = missionCompletion.GetAnimalsProgress();

				climateStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Climate",
					$"{missionCompletion.climateCompleted.Count}/{missionCompletion.climateAll.Count}");
				ClimateFill.fillAmount = missionCompletion.GetClimateProgress();
			}

			if (IsUnlockedInGame) {
				Unlock();
			} else {
				Lock();
			}

			// Lets the editor show the locked variant, since outside play mode the page would
			// otherwise count as unlocked.
			if (forceAppearLocked && !UnityEngine.Application.isPlaying) Lock();
		}
		
		private void Init() {
			Initialize(true);
		}

		protected override string GetPageName() {
			return $"{pageNumber} Summary Page {GetLRStr}";
		}

		public override string GetIndexEntry() {
			// The index entry reads as the localized summary heading, a dash, then the mission
			// name.
			return StringsController.Instance.GetStringOrDefault("Ui.Handbook.Headings.Summary", false) + " - " +
			       StringsController.Instance.GetStringOrDefault($"Mission.{mission}.Name", false);
		}

		private bool IsUnlocked() {
			// Treated as unlocked when no campaign manager exists.
			return MonoSingleton<CampaignStateManager>.Instance == null ||
			       MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState
				       .unlockedMissions
				       .Contains(mission);
		}

		private void Lock() {
			_isUnlocked = false;
			GO.SetActive(false);
			// The page number seeds the random pick, so a given page always gets the same
			// placeholder from the set for its side.
			pageImage.texture = IsLeft
				? lockedPageImagesLeft[new System.Random(pageNumber).Next(0, lockedPageImagesLeft.Length - 1)]
				: lockedPageImagesRight[new System.Random(pageNumber).Next(0, lockedPageImagesRight.Length - 1)];
		}

		private void Unlock() {
			_isUnlocked = true;
			GO.SetActive(true);
			// Restores the side-specific unlocked texture that Lock replaced.
			pageImage.texture = IsLeft ? pageTexLeft : pageTexRight;
		}
	}
}
