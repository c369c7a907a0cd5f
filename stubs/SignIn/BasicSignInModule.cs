// Stand-in for the host's sign-in (IIS's authentication in production):
// "Authorization: Basic base64(customerID:anything)" signs the request in as customerID.
// Without that header the user stays anonymous.
namespace SignIn
{
	using System;
	using System.Security.Principal;
	using System.Text;
	using System.Web;

	public class BasicSignInModule : IHttpModule
	{
		public void Init(HttpApplication application)
		{
			application.AuthenticateRequest += (sender, e) =>
			{
				var header = application.Request.Headers["Authorization"];
				if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
				var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
				var customerID = credentials.Split(':')[0];
				application.Context.User = new GenericPrincipal(new GenericIdentity(customerID, "Basic"), new string[0]);
			};
		}

		public void Dispose()
		{
		}
	}
}
