/*
 * Same scaled air move as AirMoveTowardsTargetIdle1, under its own step name.
 */
namespace View.Animals
{
    public class AirMoveTowardsTargetIdle4 : AirMoveTowardsTargetIdle1
    {
        public override string GetNameForStep()
        {
            return "AirMoveIdle4";
        }
    }
}
