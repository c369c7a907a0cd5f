/*
 * Plain data shape of seven text fields and one integer SectionRank, with no behavior of its own.
 */
using System.Web;

namespace PQIWS_API.Models.PQDashboard
{
	public class EquipmentImpacted
	{
		public string Facility { get; set; }
		public string Area { get; set; }
		public string SectionTitle { get; set; }
		public int SectionRank { get; set; }
		public string ComponentModel { get; set; }
		public string Manufacturer { get; set; }
		public string Series { get; set; }
		public string ComponentType { get; set; }
	}
}
