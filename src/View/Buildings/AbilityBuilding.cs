/*
 * Lets the player use a placed building's Power ability and draws attention to it until used. It
 * tracks whether the building has been placed. It asks every ICanUseAbility component on the same
 * object whether the ability may be selected or used, and checks currency against the ability's
 * cost. A static list of building types, shared by every instance, records which types have been
 * pressed. Pressing one building removes the glow and indicator from all buildings of that type,
 * and later placements of that type start unglowing. PlaceBuilding must run before CanSelect,
 * CanUse or CreateHover can succeed.
 */
using System.Collections.Generic;
using UnityEngine;
using Controller.Map;
using Global;
using Model;
using Model.Abilities;
using Model.Buildings;
using SoundManager;
using Utils;
using View.Audio;
using View.Buildings.Interfaces;
using View.Handlers;
using View.UiHelpers.Abilities;

namespace View.Buildings
{
    public class AbilityBuilding : MonoBehaviour, ICallOnPlace, ICallOnRemove
    {
        public Power ability;

        [SerializeField] private Renderer buildingRenderer;

        /// <summary>
        /// The shader property ID is looked up once and shared, so the glow calls below don't hash
        /// the name on every use.
        /// </summary>
        private static readonly int Glowing = Shader.PropertyToID("_Glowing");
        
        private BuildingAbilityIndicator _buildingAbilityIndicator;
        private ViewBuilding _viewBuilding;
        private bool _initialized;
        
        /// <summary>
        /// Static, so it outlives any single building; Awake only creates it while it is null, so
        /// entries added by one instance persist for all later ones.
        /// </summary>
        private static List<Type> _glowingTypes;
        private MaterialPropertyBlock _prop;
        
        private void Awake()
        {
            if (_glowingTypes == null) _glowingTypes = new List<Type>();
            _viewBuilding = GetComponent<ViewBuilding>();
            
            _initialized = false;
            _prop = new MaterialPropertyBlock();
        }
        
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            // Until this runs, CanSelect and CanUse return false and CreateHover does nothing.
            _initialized = true;
            
            // A type that has already been pressed gets no glow and no indicator.
            if (_glowingTypes.Contains(_viewBuilding.type))
            {
                HideHighlight();
            }
            else
            {
                SetHighlighted();
                CreateAbilityIndicator();
            }
        }

        public bool CanSelect()
        {
            var conditionals = GetComponents<ICanUseAbility>();
            foreach (var conditional in conditionals)
            {
                if (!conditional.CanSelectAbility())
                {
                    return false;
                }
            }

            // Reached only when every conditional agrees, so an unplaced building stays
            // unselectable even then.
            return _initialized;
        }

        public bool CanUse()
        {
            var conditionals = GetComponents<ICanUseAbility>();
            foreach (var conditional in conditionals)
            {
                if (!conditional.CanUseAbility())
                {
                    return false;
                }
            }

            // A fresh ability is built only to read its cost. For example, with cost 5, currency 4
            // fails and currency 5 passes.
            var abilityCost = AbilityFactory.CreateAbility(ability, _viewBuilding).Data.Cost;
            if (Controller.GameController.Instance.GameState.currency < abilityCost)
            {
                return false;
            }
            
            return _initialized;
        }

        public void CreateHover()
        {
            if (!_initialized) return;
            
            UIHandler.Instance.CreateAbilityHover(_viewBuilding, ability);
            Data.AudioHolder.Instance.tutorialPanelClose.Play();
        }

        private void CreateAbilityIndicator()
        {
            // When popups are disabled the indicator field stays null, and HideAbilityIndicator
            // then skips it.
            if (!CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableAbilityBuildingPopups)
            {
                return;
            }
            
            _buildingAbilityIndicator = UIHandler.Instance.CreateAbilityIndicator(_viewBuilding, ability);
        }
        
        private void HideAbilityIndicator()
        {
            // The double negation goes through Unity's object-to-bool conversion, which is false
            // for null or for a destroyed indicator.
            if (!!_buildingAbilityIndicator)
            {
                _buildingAbilityIndicator.Hide();
            }
        }

        public void OnPress()
        {
            // Every building of the same type is cleared, not just this one. The Contains check
            // keeps the type in the list only once.
            foreach (var building in MapController.Instance.Buildings)
            {
                if (building.type == _viewBuilding.type && building.TryGetComponent<AbilityBuilding>(out var aBuild))
                {
                    if (!_glowingTypes.Contains(_viewBuilding.type))
                    {
                        _glowingTypes.Add(_viewBuilding.type);
                    }
                    
                    aBuild.HideHighlight();
                    aBuild.HideAbilityIndicator();
                }
            }

            Data.AudioHolder.Instance.selectAbilityBuilding.Play();
        }

        public void CreatePanelWithReplacementCanvas()
        {
        }
        
        private void SetHighlighted()
        {
            _viewBuilding.BuildingPropertyBlock.SetFloat(Glowing, 1);
            _viewBuilding.RefreshPropertyBlock();
        }
        
        private void HideHighlight()
        {
            _viewBuilding.BuildingPropertyBlock.SetFloat(Glowing, 0);
            _viewBuilding.RefreshPropertyBlock();
        }

        /// <summary>
        /// Only the indicator is hidden. The glow value and the static type list are left as they
        /// are.
        /// </summary>
        public void RemoveBuilding()
        {
            HideAbilityIndicator();
        }
    }
}
