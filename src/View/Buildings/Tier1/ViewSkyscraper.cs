/*
 * Swaps each skyscraper renderer between its original shared material and a faded copy built in
 * Awake. Animals sitting in occupied interaction slots are told to fade or unfade with it. A flag
 * makes repeated calls in the same direction no-ops. Removing a building of type Skyscraper
 * schedules placement of a skyscraper shell on its root tile.
 */
using System.Collections;
using System.Collections.Generic;
using Controller;
using Data;
using Framework;
using Model;
using Model.Buildings.City;
using UnityEngine;
using Utils;
using View.Animals;
using View.Handlers;

namespace View.Buildings.Tier1
{
    public class ViewSkyscraper : MonoBehaviour, ICallOnRemove
    {
        private ViewBuilding _viewBuilding;
        private Renderer[] _renderers;
        
        private IEnumerator _shellCreateCoroutine;
        
        /// <summary>
        /// Both maps are keyed by the renderers found in Awake, including inactive children. The
        /// transparent copies use the PainterlyBuildingFade shader.
        /// </summary>
        private Dictionary<Renderer, Material> _opaqueMats;
        private Dictionary<Renderer, Material> _transparentMats;
        
        private bool _isTransparent;
        public bool IsTransparent => _isTransparent;
        
        private static readonly int Opacity = Shader.PropertyToID("_Opacity");

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
            _renderers = GetComponentsInChildren<Renderer>(true);
            _opaqueMats = new Dictionary<Renderer, Material>();
            _transparentMats = new Dictionary<Renderer, Material>();

            foreach (Renderer r in _renderers)
            {
                Material shared = r.sharedMaterial;

                _opaqueMats[r] = shared;
                // Each renderer gets its own Material copy, so setting opacity on it leaves the
                // original shared material unchanged.
                _transparentMats[r] = new Material(shared)
                {
                    shader = Shader.Find("PainterlyBuildingFade")
                };
            }
        }

        public void TurnTransparent()
        {
            if (_isTransparent) return;
            _isTransparent = true;
            
            foreach (Renderer r in _renderers)
            {
                // Skips renderers that Unity has destroyed since Awake.
                if (!r) continue;
                if (_transparentMats.ContainsKey(r))
                {
                    r.sharedMaterial = _transparentMats[r];
                    // Faded buildings are drawn at an opacity of 0.2.
                    r.sharedMaterial.SetFloat(Opacity, 0.2f);
                }
            }

            AnimalInteractionSlot[] childrenInteractionSlots = GetComponentsInChildren<AnimalInteractionSlot>();
            foreach (AnimalInteractionSlot childInteractionSlot in childrenInteractionSlots)
            {
                if (childInteractionSlot.isOccupied)
                {
                    // Starts the animal's TurnTransparent coroutine by name with argument 0f, on
                    // the animal's own component.
                    var animalTransparency = childInteractionSlot.currentAnimal?.GetComponent<AnimalTransparency>();
                    if (animalTransparency != null)
                        animalTransparency.StartCoroutine(nameof(AnimalTransparency.TurnTransparent),0f);
                }
            }
        }

        public void TurnOpaque()
        {
            if (!_isTransparent) return;
            _isTransparent = false;

            foreach (Renderer r in _renderers)
            {
                if (!r) continue;
                if (_opaqueMats.ContainsKey(r))
                    r.sharedMaterial = _opaqueMats[r];
            }
            
            AnimalInteractionSlot[] childrenInteractionSlots = GetComponentsInChildren<AnimalInteractionSlot>();
            foreach (AnimalInteractionSlot childInteractionSlot in childrenInteractionSlots)
            {
                if (childInteractionSlot.isOccupied)
                {
                    // Mirrors TurnTransparent, starting the animal's TurnOpaque coroutine by name.
                    var animalTransparency = childInteractionSlot.currentAnimal?.GetComponent<AnimalTransparency>();
                    if (animalTransparency != null)
                        animalTransparency.StartCoroutine(nameof(AnimalTransparency.TurnOpaque),0f);
                }
            }
        }

        /// <summary>
        /// Creates a skyscraper shell when a skyscraper is removed.
        /// </summary>
        public void RemoveBuilding()
        {
            // The stored coroutine keeps a second removal call from scheduling another shell.
            if (_viewBuilding.type == Type.Skyscraper && _shellCreateCoroutine == null)
            {
                var t = _viewBuilding.UnderlyingBuilding.RootTile;
                _shellCreateCoroutine = CreateSkyscraperShell(t);
                CoroutineUtils.StartCoroutine(_shellCreateCoroutine);
            }
        }

        private IEnumerator CreateSkyscraperShell(Tile t)
        {
            // After 0.1 s, a shell is placed only if the root tile is not already a skyscraper
            // shell.
            yield return new WaitForSeconds(0.1f);
            if (t.type != Type.SkyscraperShell)
            {
                var skyscraper = (Skyscraper)Model.Buildings.BuildingFactory.CreateBuilding(Type.SkyscraperShell, t.x, t.z, 0);
                MonoSingleton<GameController>.Instance.PlaceBuilding(skyscraper, false, true, false);
            }
        }
    }
}
