/*
 * Four handbook chapter kinds, numbered 0 (Buildings) to 3 (Photos).
 */
namespace Handbook.Generator
{
    public enum ChapterType
    {
        Buildings,
        Regions,
        Animals,
        Photos,
    };
}
