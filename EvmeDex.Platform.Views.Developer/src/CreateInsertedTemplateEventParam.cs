/*
 * Validates and holds the inputs for creating an inserted template: a non-blank file path and
 * title, a non-null description, a character range, and a task that callers can replace.
 */
using System;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    public sealed class CreateInsertedTemplateEventParam
    {
        public CreateInsertedTemplateEventParam(string templateFilePath, string title, string description, int rangeStart, int rangeEnd)
        {
            if (templateFilePath == null)
            {
                throw new ArgumentNullException(nameof(templateFilePath));
            }
            if (String.IsNullOrWhiteSpace(templateFilePath))
            {
                throw new ArgumentException("Cannot be while space.", nameof(templateFilePath));
            }
            if (title == null)
            {
                throw new ArgumentNullException(nameof(title));
            }
            if (String.IsNullOrWhiteSpace(title))
            {
                throw new ArgumentException("Cannot be white space.", nameof(title));
            }
            // Description is only checked for null, so an empty or whitespace description is
            // accepted.
            if (description == null)
            {
                throw new ArgumentNullException(nameof(description));
            }
            // The range must satisfy 0 <= rangeStart <= rangeEnd; for example start 5 with end 3
            // throws here, naming rangeStart rather than rangeEnd.
            if (rangeStart < 0 || rangeStart > rangeEnd)
            {
                throw new ArgumentOutOfRangeException(nameof(rangeStart));
            }
            if (rangeEnd < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(rangeEnd));
            }
            this.TemplateFilePath = templateFilePath;
            this.Title = title;
            this.Description = description;
            this.RangeStart = rangeStart;
            this.RangeEnd = rangeEnd;
            // CreationTask starts as an already completed task, so awaiting it before anything is
            // assigned returns at once.
            this.CreationTask = Task.CompletedTask;
        }

        public string TemplateFilePath { get; }

        public string Title { get; }

        public string Description { get; }

        public int RangeStart { get; }

        public int RangeEnd { get; }

        /// <summary>
        /// The only mutable member; every other value is fixed by the constructor's checks.
        /// </summary>
        public Task CreationTask { get; set; }
    }
}
