using System;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    /// <summary>
    /// Grid panel configured to represent a dialog column and rows
    /// </summary>
    public class LayoutPanel : Grid
    {
        public LayoutPanel()
        {
            LayoutUpdated += LayoutPanel_LayoutUpdated;
        }

        /// <summary>
        /// Dynamically update the column and row config to fit the columns and rows of the children
        /// </summary>
        void LayoutPanel_LayoutUpdated(object sender, EventArgs e)
        {
            int count = Children.Count;
            // Two grid columns are kept for each layout column, e.g. 3 layout columns give 6
            // star-sized columns. Columns are only ever added here, never removed.
            for(int s = ColumnDefinitions.Count; s < DialogEditorViewModel.LayoutColumnCount * 2; s++)
            {
                ColumnDefinition c = new ColumnDefinition
                {
                    Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star)
                };
                ColumnDefinitions.Add(c);
            }
            // With no children, every row goes away so that no empty rows are left over.
            if(count == 0)
            {
                RowDefinitions.Clear();
                return;
            }
            // The row count comes from the last item's RowIndex, e.g. RowIndex 4 gives 5 rows.
            // This assumes children are ordered by row. If the last DataContext is not a
            // DialogItemViewModel, one row per child is used.
            DialogItemViewModel lastItem = (Children[count - 1] as ListBoxItem).DataContext as DialogItemViewModel;
            int rowCount = count;
            if(lastItem != null)
                rowCount = lastItem.RowIndex + 1;
            for(int r = RowDefinitions.Count; r < rowCount; r++)
                RowDefinitions.Add(new RowDefinition());
            // Extra rows are trimmed so the grid shrinks when items are removed.
            while(RowDefinitions.Count > rowCount)
                RowDefinitions.RemoveAt(RowDefinitions.Count - 1);
        }
    }
}
