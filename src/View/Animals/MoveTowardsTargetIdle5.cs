/*
 * Inherits MoveTowardsTargetIdle1's special move, reporting the name MoveTowardsTargetIdle5.
 */
namespace View.Animals
{
    public class MoveTowardsTargetIdle5 : MoveTowardsTargetIdle1
    {
        public override string GetNameForStep()
        {
            return "MoveTowardsTargetIdle5";
        }
    }
}
