/*
 * Application startup hands the global Web API configuration to WebApiConfig.Register once, when
 * the application starts.
 */
namespace EvmeDex.Core.InterviewService
{
    using System.Web;
    using System.Web.Http;

    public class WebApiApplication : System.Web.HttpApplication
    {
        #region METHODS -> Protected

        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }

        #endregion //METHODS 
    }
}
