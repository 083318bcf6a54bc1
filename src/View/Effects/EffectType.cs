/*
 * Two visual effect kinds, Leaf and Dirt, numbered 0 and 1.
 */
namespace View.Effects
{
	public enum EffectType
	{
		Leaf,
		Dirt
	}
}
