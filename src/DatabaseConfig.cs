/*
 * Opens per-customer SQL Server connections and holds one shared set of prepared SQL queries.
 * OpenConnection reads the "PQI" connection string from web configuration and hands it to
 * ConnectionWrapper. ConnectionWrapper opens the connection, asks a stored procedure for the
 * database user mapped to the numeric customer, and switches the session to that user with EXECUTE
 * AS USER. Disposing the wrapper reverts that switch before closing. Register must run before
 * Instance is read, because Instance stays null until then. Building the instance reads every
 * query's SQL file from disk, so a missing file makes Register throw.
 */
namespace PQIWS_API
{
	using System;
	using PQIWS_API.Queries;
	using System.Diagnostics.CodeAnalysis;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.Configuration;

	public class DatabaseConfig
	{
		public const string UserDB = "USER";
		public const string PelmetraDB = "PELMETRA";
		/// <summary>
		/// Null until Register runs. After that it keeps the same object for the life of the
		/// process.
		/// </summary>
		public static DatabaseConfig Instance { get; private set; }

		/// <summary>
		/// Returns null when the customer text is not an integer or has no mapped user. Callers
		/// must check for null before using Connection, and they own the returned wrapper and must
		/// dispose it.
		/// </summary>
		public IConnectionWrapper OpenConnection(string customer)
		{
			var connectionInfo = WebConfigurationManager.ConnectionStrings["PQI"];
			var connectionString = connectionInfo.ConnectionString;
			return ConnectionWrapper.Create(connectionString, customer);
		}

		private sealed class ConnectionWrapper : IConnectionWrapper
		{
			/// <summary>
			/// Leaves the connection open even when no user is found. Create checks Impersonating
			/// and disposes such wrappers.
			/// </summary>
			private ConnectionWrapper(string connectionString, int customer)
			{
				Connection = new SqlConnection(connectionString);
				Connection.Open();
				using (var command = Connection.CreateCommand())
				{
					command.CommandText = "[LOGIN].[pqi_GetConnectMapByCustomer_ReadOnly]";
					command.CommandType = System.Data.CommandType.StoredProcedure;
					command.Parameters.AddWithValue("@connectMapCustomer_in", customer);
					// Convert.ToString turns a null or DBNull result into an empty string, so an
					// unmapped customer takes the early return below.
					var user = Convert.ToString(command.ExecuteScalar());
					if (String.IsNullOrEmpty(user))
					{
						return;
					}

					// The user name is sent as a bound parameter rather than spliced into the
					// text. CONVERT to SYSNAME gives EXECUTE AS a name-typed value.
					command.CommandText = "EXECUTE AS USER = CONVERT(SYSNAME, @user)";
					command.CommandType = System.Data.CommandType.Text;
					// The same command object is reused, so the customer parameter from the stored
					// procedure call must be removed first. Otherwise it would be sent with the
					// EXECUTE AS batch.
					command.Parameters.Clear();
					command.Parameters.AddWithValue("@user", user);
					command.ExecuteNonQuery();
					// Set only after EXECUTE AS succeeds. Dispose relies on this flag to decide
					// whether a REVERT is needed.
					Impersonating = true;
				}
			}

			public SqlConnection Connection { get; }
			private bool Impersonating { get; }
			private bool Disposed { get; set; }

			public void Dispose()
			{
				// Makes Dispose safe to call more than once. Create can dispose a wrapper that a
				// caller never sees.
				if (Disposed)
				{
					return;
				}
				try
				{
					// REVERT runs only when the session was switched to the mapped user, returning
					// the session to the login's own context before the connection is closed.
					if (Impersonating)
					{
						using (SqlCommand command = Connection.CreateCommand())
						{
							command.CommandText = "REVERT";
							command.ExecuteNonQuery();
						}
					}
					Connection.Dispose();
				}
				finally
				{
					// Set in finally so that a failing REVERT or close still marks the wrapper
					// disposed. A second Dispose then does nothing instead of retrying.
					Disposed = true;
				}
			}
			/// <summary>
			/// For example, "42" becomes 42 and opens a connection. "abc", an empty string or null
			/// fails TryParse and returns null before any connection is opened.
			/// </summary>
			public static ConnectionWrapper Create(string connectionString, string customer)
			{

				int customerID;

				if (!Int32.TryParse(customer, out customerID))
				{
					return null;
				}


				ConnectionWrapper wrapper = new ConnectionWrapper(connectionString, customerID);
				// Only wrappers whose session was switched to a mapped user are handed out. Any
				// other wrapper is closed here and the caller gets null.
				if (wrapper.Impersonating)
				{
					return wrapper;
				}
				wrapper.Dispose();
				return null;
			}

		}

		public static void Register()
		{
			// Repeated calls keep the existing instance, so the query files are read only on the
			// first call.
			Instance = Instance ?? new DatabaseConfig();
		}

