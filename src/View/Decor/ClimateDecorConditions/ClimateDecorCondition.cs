/*
 * Base for rules that decide whether climate decor may appear on a given caller object.
 */
using UnityEngine;

namespace View.Decor.ClimateDecorConditions
{
    public abstract class ClimateDecorCondition
    {
        public abstract bool CheckValidity(GameObject caller);
    }
}
