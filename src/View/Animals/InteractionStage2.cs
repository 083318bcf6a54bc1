/*
 * Reuses the whole InteractionStage1 behaviour and only reports its name as InteractionStage2.
 */
namespace View.Animals
{
    public class InteractionStage2 : InteractionStage1
    {
        public override string GetNameForStep()
        {
            return "InteractionStage2";
        }
    }
}
