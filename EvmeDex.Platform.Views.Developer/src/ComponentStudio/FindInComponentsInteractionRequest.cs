/*
 * Holds the options for a search across components, and its ToString turns them into a readable
 * summary. The title is fixed at construction, and the other options are plain settable
 * properties.
 */
using System.Collections.Generic;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public sealed class FindInComponentsInteractionRequest : RequestContextBase
	{
		public FindInComponentsInteractionRequest(string title)
		{
			Title = title;
		}

		public override string Title { get; }

		public string SearchText { get; set; }

		public bool MatchCase { get; set; }

		public bool WholeWords { get; set; }

		public bool LookInName { get; set; }

		public bool LookInDisplayText { get; set; }

		public bool LookInMergeText { get; set; }

		public bool LookInResources { get; set; }

		public bool LookInScripts { get; set; }

		public bool LookInNotes { get; set; }

		public bool LookInReferences { get; set; }

		/// <summary>
		/// The summary starts with the localized "SearchedFor" format applied to SearchText, then
		/// adds one localized label for each enabled option in a fixed order, joined with ", ". For
		/// example, SearchText "foo" with MatchCase and LookInName set gives three entries.
		/// </summary>
		public override string ToString()
		{
			var criteria = new List<string>
			{
				string.Format(s_resourceAccessor.GetLocalizedString("SearchedFor"), SearchText)
			};

			if (MatchCase)
			{
				criteria.Add(s_resourceAccessor.GetLocalizedString("MatchCase"));
			}

			if (WholeWords)
			{
				criteria.Add(s_resourceAccessor.GetLocalizedString("WholeWords"));
			}

			if (LookInName)
			{
				criteria.Add(s_resourceAccessor.GetLocalizedString("LookInName"));
			}

			if (LookInDisplayText)
			{
				criteria.Add(s_resourceAccessor.GetLocalizedString("LookInDisplayText"));
			}

			if (LookInMergeText)
			{
				criteria.Add(s_resourceAccessor.GetLocalizedString("LookInMergeText"));
			}

			if (LookInResources)
			{
				criteria.Add(s_resourceAccessor.GetLocalizedString("LookInResources"));
			}

			if (LookInNotes)
			{
				criteria.Add(s_resourceAccessor.GetLocalizedString("LookInNotes"));
			}

			if (LookInScripts)
			{
				criteria.Add(s_resourceAccessor.GetLocalizedString("LookInScripts"));
			}

			return string.Join(", ", criteria);
		}

		/// <summary>
		/// A single static accessor for the resource set is shared by every instance.
		/// </summary>
		private static ResourceAccessor s_resourceAccessor =
			new ResourceAccessor("ComponentManagerViewResources");
	}
}
