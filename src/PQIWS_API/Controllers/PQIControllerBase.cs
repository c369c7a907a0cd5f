/*
 * Gives every PQI controller authorization, lazy access to the shared DatabaseConfig, a
 * per-customer connection opener and the mapping from database names to schema strings. The
 * signed-in user's identity name serves as both the ClientID and the customer key used to open
 * connections.
 */
using System;
using System.Net;
using System.Web.Http;

namespace PQIWS_API.Controllers
{
    [Authorize]
    public abstract class PQIControllerBase: ApiController
    {
        public string ClientID => User.Identity.Name;

        public DatabaseConfig DatabaseService
        {
            get
            {
                // The instance is cached on this controller after the first successful read. A
                // null Instance is not cached, so each later access checks again and throws.
                if (_DatabaseService != null) return _DatabaseService;

                _DatabaseService = DatabaseConfig.Instance;
                if (_DatabaseService == null)
                    throw new InvalidOperationException("Database service is not registered.");
                return _DatabaseService;
            }
        }

        private string Customer => User.Identity.Name;

        private DatabaseConfig _DatabaseService { get; set; }

        public IConnectionWrapper OpenConnection()
        {
            IConnectionWrapper connectionWrapper = DatabaseService.OpenConnection(Customer);
            // A null wrapper means this customer gets no connection, and the request ends with
            // 403.
            if (connectionWrapper == null)
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            return connectionWrapper;
        }

        public string GetSchema(string db)
        {
            switch (db)
            {
                case DatabaseConfig.UserDB:
                    return String.Empty;
                case DatabaseConfig.PelmetraDB:
                    return "PELMETRA_SHR.";
                // Any name other than the two known databases is treated as a missing resource
                // rather than a server error.
                default:
                    throw new HttpResponseException(HttpStatusCode.NotFound);
            }
        }
        public string GetShareSchema(string db)
        {
            switch (db)
            {
                case DatabaseConfig.UserDB:
                    return "MY_SHR.";
                case DatabaseConfig.PelmetraDB:
                    return "PELMETRA_SHR.";
                default:
                    throw new HttpResponseException(HttpStatusCode.NotFound);
            }
        }
    }
}
