/*
 * Fills the font picker for the advanced merge field panel with the fonts FontListHelper returns
 * for this control's top-level window.
 */
using EvmeDex.Platform.Views.Common;
using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Interaction logic for AdvancedMergeFieldPropsView.xaml
    /// </summary>
    public partial class AdvancedMergeFieldPropsView : UserControl
    {
        public AdvancedMergeFieldPropsView()
        {
            InitializeComponent();

            var appdDataFonts = FontListHelper.GetAllFonts(VisualTreeUtil.GetTopLevelWindowHandle(this));
            appdDataFonts.Sort();
            // Inserted after sorting so the blank entry stays first; it matches the empty font
            // name that Revert assigns.
            appdDataFonts.Insert(0, string.Empty);
            FontComboBox.ItemsSource = appdDataFonts;
        }
    }
}
