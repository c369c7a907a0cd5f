/*
 * Plain data shape for a facility, with every one of its six fields held as a string.
 */
namespace PQIWS_API.Models
{
	public class Facility
	{
		public string Path { get; set; }
		public string Address { get; set; }
		public string FacilityAudits { get; set; }
		public string Name { get; set; }
		public string Voltage { get; set; }
		public string UtilitySupplyVoltage { get; set; }
	}
}
