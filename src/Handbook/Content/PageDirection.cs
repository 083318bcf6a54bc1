/*
 * Page turn direction: Right, Left, or None for no turn.
 */
namespace Handbook.Content
{
	public enum PageDirection
	{
		Right,
		Left,
		None
	}
}
