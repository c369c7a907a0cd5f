/*
 * Plain data record: string fields plus StartDate and EndDate, with no validation or behaviour of
 * its own.
 */
namespace PQIWS_API.Models
{
	using System;

	public class FacilityAudit
	{
		public string Path { get; set; }
		public string Facility { get; set; }
		public string Areas { get; set; }
		public string Equipment { get; set; }
		public string AuditName { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public string Notes { get; set; }
	}
}
