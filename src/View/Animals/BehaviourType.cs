/*
 * Animal behaviour kinds: idle and move for each medium, plus interaction, takeoff, landing,
 * transition and special.
 */
namespace View.Animals
{
    public enum BehaviourType
    {
        LandIdle,
        WaterIdle,
        AirIdle,
        LandMove,
        WaterMove,
        AirMove,
        PlayerInteraction,
        Takeoff,
        Landing,
        WaterLandTransition,
        Special
    }
}
