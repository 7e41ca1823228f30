/*
 * Exposes a FindInComponentsInteractionRequest context as bindable properties for the find dialog.
 * Every setter writes through to Context and raises its own change notification. When Context is
 * null, the setters do nothing and the getters return fixed defaults. The look-in flags also feed
 * the aggregate LookInAll and, with SearchText, the OK command's CanProceed check, so a change to
 * any of them refreshes both.
 */
using EvmeDex.Platform.Views.Developer.LocalResources;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class FindInComponentsViewModel : DialogViewModelBase<FindInComponentsInteractionRequest>
	{
		/// <summary>
		/// This is a tri-state aggregate: true when all seven look-in flags are set, false when
		/// none are, and null for any mix.
		/// </summary>
		public bool? LookInAll
		{
			get
			{
				if (LookInName &&
					LookInDisplayText &&
					LookInMergeText &&
					LookInResources &&
					LookInScripts &&
					LookInReferences &&
					LookInNotes)
				{
					return true;
				}

				if (!LookInName &&
					!LookInDisplayText &&
					!LookInMergeText &&
					!LookInResources &&
					!LookInScripts &&
					!LookInReferences &&
					!LookInNotes)
				{
					return false;
				}
				
				return null;
			}
			set
			{
				// Assigning null leaves every flag unchanged, so the mixed state only comes from
				// setting flags one at a time.
				if (!value.HasValue)
				{
					return;
				}

				if (Context != null)
				{
					// Each flag is written to Context directly rather than through its own setter,
					// so LookInAll and the OK command are refreshed once at the end instead of
					// once per flag.
					if (Context.LookInName != value)
					{
						Context.LookInName = value.Value;
						RaisePropertyChanged(nameof(LookInName));
					}

					if (Context.LookInDisplayText != value)
					{
						Context.LookInDisplayText = value.Value;
						RaisePropertyChanged(nameof(LookInDisplayText));
					}

					if (Context.LookInMergeText != value)
					{
						Context.LookInMergeText = value.Value;
						RaisePropertyChanged(nameof(LookInMergeText));
					}

					if (Context.LookInResources != value)
					{
						Context.LookInResources = value.Value;
						RaisePropertyChanged(nameof(LookInResources));
					}

					if (Context.LookInScripts != value)
					{
						Context.LookInScripts = value.Value;
						RaisePropertyChanged(nameof(LookInScripts));
					}

					if (Context.LookInReferences != value)
					{
						Context.LookInReferences = value.Value;
						RaisePropertyChanged(nameof(LookInReferences));
					}

					if (Context.LookInNotes != value)
					{
						Context.LookInNotes = value.Value;
						RaisePropertyChanged(nameof(LookInNotes));
					}

					RaisePropertyChanged(nameof(LookInAll));
					OkCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public bool LookInName
		{
			get => Context == null ? false : Context.LookInName;

			set
			{
				if (Context != null && Context.LookInName != value)
				{
					Context.LookInName = value;
					RaisePropertyChanged(nameof(LookInName));

					// Any flag change can flip LookInAll and whether OK is enabled.
					RaisePropertyChanged(nameof(LookInAll));
					OkCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public bool LookInDisplayText
		{
			get => Context == null ? false : Context.LookInDisplayText;

			set
			{
				if (Context != null && Context.LookInDisplayText != value)
				{
					Context.LookInDisplayText = value;
					RaisePropertyChanged(nameof(LookInDisplayText));

					RaisePropertyChanged(nameof(LookInAll));
					OkCommand.RaiseCanExecuteChanged();
				}
			}
		}
		public bool LookInMergeText
		{
			// With no Context, Name and DisplayText default to false while the rest default to
			// true, so LookInAll then reads as null.
			get => Context == null ? true : Context.LookInMergeText;

			set
			{
				if (Context != null && Context.LookInMergeText != value)
				{
					Context.LookInMergeText = value;
					RaisePropertyChanged(nameof(LookInMergeText));

					RaisePropertyChanged(nameof(LookInAll));
					OkCommand.RaiseCanExecuteChanged();
				}
			}
		}
		public bool LookInResources
		{
			get => Context == null ? true : Context.LookInResources;
			set
			{
				if (Context != null && Context.LookInResources != value)
				{
					Context.LookInResources = value;
					RaisePropertyChanged(nameof(LookInResources));

					RaisePropertyChanged(nameof(LookInAll));
					OkCommand.RaiseCanExecuteChanged();
				}
			}
		}
		public bool LookInScripts
		{
			get => Context == null ? true : Context.LookInScripts;
			set
			{
				if (Context != null && Context.LookInScripts != value)
				{
					Context.LookInScripts = value;
					RaisePropertyChanged(nameof(LookInScripts));

					RaisePropertyChanged(nameof(LookInAll));
					OkCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public bool LookInNotes
		{
			get => Context == null ? true : Context.LookInNotes;

			set
			{
				if (Context != null && Context.LookInNotes != value)
				{
					Context.LookInNotes = value;
					RaisePropertyChanged(nameof(LookInNotes));

					RaisePropertyChanged(nameof(LookInAll));
					OkCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public bool LookInReferences
		{
			get => Context == null ? true : Context.LookInReferences;

			set
			{
				if (Context != null && Context.LookInReferences != value)
				{
					Context.LookInReferences = value;
					RaisePropertyChanged(nameof(LookInReferences));

					RaisePropertyChanged(nameof(LookInAll));
					OkCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public string SearchText
		{
			get => Context == null ? string.Empty : Context.SearchText;
			set
			{
				if (Context != null && Context.SearchText != value)
				{
					Context.SearchText = value;
					RaisePropertyChanged(nameof(SearchText));
					// An empty search text disables OK, so each text change rechecks the command.
					OkCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public bool MatchCase
		{
			get => Context == null ? false : Context.MatchCase;
			set
			{
				if (Context != null && Context.MatchCase != value)
				{
					Context.MatchCase = value;
					// Case and whole-word options do not take part in CanProceed, so the command
					// is not refreshed here.
					RaisePropertyChanged(nameof(MatchCase));
				}
			}
		}

		public bool WholeWords
		{
			get => Context == null ? false : Context.WholeWords;
			set
			{
				if (Context != null && Context.WholeWords != value)
				{
					Context.WholeWords = value;
					RaisePropertyChanged(nameof(WholeWords));
				}
			}
		}

		public bool RequiredValuesAreValid => true;
		
		public override void OnDialogOpened(IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);

			// An empty property name tells bindings that every property changed, so they all
			// re-read from the newly supplied Context.
			RaisePropertyChanged(string.Empty);
		}

		protected override bool CanProceed()
		{
			// OK needs at least one look-in flag and a non-empty search text. For example, only
			// LookInNotes set with text "x" makes LookInAll null, which is not false, so the
			// dialog can proceed.
			return LookInAll != false && !string.IsNullOrEmpty(SearchText);
		}
	}
}
