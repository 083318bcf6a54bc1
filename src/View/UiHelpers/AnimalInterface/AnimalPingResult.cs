/*
 * Shows the result of checking a tile against an animal's spawn requirements: a portrait, the
 * animal's name or an undiscovered label, and one icon per requirement result. Init also
 * persistently highlights the tiles in the checked area. Update keeps the popup over the tile with
 * an offset and counts down an optional auto-close timer, filling the close button as the timer
 * runs. Hovering stops the countdown, and leaving restarts it from the full time. Closing by
 * button, timer or handbook opening, and destruction, each clear the highlights.
 */
using System.Collections.Generic;
using Controller;
using DG.Tweening;
using Framework;
using Global;
using Model;
using Sirenix.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using View.Animals;
using View.Handlers;
using View.HandbookPrototype;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;

namespace View.UiHelpers.AnimalInterface
{
    public class AnimalPingResult : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private AnimalPortraitIcon portrait;
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private Transform resultsParent;
        [SerializeField] private AnimalRequirementIcon reqIconPrefab;
        [SerializeField] private Image closeButtonFill;

        /// <summary>
        /// World-space offset added to the tile's surface position before projecting it to the
        /// screen.
        /// </summary>
        private Vector3 _tileOffset;
        private HashSet<GameplayTile> _highlightTiles;
        private GameplayTile _targetTile;
        private AnimalType _animalType;

        private Tweener _tween;
        
        private float _closeTicker;
        /// <summary>
        /// Start value of the countdown; zero or less means no auto-close.
        /// </summary>
        private float _closeTickerTotal;
        
        private Camera _mainCam;

        private StringLookup stringLookup;

        private void Awake()
        {
            HandbookHandler.HandbookOpened += OnHandbookOpened;
        }
        
        public void Init(AnimalRequirementsContext context, AnimalRequirement.RequirementsEvalResult[] resultOfGuess,
            Vector3 offset, float closeAutomaticallyAfter = -1)
        {
            _targetTile = context.selectedTile;
            _animalType = context.AnimalType;
            _tileOffset = offset;
            _mainCam = Camera.main;

            portrait.Init(_animalType);

            // The StringLookup is fetched on the first Init and reused afterwards.
            if (stringLookup == null)
            {
                stringLookup = text.GetComponent<StringLookup>();
            }

            var discovered =
                MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.AnimalDiscovered(_animalType);
            
            
            // The name key is built from the animal type only once the animal is discovered;
            // otherwise a shared undiscovered label is shown.
            stringLookup.UpdateKeyAndRefresh(discovered ? $"Animal.{_animalType}.Name" : "Animal.Undiscovered.Name");

            // delete all children ASAP
            resultsParent.DestroyChildren();

            // Show requirements
            for (var i=0; i<resultOfGuess.Length; i++)
            {
                var result = resultOfGuess[i];
                var spawned = Instantiate(reqIconPrefab, resultsParent);
                // The loop index is passed so each icon can look up the matching requirement in
                // the animal's config, so the results array must follow the same order as those
                // requirements.
                spawned.Init(_animalType, i, result);
            }


            // Kept as a set so exactly these tiles can be un-highlighted on close.
            _highlightTiles = new HashSet<GameplayTile>(context.tilesInArea);
            
            MonoSingleton<HighlightHandler>.Instance.HighlightTiles(
                MonoSingleton<ColorHandler>.Instance.buildingAllowedMaxRangeColor,
                _highlightTiles, true);

            // Example: closeAutomaticallyAfter 5 gives a 5 second countdown, while the default -1
            // leaves the ticker non-positive so Update never counts down.
            _closeTicker = _closeTickerTotal = closeAutomaticallyAfter;
            
            
            MonoSingleton<AnimalGoalPopup>.Instance.RefreshCurrentAnimal();
        }


        private void Update()
        {
            // Update tween position
            if (_targetTile != null)
            {
                if (_mainCam == null)
                {
                    _mainCam = Camera.main;
                }

                if (_mainCam != null)
                {
                    transform.position = _mainCam.WorldToScreenPoint(
                        _targetTile.GetSurfacePosition()
                        + _tileOffset);
                }

            }

            // Example with a total of 4: after 1 second the ticker is 3 and the fill is (4-3)/4 =
            // 0.25; at 0 or below the popup closes itself.
            if (_closeTicker > 0)
            {
                _closeTicker -= Time.deltaTime;
                
                closeButtonFill.fillAmount = Mathf.Clamp01(
                    (_closeTickerTotal - _closeTicker) / _closeTickerTotal);
                
                if (_closeTicker <= 0)
                {
                    PressCloseButton();
                }
            }
        }

        /// <summary>
        /// Opening the handbook closes the ping; closing the handbook does nothing here.
        /// </summary>
        private void OnHandbookOpened(bool open)
        {
            if (open)
            {
                PressCloseButton();
            }
        }

        public void PressCloseButton()
        {
            // Highlights are cleared here and again in OnDestroy, which covers any other way the
            // object gets destroyed.
            MonoSingleton<HighlightHandler>.Instance.ClearPersistentHighlights(_highlightTiles);
            _tween?.Kill();
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // HighlightHandler may not exist by the time the last AnimalPingResult gets destroyed
            if (MonoSingleton<HighlightHandler>.Instance)
            {
                MonoSingleton<HighlightHandler>.Instance.ClearPersistentHighlights(_highlightTiles);
            }
            // The handbook event is static, so the handler must be removed or it would outlive
            // this object.
            HandbookHandler.HandbookOpened -= OnHandbookOpened;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Setting the ticker to -1 stops the countdown entirely while the pointer is over the
            // popup, and the fill is reset to empty.
            _closeTicker = -1f;
            if (closeButtonFill != null)
            {
                closeButtonFill.fillAmount = 0;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Restarts from the full total rather than resuming. With no auto-close the total is
            // -1, so the countdown stays off.
            _closeTicker = _closeTickerTotal;
        }
    }
}
