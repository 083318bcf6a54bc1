/*
 * Four placement modes for tile instructions, numbered 0 (Type) to 3 (CalderaLake).
 */
namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    public enum TileInstructionPlacementMode
    {
        Type,
        Height,
        Concrete,
        CalderaLake
    }

}
