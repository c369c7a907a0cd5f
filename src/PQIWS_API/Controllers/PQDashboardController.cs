/*
 * Backs a dashboard with three GET actions, each scoped to one facility in the user database. They
 * return the facility's descriptive and address details, whether a disturbance of a given
 * magnitude and duration impacts it, and which equipment that disturbance would impact. Each
 * action fetches its query from DatabaseService, resolves the user schema and opens the customer's
 * connection. It passes facilityID, and the two impact actions also pass magnitude and duration in
 * that order. Unlike the resource controllers, these routes are named after the action, and every
 * argument arrives as a query parameter.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Web.Http;
using PQIWS_API.Models.PQDashboard;
using PQIWS_API.Queries;

namespace PQIWS_API.Controllers
{
    [RoutePrefix("PQDashboard")]
    public class PQDashboardController: PQIControllerBase
    {
        #region PQDashboard

        [Route("GetFacilityInfo")]
        [HttpGet]
        public FacilityInfo GetFacilityInfo(int facilityID)
        {
            Query query = DatabaseService.FacilityInfoQuery;
            string db = GetSchema(DatabaseConfig.UserDB);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable facilityInfo = query.RetrieveData(fi3Conn, db, facilityID))
            {
                // A facility with no info row gives 404. Otherwise the first row is mapped field
                // by field, with every column read as a string.
                if (facilityInfo.Rows.Count == 0) throw new HttpResponseException(HttpStatusCode.NotFound);

                DataRow row = facilityInfo.Rows[0];

                return new FacilityInfo()
                {
                    FacilityName = row.Field<string>("FacilityName"),
                    FacilityVoltage = row.Field<string>("FacilityVoltage"),
                    UtilitySupplyVoltage = row.Field<string>("UtilitySupplyVoltage"),
                    AddressLine1 = row.Field<string>("AddressLine1"),
                    AddressLine2 = row.Field<string>("AddressLine2"),
                    City = row.Field<string>("City"),
                    StateOrProvince = row.Field<string>("StateOrProvince"),
                    PostalCode = row.Field<string>("PostalCode"),
                    Country = row.Field<string>("Country"),
                    CompanyName = row.Field<string>("CompanyName"),
                    Industry = row.Field<string>("Industry")
                };
            }
        }

        [Route("IsImpacted")]
        [HttpGet]
        public bool IsImpacted(int facilityID, double magnitude, double duration)
        {
            Query query = DatabaseService.IsImpactedQuery;
            string db = GetSchema(DatabaseConfig.UserDB);

            // The arguments follow the same order as in GetEquipmentImpacted, and the query's
            // single value, converted to bool, is the response.
            using (IConnectionWrapper fi3Conn = OpenConnection())
                return query.ExecuteScalar<bool>(fi3Conn, db, facilityID, magnitude, duration);
        }

        [Route("GetEquipmentImpacted")]
        [HttpGet]
        public List<EquipmentImpacted> GetEquipmentImpacted(int facilityID, double magnitude, double duration)
        {
            Query query = DatabaseService.GetEquipmentImpactedQuery;
            string db = GetSchema(DatabaseConfig.UserDB);

            // An empty table gives an empty list rather than 404, so having no impacted equipment
            // is an ordinary answer.
            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable equipmentImpacted = query.RetrieveData(fi3Conn, db, facilityID, magnitude, duration))
                return equipmentImpacted.AsEnumerable().Select(ToEquipmentImpacted).ToList();
        }

        /// <summary>
        /// SectionRank is read as a non-nullable int, so a null in that column makes the row
        /// conversion throw and fails the request.
        /// </summary>
        private EquipmentImpacted ToEquipmentImpacted(DataRow row) => new EquipmentImpacted()
        {
            Facility = row.Field<string>("Facility"),
            Area = row.Field<string>("Area"),
            SectionTitle = row.Field<string>("SectionTitle"),
            SectionRank = row.Field<int>("SectionRank"),
            ComponentModel = row.Field<string>("ComponentModel"),
            Manufacturer = row.Field<string>("Manufacturer"),
            Series = row.Field<string>("Series"),
            ComponentType = row.Field<string>("ComponentType"),
        };

        #endregion
    }
}
