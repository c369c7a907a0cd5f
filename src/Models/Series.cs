/*
 * Plain data class of six settable string properties, with no behaviour.
 */
namespace PQIWS_API.Models
{
	public class Series
	{
		public string Path { get; set; }
		public string Manufacturer { get; set; }
		public string Components { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string URL { get; set; }
	}
}
