/*
 * Sets up the web application at start. It enables Web API attribute routes and adds an exception
 * filter, adds the MVC error-handling filter, and maps a help-page route. Last, it builds the
 * DatabaseConfig singleton.
 */
namespace PQIWS_API
{
	using System.Web.Http;
	using System.Web.Mvc;
	using System.Web.Routing;

	public class WebApiApplication : System.Web.HttpApplication
	{
		protected void Application_Start()
		{
			GlobalConfiguration.Configure(WebApiConfig.Register);
			FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
			RouteConfig.RegisterRoutes(RouteTable.Routes);
			// Reads every query SQL file, so a missing file makes application start fail.
			DatabaseConfig.Register();
		}
	}
}

namespace PQIWS_API
{
	public class FilterConfig
	{
		public static void RegisterGlobalFilters(System.Web.Mvc.GlobalFilterCollection filters)
		{
			filters.Add(new System.Web.Mvc.HandleErrorAttribute());
		}
	}
}

namespace PQIWS_API
{
	using System.Web.Mvc;

	public class RouteConfig
	{
		public static void RegisterRoutes(System.Web.Routing.RouteCollection routes)
		{
			// Keeps .axd handler requests out of MVC routing.
			routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

			var helpRoute = routes.MapRoute(
				name: "Help Area",
				url: "{controller}/{action}/{id}",
				defaults: new { controller = "Help", action = "Index", id = System.Web.Mvc.UrlParameter.Optional }
			);
			// The area token sends matching requests to controllers in the HelpPage area.
			helpRoute.DataTokens = new System.Web.Routing.RouteValueDictionary(new { area = "HelpPage" });
		}
	}
}

namespace PQIWS_API
{
	using System.Web.Http;

	public static class WebApiConfig
	{
		public static void Register(System.Web.Http.HttpConfiguration config)
		{
			// Web API routes
			config.MapHttpAttributeRoutes();
			config.Filters.Add(new Filters.CaptureExceptionFilterAttribute());
		}
	}
}
