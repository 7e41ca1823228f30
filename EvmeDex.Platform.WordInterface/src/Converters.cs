/*
 * Converts between the six header and footer story types and a section's three header/footer
 * indexes. One index covers both the header and the footer story of the same kind. The two
 * Get...StoryType methods map an index back to a story type.
 */
using System;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// Maps between a header/footer story type and the header/footer index of a section.
	/// </summary>
	internal static class Converters {
		/// <summary>
		/// Every other story type gives false, so callers can test a type before calling
		/// GetHeaderFooterIndex, which throws for those types.
		/// </summary>
		public static bool IsHeaderFooterStoryType(WordStoryType storyType) {
			switch (storyType) {
				case WordStoryType.EvenPagesHeader:
				case WordStoryType.PrimaryHeader:
				case WordStoryType.FirstPageHeader:
				case WordStoryType.EvenPagesFooter:
				case WordStoryType.PrimaryFooter:
				case WordStoryType.FirstPageFooter:
					return true;
				default:
					return false;
			}
		}

		public static bool IsHeader(WordStoryType storyType) =>
			storyType == WordStoryType.EvenPagesHeader || storyType == WordStoryType.PrimaryHeader || storyType == WordStoryType.FirstPageHeader;

		/// <summary>
		/// A header and a footer of the same kind share an index; for example, EvenPagesFooter
		/// gives EvenPages. Story types that are not header or footer types throw.
		/// </summary>
		public static WordHeaderFooterIndex GetHeaderFooterIndex(WordStoryType storyType) {
			switch (storyType) {
				case WordStoryType.EvenPagesHeader:
				case WordStoryType.EvenPagesFooter:
					return WordHeaderFooterIndex.EvenPages;
				case WordStoryType.FirstPageHeader:
				case WordStoryType.FirstPageFooter:
					return WordHeaderFooterIndex.FirstPage;
				case WordStoryType.PrimaryHeader:
				case WordStoryType.PrimaryFooter:
					return WordHeaderFooterIndex.Primary;
				default:
					throw new ArgumentOutOfRangeException(nameof(storyType));
			}
		}

		/// <summary>
		/// Any index other than EvenPages or FirstPage falls to Primary. This means
		/// GetHeaderStoryType(GetHeaderFooterIndex(FirstPageFooter)) gives FirstPageHeader.
		/// </summary>
		public static WordStoryType GetHeaderStoryType(WordHeaderFooterIndex index) {
			switch (index) {
				case WordHeaderFooterIndex.EvenPages: return WordStoryType.EvenPagesHeader;
				case WordHeaderFooterIndex.FirstPage: return WordStoryType.FirstPageHeader;
				default: return WordStoryType.PrimaryHeader;
			}
		}

		/// <summary>
		/// Mirrors GetHeaderStoryType for footers, with the same fallback to PrimaryFooter.
		/// </summary>
		public static WordStoryType GetFooterStoryType(WordHeaderFooterIndex index) {
			switch (index) {
				case WordHeaderFooterIndex.EvenPages: return WordStoryType.EvenPagesFooter;
				case WordHeaderFooterIndex.FirstPage: return WordStoryType.FirstPageFooter;
				default: return WordStoryType.PrimaryFooter;
			}
		}
	}
}
