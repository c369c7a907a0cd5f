/*
 * Exposes GET endpoints under FacilityAudit that list facility audits, all of them or those for
 * one facility, or fetch one audit by ID, all from the user database. Each action pulls its query
 * from DatabaseService and resolves the schema with GetSchema. It then opens a connection for the
 * signed-in customer and converts rows with ToFacilityAudit before the table and the connection
 * are disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Web.Http;
using PQIWS_API.Models;
using PQIWS_API.Queries;

namespace PQIWS_API.Controllers
{
    [RoutePrefix("FacilityAudit")]
    public class FacilityAuditController: PQIControllerBase
    {
        #region GetFacilityAudits

        [Route]
        [HttpGet]
        public List<Models.FacilityAudit> GetFacilityAudits()
        {
            Query query = DatabaseService.FacilityAuditsQuery;
            string db = GetSchema(DatabaseConfig.UserDB);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable facilityAudit = query.RetrieveData(fi3Conn, db))
                return facilityAudit.AsEnumerable().Select(ToFacilityAudit).ToList();
        }
        /// <summary>
        /// Has the same empty route and name as the parameterless overload, and Web API chooses
        /// this one when a facilityID query parameter is supplied.
        /// </summary>
        [Route]
        [HttpGet]
        public List<Models.FacilityAudit> GetFacilityAudits(int facilityID)
        {
            Query query = DatabaseService.FacilityAuditsByFacilityQuery;
            string db = GetSchema(DatabaseConfig.UserDB);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable facilityAudit = query.RetrieveData(fi3Conn, db, facilityID))
                return facilityAudit.AsEnumerable().Select(ToFacilityAudit).ToList();
        }
        [Route("{facilityAuditID}")]
        [HttpGet]
        public Models.FacilityAudit GetFacilityAudit(int facilityAuditID)
        {
            Query query = DatabaseService.FacilityAuditQuery;
            string db = GetSchema(DatabaseConfig.UserDB);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable facility = query.RetrieveData(fi3Conn, db, facilityAuditID))
            {
                // An ID with no row becomes a 404 rather than a null body, and rows beyond the
                // first are ignored.
                if (facility.Rows.Count == 0) throw new HttpResponseException(HttpStatusCode.NotFound);

                return ToFacilityAudit(facility.Rows[0]);
            }
        }

        /// <summary>
        /// StartDate and EndDate are read as non-nullable DateTime, so a row with either column
        /// null makes the conversion throw. The string columns simply map null to null.
        /// </summary>
        private Models.FacilityAudit ToFacilityAudit(DataRow row) => new Models.FacilityAudit()
        {
            Path = row.Field<string>("Path"),
            Facility = row.Field<string>("Facility"),
            Areas = row.Field<string>("Areas"),
            Equipment = row.Field<string>("Equipment"),
            AuditName = row.Field<string>("AuditName"),
            StartDate = row.Field<DateTime>("StartDate"),
            EndDate = row.Field<DateTime>("EndDate"),
            Notes = row.Field<string>("Notes"),
        };

        #endregion
    }
}
