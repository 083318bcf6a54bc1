/*
 * UI animation hook invoked when an element is shown, taking no arguments.
 */
namespace Utils.UiAnimation.Interfaces
{
	public interface IOnShow
	{
		void OnShow();
	}
}
