namespace View.Buildings.Interfaces
{
    /// <summary>
    /// This gets called by PowersUI and PowersManager to find out if it can be used.
    /// Generally, you wouldn't use this, setting targetSelectionTypeRequirements is good enough
    /// If you need something more complex, then this can do the work.
    /// </summary>
    public interface ICanUseAbility
    {
        /// <summary>
        /// Whether the ability can be selected, checked apart from whether it can be used.
        /// </summary>
        public bool CanSelectAbility();
        public bool CanUseAbility();
    }
}
