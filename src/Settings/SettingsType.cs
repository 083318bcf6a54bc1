/*
 * Settings entry kinds: Toggle, Slider, Resolution and KeyMap, numbered 0 to 3.
 */
namespace Settings
{
	public enum SettingsType
	{
		Toggle,
		Slider,
		Resolution,
		KeyMap
	}
}
