/*
 * Handbook page kinds, from covers and titles to index, summary and content pages, numbered 0 to
 * 11.
 */
namespace Handbook.Content
{
	public enum PageType
	{
		AnimalContent,
		Content,
		ChapterTitle,
		FrontCover,
		BackCover,
		PrimaryIndexPage,
		SecondaryIndexPage,
		ChapterImage,
		HandbookTitle,
		SummaryPage,
		PrimarySummaryDetailPage,
		SecondarySummaryDetailPage
	}
}
