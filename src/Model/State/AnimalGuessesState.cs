/*
 * Serializable record of player guesses about where each mission animal can spawn. Each animal
 * type present in the mission gets a guess list that starts with a placeholder guess; its results
 * are all Complete if the animal was discovered before. Guesses are added and removed by animal
 * type. Readers get at most the five newest, newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Framework;
using Model.Commands;
using UnityEngine;
using UnityEngine.Serialization;
using View.Animals;

namespace Model.State
{
    [Serializable]
    public class AnimalGuessesState
    {

        /// <summary>
        /// One entry per animal type present in the mission; it is null after the parameterless
        /// constructor.
        /// </summary>
        [SerializeField] private List<AnimalGuesses> animalDiscoveryGuesses;
        /// <summary>
        /// Caps how many guesses GetPastGuessesForAnimal returns, not how many are stored.
        /// </summary>
        private static int _numberOfGuessesToRecord = 5;

        [Serializable]
        public struct AnimalGuesses
        {
            [FormerlySerializedAs("animalType")] public AnimalType animalTypeType;
            public List<AnimalGuess> guesses;
        
            public AnimalGuesses(AnimalType animalTypeType, bool hasBeenDiscoveredBefore)
            {
                this.animalTypeType = animalTypeType;
                guesses = new List<AnimalGuess>();

                var animalConfigs = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.animalConfigs[this.animalTypeType];
                
                // The placeholder has index 0 and coords (-1,-1), with one result per spawn
                // requirement. An undiscovered animal gets default enum values; a discovered one
                // gets Complete for each result, so AllCorrect is true for it.
                if (!hasBeenDiscoveredBefore)
                {
                    this.AddGuess(0, new Vector2Int(-1,-1), new AnimalRequirement.RequirementsEvalResult[animalConfigs.spawnRequirements.requirements.Count]);
                }
                else
                {
                    AnimalRequirement.RequirementsEvalResult[] newGuesses = new AnimalRequirement.RequirementsEvalResult[animalConfigs.spawnRequirements.requirements.Count];

                    for (int i = 0; i < newGuesses.Length; i++)
                    {
                        newGuesses[i] = AnimalRequirement.RequirementsEvalResult.Complete;
                    }
                    this.AddGuess(0, new Vector2Int(-1,-1), newGuesses);
                }
            }

            public void AddGuess(int guessNumber, Vector2Int coords, AnimalRequirement.RequirementsEvalResult[] guessResult)
            {
                var g = new AnimalGuess(index: guessNumber, coords: coords, guessResult: guessResult);

                this.guesses.Add(g);
            }
        }

        [Serializable]
        public struct AnimalGuess
        {
            public int index;// when we want to change it's correctness instead of null-ing this we will just iterate all of them
            public Vector2Int coords;
            public AnimalRequirement.RequirementsEvalResult[] guessResult;// this should be null/empty for placeholder guess

            public AnimalGuess(int index, Vector2Int coords, AnimalRequirement.RequirementsEvalResult[] guessResult)
            {
                this.index = index;
                this.coords = coords;
                this.guessResult = guessResult;
            }

            /// <summary>
            /// Lets us know if this entire list of guesses has it's individual guesses answered
            /// </summary>
            /// <returns> returns true if all guesses are correct</returns>
            public bool AllCorrect()
            {
                // An empty result array counts as all correct; a null array throws on the foreach.
                foreach (AnimalRequirement.RequirementsEvalResult requirement in this.guessResult)
                {
                    if (requirement != AnimalRequirement.RequirementsEvalResult.Complete)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public AnimalGuessesState() { }

        public AnimalGuessesState(MissionData missionData, MetaProgressState metaProgressState)
        {
            this.animalDiscoveryGuesses = new List<AnimalGuesses>();
            // Entries follow the order of the mission's animal keys.
            foreach (var animalType in missionData.animalsPresent.Keys)
            {
                this.animalDiscoveryGuesses.Add(new AnimalGuesses(animalType, metaProgressState.AnimalDiscovered(animalType)));
            }
        }


        /// <summary>
        /// Get past list of guesses for an animal
        /// </summary>
        /// <param name="animalType">the type of animal we are checking for</param>
        /// <returns>a list of past guesses for the passed in animal type</returns>
        public List<AnimalGuess> GetPastGuessesForAnimal(AnimalType animalType)
        {
            // Returns null when the type has no entry. The copy is reversed, so with seven stored
            // guesses of index 0 to 6 the result holds 6, 5, 4, 3, 2.
            foreach (AnimalGuesses guesses in this.animalDiscoveryGuesses)
            {
                if (guesses.animalTypeType == animalType)
                {
                    List<AnimalGuess> tmpGuesses = new List<AnimalGuess>();
                    List<AnimalGuess> allGuesses = new List<AnimalGuess>(guesses.guesses);
                    allGuesses.Reverse();
                    for (int i = 0; i < _numberOfGuessesToRecord; i++)
                    {
                        if (i < allGuesses.Count)
                        {
                            tmpGuesses.Add(allGuesses[i]);

                        }
                    }
                    return tmpGuesses;
                }
            }
            return null;
        }

        public void AddGuessToAnimal(AnimalType animalType, Vector2Int tileCoords, AnimalRequirement.RequirementsEvalResult[] guess)
        {
            foreach (AnimalGuesses guesses in this.animalDiscoveryGuesses)
            {
                if (guesses.animalTypeType == animalType)
                {
                    // AnimalGuesses is a struct, so the loop variable is a copy, but it holds the
                    // same list reference and the add reaches the stored list. The index is the
                    // list count, so the first real guess after the placeholder gets 1. Unknown
                    // types are ignored.
                    guesses.AddGuess(guesses.guesses.Count, tileCoords, guess);
                    return;
                }
            }
        }

        public void RemoveGuessFromAnimal(AnimalType animalType, AnimalGuess guess)
        {
            foreach (AnimalGuesses guesses in this.animalDiscoveryGuesses)
            {
                if (guesses.animalTypeType == animalType)
                {
                    // Contains uses struct equality, which compares the result array by reference,
                    // so the guess must carry the same array instance. The search stops at the
                    // first entry of the type, whether or not anything was removed.
                    if (guesses.guesses.Contains(guess))
                    {
                        guesses.guesses.Remove(guess);
                        return;
                    }
                    else
                    {
                        break; // since the guesses struct does not contain the guess you want to remove, just break
                    }
                }
            }

            return;
        }

        public void PrintState()
        {
            // The list is null after the parameterless constructor.
            if (this.animalDiscoveryGuesses == null)
            {
                Debug.Log("Guesses are null");
                return;
            }

            foreach (AnimalGuesses guesses in this.animalDiscoveryGuesses)
            {
                Debug.Log($"{guesses.animalTypeType} guess count {guesses.guesses.Count}");
            }

        }

        public AnimalGuessesState GetCopyOfState()
        {
            return new AnimalGuessesState()
            {
                animalDiscoveryGuesses = new List<AnimalGuesses>(this.animalDiscoveryGuesses)
            };
        }
    }
}
