/*
 * Two page states, Open (0) and Closed (1), for handbook pages.
 */
namespace Handbook.Content
{
	public enum PageState
	{
		Open,
		Closed,
	}
}
