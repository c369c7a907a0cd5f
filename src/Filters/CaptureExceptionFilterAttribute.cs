/*
 * Web API exception filter: traces the full exception text, then replaces the response with a 500
 * error carrying only the exception's message.
 */
namespace PQIWS_API.Filters
{
	using System.Diagnostics;
	using System.Net;
	using System.Net.Http;
	using System.Web.Http.Filters;

	public class CaptureExceptionFilterAttribute : ExceptionFilterAttribute
	{
		public override void OnException(HttpActionExecutedContext actionExecutedContext)
		{
			Trace.TraceError(actionExecutedContext.Exception.ToString());
			actionExecutedContext.Response = actionExecutedContext.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, actionExecutedContext.Exception.Message);
		}
	}
}
