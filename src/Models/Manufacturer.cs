/*
 * Plain data shape for a manufacturer; all four of its fields are strings.
 */
namespace PQIWS_API.Models
{
	public class Manufacturer
	{
		public string Path { get; set; }
		public string Series { get; set; }
		public string Name { get; set; }
		public string URL { get; set; }
	}
}
