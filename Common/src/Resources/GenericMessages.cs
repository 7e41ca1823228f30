namespace Common
{
    /// <summary>
    /// Strings shared by the upload tools (message box captions and the URL hint), read from
    /// GenericMessages.resx.
    /// </summary>
    public static class GenericMessages
    {
        private static System.Resources.ResourceManager s_resourceManager;

        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (s_resourceManager == null)
                    s_resourceManager = new System.Resources.ResourceManager("Common.Resources.GenericMessages", typeof(GenericMessages).Assembly);
                return s_resourceManager;
            }
        }

        public static System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>Looks up a localized string similar to Warning.</summary>
        public static string Warning => ResourceManager.GetString("Warning", Culture);

        /// <summary>Looks up a localized string similar to Error.</summary>
        public static string Error => ResourceManager.GetString("Error", Culture);

        /// <summary>Looks up a localized string similar to Please enter a valid http or https URL.</summary>
        public static string ValidURLPlease => ResourceManager.GetString("ValidURLPlease", Culture);
    }
}
