/*
 * Shows and hides a building's extra selection highlights as a pair.
 */
namespace View.Buildings
{
    public interface IExtraSelectionVisuals
    {
        public void ShowExtraHighlights();
        public void HideExtraHighlights();
    }
}
