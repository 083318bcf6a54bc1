namespace Model
{
    /// <summary>
    /// Values up to Jaguar are implicit, so inserting an entry shifts every later one.
    /// </summary>
    public enum AnimalType
    {
        Deer,
        Frog,
        Bear,
        Trout,
        Goose,
        Parrot,
        Penguin,
        Tortoise,
        MantaRay,
        Flamingo,
        PolarBear,
        SnowyOwl,
        
        //Temporary Pulled Deer, kept for reference
        DebugDeer,
        Narwhal,
        ReefShark,
        Whale,
        SeaOtter,
        ArcticFox,
        Elk,
        Peacock,
        RedFox,
        Beaver,
        Wolf,
        Boar,
        Panda,
        Turtle,
        Eagle,
        Jaguar,
        /// <summary>
        /// Fixed at 99 so it stays after every real animal however many are added.
        /// </summary>
        Undiscovered = 99,


        //always has the highest value in order (create new ones above this), OLD - Only for PhotoTool use

        /// <summary>
        /// Not set to a real animal, e.g. an animation sheet whose animal was never chosen.
        /// </summary>
        Unknown = 100,
    }
}
