/*
 * Buildings exposing ideal coordinates and a current climate range, and able to compute the Delta
 * list that a given ClimateEffectivenessRange produces.
 */
using System.Collections.Generic;
using Model.Commands;
using UnityEngine;

namespace Model.Buildings.Interfaces
{
    public interface IHasClimateEffectivenessRange
    {
        public List<Vector2Int> IdealCoords { get; }
        public ClimateEffectivenessRange ClimateRange { get; }

        public List<Delta> CalcDeltasForClimateRange(ClimateEffectivenessRange climateRange);
    }
}