		#region Script Paths
		/// <summary>
		/// Paths are relative to the Queries folder under the application root, which Query's
		/// constructor joins in. For example, Facility and Facility.sql resolve to &lt;app
		/// root&gt;\Queries\Facility\Facility.sql.
		/// </summary>
		static string FacilityInfoScriptPath { get; } = System.IO.Path.Combine("PQDashboard", "FacilityInfo.sql");
		static string IsImpactedScriptPath { get; } = System.IO.Path.Combine("PQDashboard", "IsImpacted.sql");
		static string GetEquipmentImpactedScriptPath { get; } = System.IO.Path.Combine("PQDashboard", "GetEquipmentImpacted.sql");
		static string FacilitiesScriptPath { get; } = System.IO.Path.Combine("Facility", "Facilities.sql");
		static string FacilitiesByAddressScriptPath { get; } = System.IO.Path.Combine("Facility", "FacilitiesByAddress.sql");
		static string FacilityScriptPath { get; } = System.IO.Path.Combine("Facility", "Facility.sql");
		static string AddressesScriptPath { get; } = System.IO.Path.Combine("Address", "Addresses.sql");
		static string AddressesByCompanyScriptPath { get; } = System.IO.Path.Combine("Address", "AddressesByCompany.sql");
		static string AddressScriptPath { get; } = System.IO.Path.Combine("Address", "Address.sql");
		static string CompaniesScriptPath { get; } = System.IO.Path.Combine("Company", "Companies.sql");
		static string CompanyScriptPath { get; } = System.IO.Path.Combine("Company", "Company.sql");
		static string ComponentsScriptPath { get; } = System.IO.Path.Combine("Component", "Components.sql");
		static string ComponentsBySeriesScriptPath { get; } = System.IO.Path.Combine("Component", "ComponentsBySeries.sql");
		static string ComponentScriptPath { get; } = System.IO.Path.Combine("Component", "Component.sql");
		static string SeriesScriptPath { get; } = System.IO.Path.Combine("Series", "Series.sql");
		static string SeriesByManufacturerScriptPath { get; } = System.IO.Path.Combine("Series", "SeriesByManufacturer.sql");
		static string OneSeriesScriptPath { get; } = System.IO.Path.Combine("Series", "OneSeries.sql");
		static string ManufacturersScriptPath { get; } = System.IO.Path.Combine("Manufacturer", "Manufacturers.sql");
		static string ManufacturerScriptPath { get; } = System.IO.Path.Combine("Manufacturer", "Manufacturer.sql");
		static string TestCurvesScriptPath { get; } = System.IO.Path.Combine("TestCurve", "TestCurves.sql");
		static string TestCurvesByComponentScriptPath { get; } = System.IO.Path.Combine("TestCurve", "TestCurvesByComponent.sql");
		static string TestCurveScriptPath { get; } = System.IO.Path.Combine("TestCurve", "TestCurve.sql");
		static string TestCurvePointsScriptPath { get; } = System.IO.Path.Combine("TestCurvePoint", "TestCurvePoints.sql");
		static string TestCurvePointsByTestCurveScriptPath { get; } = System.IO.Path.Combine("TestCurvePoint", "TestCurvePointsByTestCurve.sql");
		static string TestCurvePointScriptPath { get; } = System.IO.Path.Combine("TestCurvePoint", "TestCurvePoint.sql");
		static string FacilityAuditsScriptPath { get; } = System.IO.Path.Combine("FacilityAudit", "FacilityAudits.sql");
		static string FacilityAuditsByFacilityScriptPath { get; } = System.IO.Path.Combine("FacilityAudit", "FacilityAuditsByFacility.sql");
		static string FacilityAuditScriptPath { get; } = System.IO.Path.Combine("FacilityAudit", "FacilityAudit.sql");
		static string EquipmentScriptPath { get; } = System.IO.Path.Combine("Equipment", "Equipment.sql");
		static string EquipmentByFacilityAuditScriptPath { get; } = System.IO.Path.Combine("Equipment", "EquipmentByFacilityAudit.sql");
		static string EquipmentByAreaScriptPath { get; } = System.IO.Path.Combine("Equipment", "EquipmentByArea.sql");
		static string OneEquipmentScriptPath { get; } = System.IO.Path.Combine("Equipment", "OneEquipment.sql");
		static string AreasScriptPath { get; } = System.IO.Path.Combine("Area", "Areas.sql");
		static string AreasByFacilityAuditScriptPath { get; } = System.IO.Path.Combine("Area", "AreasByFacilityAudit.sql");
		static string AreasByEquipmentScriptPath { get; } = System.IO.Path.Combine("Area", "AreasByEquipment.sql");
		static string AreaScriptPath { get; } = System.IO.Path.Combine("Area", "Area.sql");
		static string AuditCurvesScriptPath { get; } = System.IO.Path.Combine("AuditCurve", "AuditCurves.sql");
		static string AuditCurvesByEquipmentScriptPath { get; } = System.IO.Path.Combine("AuditCurve", "AuditCurvesByEquipment.sql");
		static string AuditCurvesByTestCurveScriptPath { get; } = System.IO.Path.Combine("AuditCurve", "AuditCurvesByTestCurve.sql");
		static string AuditCurveScriptPath { get; } = System.IO.Path.Combine("AuditCurve", "AuditCurve.sql");
		#endregion

