/*
 * Records the building types a hint has already been shown for; HasHintBeenDisplayedFor replaces a
 * null list with an empty one first, so it answers false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BitCode;
using Data;
using Framework;
using Model.Buildings;
using Utils;
using UnityEngine;

namespace Model.State
{
    [Serializable]
    public class HintState
    {
        public List<Type> buildingsHintsHaveBeenDisplayedFor = new();
        
        public bool HasHintBeenDisplayedFor(Type buildingType)
        {
            if (buildingsHintsHaveBeenDisplayedFor == null)
            {
                buildingsHintsHaveBeenDisplayedFor = new ();
            }
            
            return buildingsHintsHaveBeenDisplayedFor.Contains(buildingType);
        }
    }
}
