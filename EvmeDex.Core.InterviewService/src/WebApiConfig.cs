/*
 * Route setup for Web API. Only attribute routes are mapped, so every controller action needs a
 * route attribute to be reachable.
 */
namespace EvmeDex.Core.InterviewService
{
    using System.Web.Http;

    public static class WebApiConfig
    {
        #region METHODS -> Public

        public static void Register(HttpConfiguration config)
        {
            // Web API routes
            config.MapHttpAttributeRoutes();
        }

        #endregion //METHODS 
    }
}
