/*
 * Plain data class holding a facility's name, two voltage values kept as strings, a postal
 * address, company name and industry; it has no behaviour.
 */
namespace PQIWS_API.Models.PQDashboard
{
	public class FacilityInfo
	{
		public string FacilityName { get; set; }
		public string FacilityVoltage { get; set; }
		public string UtilitySupplyVoltage { get; set; }
		public string AddressLine1 { get; set; }
		public string AddressLine2 { get; set; }
		public string City { get; set; }
		public string StateOrProvince { get; set; }
		public string PostalCode { get; set; }
		public string Country { get; set; }
		public string CompanyName { get; set; }
		public string Industry { get; set; }
	}
}
