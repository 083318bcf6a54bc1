/*
 * Behaves exactly like IdleStep but reports its step name as Idle4.
 */
namespace View.Animals
{
    public class IdleStep4 : IdleStep
    {
        public override string GetNameForStep()
        {
            return "Idle4";
        }
    }
}
