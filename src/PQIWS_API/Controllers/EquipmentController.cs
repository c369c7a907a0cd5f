/*
 * Serves read-only GET endpoints under the Equipment prefix that return equipment records from the
 * user database: all records, those for one facility audit or one area, or a single record by ID.
 * Each action takes its query from DatabaseService and its schema string from GetSchema. It then
 * opens a connection for the signed-in customer, runs the query and maps every row through
 * ToEquipment. ToList builds the result before the using blocks dispose the table and the
 * connection.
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
    [RoutePrefix("Equipment")]
    public class EquipmentController: PQIControllerBase
    {
        #region GetEquipment

        [Route]
        [HttpGet]
        public List<Models.Equipment> GetEquipment()
        {
            Query query = DatabaseService.EquipmentQuery;
            string db = GetSchema(DatabaseConfig.UserDB);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable equipment = query.RetrieveData(fi3Conn, db))
                return equipment.AsEnumerable().Select(ToEquipment).ToList();
        }

        /// <summary>
        /// Shares the empty route template and the URL of GetEquipment(), and Web API picks this
        /// overload when the request carries a facilityAuditID query parameter.
        /// </summary>
        [Route]
        [HttpGet]
        public List<Models.Equipment> GetEquipmentByFacilityAudit(int facilityAuditID)
        {
            Query query = DatabaseService.EquipmentByFacilityAuditQuery;
            string db = GetSchema(DatabaseConfig.UserDB);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable equipment = query.RetrieveData(fi3Conn, db, facilityAuditID))
                return equipment.AsEnumerable().Select(ToEquipment).ToList();
        }

        /// <summary>
        /// Chosen over the other empty-route actions when an areaID query parameter is present.
        /// </summary>
        [Route]
        [HttpGet]
        public List<Models.Equipment> GetEquipmentByArea(int areaID)
        {
            Query query = DatabaseService.EquipmentByAreaQuery;
            string db = GetSchema(DatabaseConfig.UserDB);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable equipment = query.RetrieveData(fi3Conn, db, areaID))
                return equipment.AsEnumerable().Select(ToEquipment).ToList();
        }

        [Route("{equipmentID}")]
        [HttpGet]
        public Models.Equipment GetEquipment(int equipmentID)
        {
            Query query = DatabaseService.OneEquipmentQuery;
            string db = GetSchema(DatabaseConfig.UserDB);

            using (IConnectionWrapper fi3Conn = OpenConnection())
            using (DataTable data = query.RetrieveData(fi3Conn, db, equipmentID))
            {
                // An empty result means the ID matched nothing, so the client gets 404 instead of
                // a null body. If several rows come back, only the first is used.
                if (data.Rows.Count == 0) throw new HttpResponseException(HttpStatusCode.NotFound);

                return ToEquipment(data.Rows[0]);
            }
        }

        /// <summary>
        /// Maps one result row to the model by column name. Rank is read as a non-nullable int, so
        /// a null Rank makes Field throw and the whole request fails.
        /// </summary>
        private Models.Equipment ToEquipment(DataRow row) => new Models.Equipment()
        {
            Path = row.Field<string>("Path"),
            FacilityAudit = row.Field<string>("FacilityAudit"),
            Areas = row.Field<string>("Areas"),
            AuditCurves = row.Field<string>("AuditCurves"),
            Title = row.Field<string>("Title"),
            Rank = row.Field<int>("Rank"),
            Content = row.Field<string>("Content"),
        };

        #endregion
    }
}
