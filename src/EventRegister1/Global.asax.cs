using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace EventRegister1
{
    // 注意: 如需啟用 IIS6 或 IIS7 傳統模式的說明，
    // 請瀏覽 http://go.microsoft.com/?LinkId=301868
    public class MvcApplication : System.Web.HttpApplication
    {
        /// <summary>
        /// Routes are registered once, when the application starts.
        /// </summary>
        protected void Application_Start()
        {
            // Areas are registered before the main routes, so area routes are matched first.
            AreaRegistration.RegisterAllAreas();
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
