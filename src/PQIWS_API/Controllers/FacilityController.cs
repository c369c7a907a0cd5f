/*
 * Provides GET endpoints under Facility that list facilities, optionally filtered by address, or
 * fetch one facility by ID from the user database. Every action follows the same sequence: choose
 * a query from DatabaseService, resolve the schema, open the customer's connection, run the query
 * with any ID argument and map the rows through ToFacility.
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
    [RoutePrefix("Facility")]
    public class FacilityController: PQIControllerBase
    {
        #region GetFacility

        [Route]
        [HttpGet]
        public List<Models.Facility> GetFacilities()
        {
            Query query = DatabaseService.FacilitiesQuery;
            string db = GetSchema(DatabaseConfig.UserDB);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable facilities = query.RetrieveData(fi3Conn, db))
                return facilities.AsEnumerable().Select(ToFacility).ToList();
        }

        /// <summary>
        /// Routed by the addressID query parameter. Without that parameter, the parameterless
        /// GetFacilities answers the same URL.
        /// </summary>
        [Route]
        [HttpGet]
        public List<Models.Facility> GetFacilities(int addressID)
        {
            Query query = DatabaseService.FacilitiesByAddressQuery;
            string db = GetSchema(DatabaseConfig.UserDB);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable facilities = query.RetrieveData(fi3Conn, db, addressID))
                return facilities.AsEnumerable().Select(ToFacility).ToList();
        }

        [Route("{facilityID}")]
        [HttpGet]
        public Models.Facility GetFacility(int facilityID)
        {
            Query query = DatabaseService.FacilityQuery;
            string db = GetSchema(DatabaseConfig.UserDB);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable facility = query.RetrieveData(fi3Conn, db, facilityID))
            {
                // Returns 404 when the ID matches nothing, and ignores any rows beyond the first.
                if (facility.Rows.Count == 0) throw new HttpResponseException(HttpStatusCode.NotFound);

                return ToFacility(facility.Rows[0]);
            }
        }

        /// <summary>
        /// Every column is read as a string, so null columns give null properties rather than
        /// failing the conversion.
        /// </summary>
        private Models.Facility ToFacility(DataRow row) => new Models.Facility()
        {
            Path = row.Field<string>("Path"),
            Address = row.Field<string>("Address"),
            FacilityAudits = row.Field<string>("FacilityAudits"),
            Name = row.Field<string>("Name"),
            Voltage = row.Field<string>("Voltage"),
            UtilitySupplyVoltage = row.Field<string>("UtilitySupplyVoltage")
        };

        #endregion
    }
}
