using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    ///  Singleton class used to provide a way of managing the dialog service for the WordAddIn.
    ///  Used because mulitple instances of Word can open up a window.
    /// </summary>
    public class WordAddInDialogServiceSingleton
    {
        /// <summary>
        /// Private constructor
        /// </summary>
        private WordAddInDialogServiceSingleton()
        {
        }

        /// <summary>
        /// Singleton instance for the dialog service
        /// </summary>
        public static IDialogService Instance
        {
            // The setter is public so the host assigns the shared dialog service once; it stays
            // null until then.
            get;
            set;
        }
    }
}
