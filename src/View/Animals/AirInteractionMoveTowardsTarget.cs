/*
 * Reuses the air move step unchanged except for its step name and marking itself as usable as an
 * interaction step.
 */
namespace View.Animals
{
    public class AirInteractionMoveTowardsTarget : AirMoveTowardsTarget
    {
        public override string GetNameForStep()
        {
            return "InteractionMove";
        }
        
        public override bool CanBeInteractionStep()
        {
            return true;
        }
    }
}
