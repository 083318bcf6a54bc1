/// <summary>
/// Imported statically by the UI buttons (`using static AudioManager;`). Nothing of it is called
/// yet; the sounds themselves go through the SoundManager banks.
/// </summary>
public static class AudioManager
{
}
