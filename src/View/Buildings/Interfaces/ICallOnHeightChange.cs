using Model.Buildings;

namespace View.Buildings.Interfaces
{
    /// <summary>
    /// This interface is called when a building's height is changed, used primarily on buildings that build up on the
    /// landscape such as the <b>CoralLab</b> and the <b>SplinterHeart</b>. Has to do this way due to how the Building
    /// class works.
    /// </summary>
    public interface ICallOnHeightChange
    {
        /// <summary>
        /// refreshes the height of the building this is attached to, assuming the attached GameObject is a child of the
        /// actual building.
        /// </summary>
        void RefreshHeight(float height);
    }
}
