/*
 * UI animation hook for hiding, with a flag for immediate hiding.
 */
namespace Utils.UiAnimation.Interfaces
{
	public interface IOnHide
	{
		void OnHide(bool immediate);
	}
}
