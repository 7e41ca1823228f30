namespace ConfigureUpload.Resources
{
    /// <summary>
    /// Strings of the message box shown after a developer import, read from SuccessMessages.resx.
    /// </summary>
    internal static class SuccessMessages
    {
        private static System.Resources.ResourceManager s_resourceManager;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (s_resourceManager == null)
                    s_resourceManager = new System.Resources.ResourceManager("ConfigureUpload.Resources.SuccessMessages", typeof(SuccessMessages).Assembly);
                return s_resourceManager;
            }
        }

        internal static System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>Looks up a localized string similar to The hub upload site was added:.</summary>
        internal static string Site => ResourceManager.GetString("Site", Culture);

        /// <summary>Looks up a localized string similar to To upload to this site, open EvmeDex Developer and choose Upload to Hub..</summary>
        internal static string TopInstructions => ResourceManager.GetString("TopInstructions", Culture);

        /// <summary>Looks up a localized string similar to In the upload window, choose the site.</summary>
        internal static string MiddleInstructions => ResourceManager.GetString("MiddleInstructions", Culture);

        /// <summary>Looks up a localized string similar to  from the list of upload locations..</summary>
        internal static string BottomInstructions => ResourceManager.GetString("BottomInstructions", Culture);
    }
}
