/// <summary>
/// Sorting layer IDs, given both as int constants and as a matching enum.
/// </summary>
public static class SortingLayer
{
	public const int Default = 0;

	public const int UI = -1857532791;
}
public enum SortingLayerName
{
	Default = 0,
	UI = -1857532791,
}
