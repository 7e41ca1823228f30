/*
 * Registers attribute routes first, then one conventional route that picks a controller by name
 * under the hd prefix.
 */
using System.Web.Http;

namespace EvmeDex.Platform.Service
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API routes
            config.MapHttpAttributeRoutes();

            // The template has no action or id segment, so dispatch depends on the HTTP verb.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "hd/{controller}"
            );
        }
    }
}
