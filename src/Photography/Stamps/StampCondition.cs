/*
 * Asset describing one stamp: which animal and building types a photo must include, and the
 * sprite, colour and text shown. GetStampType classifies it by which lists are non-empty, and
 * FindNewStamps uses that to pick the test.
 */
using System.Collections.Generic;
using UnityEngine;
using Type = Model.Type;

namespace Photography.Stamps
{
    
    [CreateAssetMenu(fileName = "Stamp", menuName = "Stamps/New Stamp Condition", order = 2)]
    public class StampCondition : ScriptableObject
    {
        [Header("Target Animal and View.Type")] 
        public List<Model.AnimalType> AnimalType;
        public List<Type> Buildingtype;
        
        [Header("Stamp Content")]
        public Sprite StampImage;
        [Tooltip("Make sure the Alpha value is set to > 0")]
        public Color StampColor;
        public string StampText;

        [HideInInspector]public string UID;
        private bool hasIdSet;

        /// <summary>
        /// Animal entries alone give Animal, or AnimalMineral when building entries are present
        /// too; with no animal entries the result is Mineral whether or not buildings are listed.
        /// </summary>
        public StampType GetStampType()
        {
            if (AnimalType.Count > 0)
            {
                if (Buildingtype.Count > 0)
                {
                    return StampType.AnimalMineral;
                }
                return StampType.Animal;
            }
            return StampType.Mineral;
        }
    }
}
