/*
 * Builds the concrete Ability for a power type and pairs it with the AbilityData asset whose
 * abilityType matches. The assets are loaded from the AbilityData resources folder on first use
 * and cached for every later call.
 */
using Data;
using Model.Buildings.Tier1;
using UnityEngine;
using View.Buildings;
using Object = UnityEngine.Object;

namespace Model.Abilities
{
    public static class AbilityFactory
    {
        private static AbilityData[] _abilityDatas;

        public static Ability CreateAbility(this Power abilityType, ViewBuilding targetBuilding)
        {
            // Loaded once; later calls reuse the cached array.
            _abilityDatas ??= Resources.LoadAll<AbilityData>("AbilityData/");
            // Stays null when no asset matches, and the ability is then still built with null
            // data.
            AbilityData data = null;
            foreach (var d in _abilityDatas)
            {
                if (d.abilityType == abilityType)
                {
                    data = d;
                    break;
                }
            }

            switch (abilityType)
            {
                case Power.StartFire:
                    return new StartFire(data, targetBuilding);
                case Power.Dredge:
                    return new Dredge(data, targetBuilding);
                case Power.Monorail:
                    return new Monorail(data, targetBuilding);
                case Power.AnimalLure:
                    return new AnimalLure(data, targetBuilding);
                case Power.MoveAnimalGroup:
                    return new MoveAnimalGroup(data, targetBuilding);
                // Powers without a case here yield null instead of an ability.
                default: return null;
            }
        }

    }
}
