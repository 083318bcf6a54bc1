/*
 * Font choices: Bold, Medium, Light and Handbook, numbered 0 to 3.
 */
namespace View.UiHelpers
{
	public enum FontTypes
	{
		Bold,
		Medium,
		Light,
		Handbook
	}
}
