/*
 * Registers the site's routes in order, since the first match wins: .axd handler requests are
 * ignored, then the bare Apply path, QRCode paths and a general controller/action/id pattern, each
 * limited to controllers in the EventRegister1.Controllers namespace.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace EventRegister1
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "Apply",
                url: "Apply",
                defaults: new { controller = "Home", action = "Apply", id = UrlParameter.Optional },
                namespaces: new[] { "EventRegister1.Controllers" }
                );

            // QRCode paths open QRCode/Index when no action is given; registered before Default, which would take them.
            routes.MapRoute(
               name: "QRCode",
               url: "QRCode/{action}/{id}",
               defaults: new { controller = "QRCode", action = "Index", id = UrlParameter.Optional },
               namespaces: new[] { "EventRegister1.Controllers" }
               );

            // An empty path falls through to Home.Apply, the same action the Apply route reaches.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Apply", id = UrlParameter.Optional },
                namespaces: new[] { "EventRegister1.Controllers" }
            );
        }
    }
}
