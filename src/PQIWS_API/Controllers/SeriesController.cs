/*
 * Answers GET requests under Series for product series from the user database, from PelmetraDB, or
 * from both at once, optionally narrowed to one manufacturer or one series ID. Each query receives
 * the database name and its GetSchema string together in an object array, plus the manufacturer or
 * series ID when one applies. ToSeries turns rows from any source into models before the tables
 * and the connection are disposed.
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
    [RoutePrefix("Series")]
    public class SeriesController: PQIControllerBase
    {
        #region GetSeries

        [Route]
        [HttpGet]
        public List<Models.Series> GetSeries()
        {
            Query query = DatabaseService.SeriesQuery;

            string dbUser = GetSchema(DatabaseConfig.UserDB);
            string dbPELMETRA = GetSchema(DatabaseConfig.PelmetraDB);

            // The two queries run over one connection, and the user-database series come before
            // the PelmetraDB series in the combined list.
            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable seriesUser = query.RetrieveData(fi3Conn, new object[] { DatabaseConfig.UserDB, dbUser }))
            using (DataTable seriesPELMETRA = query.RetrieveData(fi3Conn, new object[] { DatabaseConfig.PelmetraDB, dbPELMETRA }))
                return seriesUser.AsEnumerable().Concat(seriesPELMETRA.AsEnumerable())
                                    .Select(ToSeries).ToList();
        }

        [Route("{db}")]
        [HttpGet]
        public List<Models.Series> GetSeries(string db)
        {
            Query query = DatabaseService.SeriesQuery;
            string dbSchema = GetSchema(db);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable seriesUser = query.RetrieveData(fi3Conn, new object[] { db, dbSchema }))
                return seriesUser.AsEnumerable().Select(ToSeries).ToList();
        }

        /// <summary>
        /// Shares the {db} route with GetSeries(string db). Web API picks this overload only when a
        /// manufacturerID query parameter is present, and it then runs SeriesByManufacturerQuery
        /// instead of SeriesQuery.
        /// </summary>
        [Route("{db}")]
        [HttpGet]
        public List<Models.Series> GetSeries(string db, int manufacturerID)
        {
            Query query = DatabaseService.SeriesByManufacturerQuery;
            string dbSchema = GetSchema(db);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable seriesUser = query.RetrieveData(fi3Conn, new object[] { db, dbSchema }, manufacturerID))
                return seriesUser.AsEnumerable().Select(ToSeries).ToList();
        }
        [Route("{db}/{seriesID}")]
        [HttpGet]
        public Models.Series GetOneSeries(string db, int seriesID)
        {
            Query query = DatabaseService.OneSeriesQuery;
            string dbSchema = GetSchema(db);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable series = query.RetrieveData(fi3Conn, new object[] { db, dbSchema }, seriesID))
            {
                // An unknown db has already stopped in GetSchema with 404 before any connection
                // opened. A known db with no matching series also gives 404.
                if (series.Rows.Count == 0) throw new HttpResponseException(HttpStatusCode.NotFound);

                return ToSeries(series.Rows[0]);
            }
        }

        /// <summary>
        /// Every column is read as a string, so null values pass through as null properties instead
        /// of throwing.
        /// </summary>
        private Models.Series ToSeries(DataRow row) => new Models.Series()
        {
            Path = row.Field<string>("Path"),
            Manufacturer = row.Field<string>("Manufacturer"),
            Components = row.Field<string>("Components"),
            Name = row.Field<string>("Name"),
            Description = row.Field<string>("Description"),
            URL = row.Field<string>("URL"),
        };
        #endregion
    }
}