		#region Queries
		/// <summary>
		/// Each parameter name list is bound by position in Query.Configure. Callers must pass
		/// exactly that many values in this order, and queries listed without names take no values.
		/// </summary>
		public Query FacilityInfoQuery { get; } = new Query(FacilityInfoScriptPath, "@facilityID");
		public Query IsImpactedQuery { get; } = new Query(IsImpactedScriptPath, "@facilityID", "@magnitude", "@duration");
		public Query GetEquipmentImpactedQuery { get; } = new Query(GetEquipmentImpactedScriptPath, "@facilityID", "@magnitude", "@duration");
		public Query FacilitiesQuery { get; } = new Query(FacilitiesScriptPath);
		public Query FacilitiesByAddressQuery { get; } = new Query(FacilitiesByAddressScriptPath, "@addressID");
		public Query FacilityQuery { get; } = new Query(FacilityScriptPath, "@facilityID");
		public Query AddressesQuery { get; } = new Query(AddressesScriptPath);
		public Query AddressesByCompanyQuery { get; } = new Query(AddressesByCompanyScriptPath, "@companyID");
		public Query AddressQuery { get; } = new Query(AddressScriptPath, "@addressID");
		public Query CompaniesQuery { get; } = new Query(CompaniesScriptPath);
		public Query CompanyQuery { get; } = new Query(CompanyScriptPath, "@companyID");
		public Query ComponentsQuery { get; } = new Query(ComponentsScriptPath);
		public Query ComponentsBySeriesQuery { get; } = new Query(ComponentsBySeriesScriptPath, "@seriesID");
		public Query ComponentQuery { get; } = new Query(ComponentScriptPath, "@componentID");
		public Query SeriesQuery { get; } = new Query(SeriesScriptPath);
		public Query SeriesByManufacturerQuery { get; } = new Query(SeriesByManufacturerScriptPath, "@manufacturerID");
		public Query OneSeriesQuery { get; } = new Query(OneSeriesScriptPath, "@seriesID");
		public Query ManufacturersQuery { get; } = new Query(ManufacturersScriptPath);
		public Query ManufacturerQuery { get; } = new Query(ManufacturerScriptPath, "@manufacturerID");
		public Query TestCurvesQuery { get; } = new Query(TestCurvesScriptPath);
		public Query TestCurvesByComponentQuery { get; } = new Query(TestCurvesByComponentScriptPath, "@componentID");
		public Query TestCurveQuery { get; } = new Query(TestCurveScriptPath, "@testCurveID");
		public Query TestCurvePointsQuery { get; } = new Query(TestCurvePointsScriptPath);
		public Query TestCurvePointsByTestCurveQuery { get; } = new Query(TestCurvePointsByTestCurveScriptPath, "@testCurveID");
		public Query TestCurvePointQuery { get; } = new Query(TestCurvePointScriptPath, "@testCurvePointID");
		public Query FacilityAuditsQuery { get; } = new Query(FacilityAuditsScriptPath);
		public Query FacilityAuditsByFacilityQuery { get; } = new Query(FacilityAuditsByFacilityScriptPath, "@facilityID");
		public Query FacilityAuditQuery { get; } = new Query(FacilityAuditScriptPath, "@facilityAuditID");
		public Query EquipmentQuery { get; } = new Query(EquipmentScriptPath);
		public Query EquipmentByFacilityAuditQuery { get; } = new Query(EquipmentByFacilityAuditScriptPath, "@facilityAuditID");
		public Query EquipmentByAreaQuery { get; } = new Query(EquipmentByAreaScriptPath, "@areaID");
		public Query OneEquipmentQuery { get; } = new Query(OneEquipmentScriptPath, "@equipmentID");
		public Query AreasQuery { get; } = new Query(AreasScriptPath);
		public Query AreasByFacilityAuditQuery { get; } = new Query(AreasByFacilityAuditScriptPath, "@facilityAuditID");
		public Query AreasByEquipmentQuery { get; } = new Query(AreasByEquipmentScriptPath, "@equipmentID");
		public Query AreaQuery { get; } = new Query(AreaScriptPath, "@areaID");
		public Query AuditCurvesQuery { get; } = new Query(AuditCurvesScriptPath);
		public Query AuditCurvesByEquipmentQuery { get; } = new Query(AuditCurvesByEquipmentScriptPath, "@equipmentID");
		public Query AuditCurvesByTestCurveQuery { get; } = new Query(AuditCurvesByTestCurveScriptPath, "@testCurveDB", "@testCurveID");
		public Query AuditCurveQuery { get; } = new Query(AuditCurveScriptPath, "@auditCurveID");
		#endregion
	}
}
