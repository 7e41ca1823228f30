/*
 * Event data carrying a requested minimum height. The value is not validated.
 */
namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class MinHeightEvevtArgs : System.EventArgs
    {
        public MinHeightEvevtArgs(double minHeight)
        {
            MinHeight = minHeight;
        }

        public double MinHeight { get; }
    }
}
