// Strings class for TestBrowserResources.resx (window title and error texts of the test browser).
namespace EvmeDex.Platform.TestBrowser.LocalResources
{
    internal class TestBrowserResources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Platform.TestBrowser.LocalResources.TestBrowserResources", typeof(TestBrowserResources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string TestInterview
        {
            get { return ResourceManager.GetString("TestInterview", resourceCulture); }
        }
    }
}
