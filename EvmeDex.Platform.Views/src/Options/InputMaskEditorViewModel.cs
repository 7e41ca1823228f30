using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// Model used by InputMaskEditorView object.
    /// </summary>
    public sealed class InputMaskEditorViewModel : ListEditorViewModel<InputMask>
    {
        /// <summary>
        /// The list always ends with one blank row, which serves as the placeholder for a new
        /// entry.
        /// </summary>
        public InputMaskEditorViewModel() : base(FormatInfo.GetUserInputMasks().Select(s => new InputMask(s)).Concat(new[] { new InputMask(string.Empty) }))
        {
        }

        /// <summary>
        /// Saves Input Masks to settings.
        /// </summary>
        internal override void SaveChanges()
        {
            FormatInfo.SetUserInputMasks(Items.Select(im => im.Mask));
        }

        /// <summary>
        /// Checks for a new item.
        /// </summary>
        /// <param name="item">Item to query.</param>
        /// <returns>A value that indicates if the item is new.</returns>
        protected override bool IsNewItem(InputMask item)
        {
            return string.IsNullOrWhiteSpace(item.Mask);
        }

        /// <summary>
        /// Creates a new InputMask instance.
        /// </summary>
        /// <returns>New InputMask instance.</returns>
        protected override InputMask NewItem()
        {
            return new InputMask(string.Empty);
        }

        /// <summary>
        /// Resets items to original collection.
        /// </summary>
        /// <param name="items">Items to reset.</param>
        protected override void ResetItems(IList<InputMask> items)
        {
            // The update is done on a list of plain mask strings, and the InputMask items are then
            // rebuilt from it. The items parameter is not used; Items is used instead.
            List<string> names = Items.Select(m => m.Mask).ToList();
            FormatInfo.UpdateInputMasksCollection(names, FormatInfo.GetDefaultInputMasks());

            // Clearing and refilling in place keeps the same ObservableCollection, so the grid
            // binding stays attached.
            Items.Clear();
            foreach (var name in names)
                Items.Add(new InputMask(name));
        }
    }
}
