/*
 * Called when a building is placed, with a flag for loading from save.
 */
using View.Buildings.Interfaces;

namespace View.Buildings
{
	public interface ICallOnPlace
	{
		public void PlaceBuilding(bool isLoadingFromSave);
	}
}
