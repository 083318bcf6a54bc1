/*
 * Handbook target platforms: Mobile is 0 and PC is 1.
 */
namespace Handbook.Generator
{
	public enum HandbookPlatform
	{
		Mobile,
		PC,
	}
}
