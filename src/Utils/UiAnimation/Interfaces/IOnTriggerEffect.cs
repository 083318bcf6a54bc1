/*
 * UI animation hook that triggers an effect, taking no arguments.
 */
namespace Utils.UiAnimation.Interfaces
{
	public interface IOnTriggerEffect
	{
		void TriggerEffect();
	}
}
