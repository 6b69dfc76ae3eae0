/*
 * Sets up MVC when the application starts, registering areas first and then the routes.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace ChartApplication
{
    public class MvcApplication : System.Web.HttpApplication
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Requests for .axd handlers bypass MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // An empty path resolves to Result/Save with no id, so the site opens on the result
            // form.
            routes.MapRoute(
                "Default", // Route name
                "{controller}/{action}/{id}", // URL with parameters
                new { controller = "Result", action = "Save", id = UrlParameter.Optional } // Parameter defaults
            );

        }

        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();

            RegisterRoutes(RouteTable.Routes);
        }
    }
}
