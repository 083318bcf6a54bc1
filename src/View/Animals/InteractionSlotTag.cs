namespace View.Animals
{
    //names relate to the end use of the slot tags.
    //dev can edit/extend the prefab and these will do nothing.
    public enum InteractionSlotTag
    {
        /// <summary>
        /// The kinds of interaction slot.
        /// </summary>
        LandTree,
        LandSkyscraper,
        LandToWaterTransition,
        WaterToLandTransition
    }
}
