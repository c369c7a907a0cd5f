/*
 * Plain data class with settable string properties, an integer Rank, and no behaviour or
 * validation.
 */
namespace PQIWS_API.Models
{
	public class Equipment
	{
		public string Path { get; set; }
		public string FacilityAudit { get; set; }
		public string Areas { get; set; }
		public string AuditCurves { get; set; }
		public string Title { get; set; }
		public int Rank { get; set; }
		public string Content { get; set; }
	}
}
