/*
 * Content alignment for the handbook generator: Left, Right or Unspecified.
 */
namespace Handbook.Generator
{
	public enum ContentAlignment
	{
		Left,
		Right,
		Unspecified,
	}
}
