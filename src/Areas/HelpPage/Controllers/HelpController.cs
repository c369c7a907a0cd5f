/*
 * Returns every route the Web API explorer reports as plain text, one line each: HTTP method, a
 * space, relative path.
 */
namespace PQIWS_API.Areas.HelpPage.Controllers
{
	using System.Linq;
	using System.Web.Http;
	using System.Web.Mvc;

	public class HelpController : Controller
	{
		public ActionResult Index()
		{
			var routes = GlobalConfiguration.Configuration.Services.GetApiExplorer().ApiDescriptions
				.Select(description => description.HttpMethod + " " + description.RelativePath);
			return Content(string.Join("\n", routes), "text/plain");
		}
	}
}
