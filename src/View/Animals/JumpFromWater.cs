/*
 * Inherits the whole water jump from JumpIntoWater and reports its step name as JumpFromWater.
 */
namespace View.Animals
{
    public class JumpFromWater : JumpIntoWater
    {
        public override string GetNameForStep()
        {
            return "JumpFromWater";
        }
        
        private BehaviourMode GetNewBehaviourMode()
        {
            return BehaviourMode.Water;
        }
    }
}
