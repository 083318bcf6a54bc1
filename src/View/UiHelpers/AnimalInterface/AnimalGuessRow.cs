/*
 * Shows one stored scan result for an animal as a row: a clamped index number, one requirement
 * icon per stored result, a go-to button and an outdated marker. Init must run first, because it
 * stores the animal type and guess that ValidateGuess, PressGoToButton and PurgeRow read later.
 * ValidateGuess re-evaluates the animal's spawn requirements at the guess's tile and compares them
 * with the stored results to decide whether the marker shows.
 */
using Controller;
using Controller.Map;
using Data;
using Framework;
using Model;
using Model.Abilities;
using Model.State;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.Animals;
using View.Tiles.Gameplay;

namespace View.UiHelpers.AnimalInterface
{
    public class AnimalGuessRow : MonoBehaviour
    {
        [SerializeField] private AnimalRequirementIcon requirementIconPrefab;
        [SerializeField] private Transform guessParent;
        [SerializeField] private TextMeshProUGUI numberText;
        [SerializeField] private Button goToButton;
        [SerializeField] private CanvasGroup buttonGroup;
        [SerializeField] private TextMeshProUGUI goToButtonText;
        [SerializeField] private GameObject outdated;
        [SerializeField] private TextMeshProUGUI outdatedText;
        
        private AnimalGuessesState.AnimalGuess _guess;
        private AnimalType _animalType;

        private const int MaxVisibleGuesses = 99;
        
        public void Init(AnimalType animalType, AnimalGuessesState.AnimalGuess guess)
        {
            // SET UP BUTTON FOR THIS GUESS ROW
            if (guess.index > 0)
            {
                // Indices above the cap are shown as the cap, so index 150 displays "99" and index
                // 7 displays "7".
                int i = guess.index <= MaxVisibleGuesses ? guess.index : MaxVisibleGuesses;
                numberText.text = i.ToString();
            }
            else // none, invalid
            {
                // An index of zero or below gets no number, and the CanvasGroup makes the go-to
                // button both invisible and unclickable.
                numberText.text = "";
                buttonGroup.interactable = false;
                buttonGroup.alpha = 0;
            }
            
            _animalType = animalType;
            _guess = guess;
            goToButtonText.text = 
                MonoSingleton<StringsController>.Instance.GetStringOrDefault("Ui.Animals.GoToButton");
        
            // CLEAR ANY PREVIOUS CHILDREN
            guessParent.DestroyChildren();

            // SET UP GUESSES ROW
            for (int i = 0; i < guess.guessResult.Length; i++)
            {
                var result = guess.guessResult[i];
                // Set up requirement icons
                var icon = Instantiate(requirementIconPrefab, guessParent);
                // Passing the loop position ties each icon to requirement slot i, matching the
                // order of guessResult.
                icon.Init(animalType, i, result);
            }

            // SET UP INVALID MARKER AND COORDS
            if (guess.coords == new Vector2Int(-1, -1))
            {
                // Coords of (-1,-1) skip validation entirely, so no tile lookup happens and the
                // marker stays hidden.
                outdated.gameObject.SetActive(false);
            }
            else
            {
                // OUTDATED CHECK
                var stillValid = ValidateGuess(guess);
                if (!stillValid)
                {
                    outdated.gameObject.SetActive(true);
                    outdatedText.text = MonoSingleton<StringsController>.Instance
                        .GetStringOrDefault("Ui.Animals.OutdatedInfo");
                    // SetUpFont's return value replaces the field, so later uses of outdatedText
                    // refer to what it returned.
                    outdatedText = MonoSingleton<StringsController>.Instance.SetUpFont(outdatedText);
                }
                else
                {
                    outdated.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Builds a requirements context from the tile as it is now, including the scan tiles from
        /// AnimalLure.GetTilesForScan, and evaluates spawn requirements afresh. It returns false at
        /// the first slot whose new result differs from the stored one. The fresh result must have
        /// at least as many entries as guessResult, since it is indexed by the stored length.
        /// </summary>
        private bool ValidateGuess(AnimalGuessesState.AnimalGuess guess)
        {
            var currTile = MapController.Instance.GetGameplayTile(guess.coords.x, guess.coords.y);
            var animalConfig = ScriptableObjectSingleton<
                AnimalsPrefabHolder>.Instance.animalConfigs[_animalType];
            
            var context = new AnimalRequirementsContext(
                _animalType, currTile, AnimalLure.GetTilesForScan(currTile), animalConfig);
            
            var result = context.config.spawnRequirements.GetResultOfGuess(context);
            for (int i = 0; i < guess.guessResult.Length; i++)
            {
                if (result[i] != guess.guessResult[i])
                {
                    return false;
                }
            }

            return true;
        }

        public void PressGoToButton()
        {
            var tile = MapController.Instance.GetGameplayTile(_guess.coords.x, _guess.coords.y);
            
            // Move camera
            CoroutineUtils.StartCoroutine(MonoSingleton<CameraController>.Instance.MoveCameraToPoint(
                0.5f, tile.GetSurfacePosition(), 0f));

            // Pop up info
            AnimalRequirement.RequirementsEvalResult[] result =
                new AnimalRequirement.RequirementsEvalResult[_guess.guessResult.Length];
            // The popup receives a copy of the stored results rather than a fresh evaluation, so
            // it shows what was recorded even if the tile has since changed.
            for (int i = 0; i < _guess.guessResult.Length; i++)
            {
                result[i] = _guess.guessResult[i];
            }

            var animalConfig = ScriptableObjectSingleton<
                AnimalsPrefabHolder>.Instance.animalConfigs[_animalType];
            
            // The context still uses the tile's current neighbours and the animal's config, while
            // the results passed with it are the recorded ones.
            var context = new AnimalRequirementsContext(
                _animalType, tile, AnimalLure.GetTilesForScan(tile), animalConfig);
            
            MonoSingleton<AnimalGoalPopup>.Instance.ShowScanResult(context, result);
        }

        public void PurgeRow()
        {
            // Removes the guess from the shared game state first, then asks the popup to refresh
            // so the displayed rows match the updated list.
            MonoSingleton<GameController>.Instance.GameState.animalGuessesState.RemoveGuessFromAnimal(_animalType, _guess);
            MonoSingleton<AnimalGoalPopup>.Instance.RefreshCurrentAnimal();
        }


        
        
    }
}
