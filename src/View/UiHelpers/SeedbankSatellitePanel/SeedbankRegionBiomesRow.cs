/*
 * Builds one goal icon under biomeIconParent for each tier2 type of a mission and keys them by
 * type. It also sets the given region icon. Init must run before TrackedTypes or IconForType,
 * because the dictionary is created there.
 */
using System.Collections.Generic;
using System.Linq;
using Framework;
using Model;
using UnityEngine;
using UnityEngine.UI;

namespace View.UiHelpers.SeedbankSatellitePanel
{
    public class SeedbankRegionBiomesRow : MonoBehaviour
    {
        [SerializeField] private SeedbankBiomeGoalIcon biomeIconPrefab;
        [SerializeField] private Transform biomeIconParent;
        
        private Dictionary<Type, SeedbankBiomeGoalIcon> _goalIcons;

        public List<Type> TrackedTypes => _goalIcons.Keys.ToList();

        public SeedbankBiomeGoalIcon IconForType(Type type)
        {
            // Asking for a type that is not tracked throws KeyNotFoundException.
            return _goalIcons[type];
        }
        
        public void Init(Mission mission, Image regionIcon)
        {
            var data = ScriptableObjectSingleton<Data.MissionConfig>.Instance.GetDataForKey(mission);
            regionIcon.sprite = data.missionIcon;
            
            _goalIcons = new Dictionary<Type, SeedbankBiomeGoalIcon>();

            foreach (var type in data.tier2Types)
            {
                var icon = Instantiate(biomeIconPrefab, biomeIconParent);
                icon.Init(type);
                // A repeated type replaces the dictionary entry, but the earlier icon stays under
                // the parent.
                _goalIcons[type] = icon;
            }
        }
    }
}
