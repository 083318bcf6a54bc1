/// <summary>
/// String constants for Unity GameObject tag names, so that every tag comparison in the code uses
/// one shared spelling for each tag.
/// </summary>
public static class Tag
{
	public const string Untagged = "Untagged";
	public const string Respawn = "Respawn";
	public const string Finish = "Finish";
	public const string EditorOnly = "EditorOnly";
	public const string MainCamera = "MainCamera";
	public const string Player = "Player";
	public const string GameController = "GameController";
	public const string Waterfall = "Waterfall";
}
