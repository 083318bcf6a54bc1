/*
 * Same scaled air move as AirMoveTowardsTargetIdle1, under its own step name.
 */
namespace View.Animals
{
    public class AirMoveTowardsTargetIdle5 : AirMoveTowardsTargetIdle1
    {
        public override string GetNameForStep()
        {
            return "AirMoveIdle5";
        }
    }
}
