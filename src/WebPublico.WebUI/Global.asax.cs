/*
 * Starts the MVC site. It registers global filters, then routes: .axd handlers are ignored and
 * attribute routes come before the default Home/Index route, so they match first. Next it installs
 * the Ninject controller factory, and last it calls SeedIfEmpty with a fresh EFDbContext.
 */
using System.Web.Mvc;
using System.Web.Routing;
using ProyectoCalidad.Domain.Concrete;

namespace WebPublico.WebUI
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapMvcAttributeRoutes();
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
            ControllerBuilder.Current.SetControllerFactory(new ProyectoCalidad.WebUI.Infrastructure.NinjectControllerFactory());
            new Migrations.Configuration().SeedIfEmpty(new EFDbContext());
        }
    }
}
