/*
 * Reuses the air turn step unchanged except for its step name and marking itself as usable as an
 * interaction step.
 */
namespace View.Animals
{
    public class AirInteractionTurnTowardsTarget : AirTurnTowardsTarget
    {
        public override string GetNameForStep()
        {
            return "InteractionTurnTowards";
        }
        
        public override bool CanBeInteractionStep()
        {
            return true;
        }
    }
}
