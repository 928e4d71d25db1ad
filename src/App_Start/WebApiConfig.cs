/*
 * Turns on attribute routing only, so actions are reached solely through their Route attributes.
 */
using System.Web.Http;

namespace Api.Authorization_Net
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
        }
    }
}
