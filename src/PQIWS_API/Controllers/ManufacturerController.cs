/*
 * Serves manufacturer lookups under Manufacturer from two sources, the user database and
 * PelmetraDB, chosen by the db route segment or combined. Each query call gets an object array
 * holding the database name and its schema string from GetSchema, plus the ID when a single
 * manufacturer is fetched. GetSchema runs before the connection opens, so an unrecognized db name
 * yields 404 without touching the database.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Web.Http;
using PQIWS_API.Models;
using PQIWS_API.Queries;

namespace PQIWS_API.Controllers
{
    [RoutePrefix("Manufacturer")]
    public class ManufacturerController: PQIControllerBase
    {
        #region GetManufacturers

        [Route]
        [HttpGet]
        public List<Models.Manufacturer> GetManufacturers()
        {
            Query query = DatabaseService.ManufacturersQuery;

            string dbUser = GetSchema(DatabaseConfig.UserDB);
            string dbPELMETRA = GetSchema(DatabaseConfig.PelmetraDB);

            // Both queries run on the one connection. The result lists the user-database rows
            // first, then the PelmetraDB rows, with no de-duplication between them.
            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable manufacturerUser = query.RetrieveData(fi3Conn, new object[] { DatabaseConfig.UserDB, dbUser }))
            using (DataTable manufacturerPELMETRA = query.RetrieveData(fi3Conn, new object[] { DatabaseConfig.PelmetraDB, dbPELMETRA }))
                return manufacturerUser.AsEnumerable().Concat(manufacturerPELMETRA.AsEnumerable())
                                       .Select(ToManufacturer).ToList();
        }

        [Route("{db}")]
        [HttpGet]
        public List<Models.Manufacturer> GetManufacturer(string db)
        {
            Query query = DatabaseService.ManufacturersQuery;
            string dbSchema = GetSchema(db);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable manufacturer = query.RetrieveData(fi3Conn, new object[] { db, dbSchema }))
                return manufacturer.AsEnumerable().Select(ToManufacturer).ToList();
        }

        [Route("{db}/{manufacturerID}")]
        [HttpGet]
        public Models.Manufacturer GetManufacturer(string db, int manufacturerID)
        {
            Query query = DatabaseService.ManufacturerQuery;
            string dbSchema = GetSchema(db);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable manufacturer = query.RetrieveData(fi3Conn, new object[] { db, dbSchema }, manufacturerID))
            {
                // A manufacturer ID is looked up only within the named database, and no row there
                // gives 404.
                if (manufacturer.Rows.Count == 0) throw new HttpResponseException(HttpStatusCode.NotFound);

                return ToManufacturer(manufacturer.Rows[0]);
            }
        }

        /// <summary>
        /// Path, Series, Name and URL are all read as strings, so null columns come through as null
        /// properties.
        /// </summary>
        private Models.Manufacturer ToManufacturer(DataRow row) => new Models.Manufacturer()
        {
            Path = row.Field<string>("Path"),
            Series = row.Field<string>("Series"),
            Name = row.Field<string>("Name"),
            URL = row.Field<string>("URL"),
        };

        #endregion
    }
}
