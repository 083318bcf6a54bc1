/*
 * An air move whose flight speed is scaled by speedFactor; 0 is read as 1, keeping the planning
 * divisor non-zero.
 */
using UnityEngine;

namespace View.Animals
{
    public class AirMoveTowardsTargetIdle1 : AirMoveTowardsTarget
    {
        public float speedFactor = 1;

        protected override float GetMoveSpeedFactor()
        {
            return speedFactor == 0 ? 1 : speedFactor;
        }

        public override string GetNameForStep()
        {
            return "AirMoveIdle1";
        }
    }
}
