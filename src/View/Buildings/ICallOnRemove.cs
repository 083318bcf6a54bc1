/*
 * Implementers run their own removal logic when their building is removed.
 */
namespace View.Buildings
{
	public interface ICallOnRemove
	{
		public void RemoveBuilding();
	}
}
