/*
 * Saves and restores a pair of grid column widths as one "left/right" string under the Window
 * section, using the Util settings helpers. A null or empty entry name throws
 * ArgumentNullException in both methods.
 */
using EvmeDex.Platform.Utility;
using System;
using System.Windows;
using Util = EvmeDex.Platform.Utility.Util;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class GridSizingUtilities
    {
        public static void SaveColumnStarWidths(string windowEntry, GridLength leftWidth, GridLength rightWidth)
        {
            if (string.IsNullOrEmpty(windowEntry))
            {
                throw new ArgumentNullException(nameof(windowEntry));
            }

            // Only each Value is written, so units are lost and reads always return star lengths;
            // for example, 2* and 3* give "2/3".
            Util.WriteHDRegString("Window", windowEntry, $"{leftWidth.Value}/{rightWidth.Value}");

        }

        public static bool GetColumnStarWidths(string windowEntry, out GridLength leftLength, out GridLength rightLength)
        {
            if (string.IsNullOrEmpty(windowEntry))
            {
                throw new ArgumentNullException(nameof(windowEntry));
            }

            string gridItemWidths = Util.GetHDRegString("Window", windowEntry, null);

            if (!string.IsNullOrWhiteSpace(gridItemWidths))
            {
                string[] GridItemWidthArray = gridItemWidths.Split('/');
                double leftSize, rightSize;

                // If the stored string is valid
                if (GridItemWidthArray.Length == 2 &&
                    double.TryParse(GridItemWidthArray[0], out leftSize) &&
                    double.TryParse(GridItemWidthArray[1], out rightSize))
                {
                    leftLength = new GridLength(leftSize, GridUnitType.Star);
                    rightLength = new GridLength(rightSize, GridUnitType.Star);
                    return true;
                }
            }
            
            // Missing or malformed data leaves both columns at 1* and returns false.
            leftLength = rightLength = new GridLength(1, GridUnitType.Star);
            return false;
        }
    }
}
