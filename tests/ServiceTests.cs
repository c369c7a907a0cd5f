// The jobs through HTTP against the site that host/run starts, signed in as customer 1 unless said.
namespace PQIWS_API.Tests
{
	using System;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using System.Text;
	using System.Text.Json;
	using System.Threading.Tasks;
	using Xunit;

	/// <summary>
	/// These tests expect a running site with fixed seeded data: customer 1 owns two facilities,
	/// customer 2 owns only Globex Mill, and customer 3 gets 403 Forbidden.
	/// </summary>
	public class ServiceTests
	{
		static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("PQI_URL") ?? "http://127.0.0.1:8080") };

		/// <summary>
		/// A null customer sends no Authorization header, so the request stays anonymous. Otherwise
		/// "1" becomes base64 of "1:secret"; BasicSignInModule keeps only the text before the
		/// colon, so the password has no effect.
		/// </summary>
		static async Task<HttpResponseMessage> Send(string path, string customer)
		{
			var request = new HttpRequestMessage(HttpMethod.Get, path);
			request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			if (customer != null)
			{
				request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(customer + ":secret")));
			}
			return await Client.SendAsync(request);
		}

		/// <summary>
		/// Any status other than 200 fails the test with the path, the numeric status and the
		/// response body in the message. Only 200 responses are parsed as JSON.
		/// </summary>
		static async Task<JsonElement> Get(string path, string customer = "1")
		{
			var response = await Send(path, customer);
			var body = await response.Content.ReadAsStringAsync();
			Assert.True(response.StatusCode == HttpStatusCode.OK, $"{path}: {(int)response.StatusCode} {body}");
			return JsonDocument.Parse(body).RootElement;
		}

		/// <summary>
		/// GetProperty throws if the property is missing, and GetString throws if the value is not
		/// a JSON string or null.
		/// </summary>
		static string Text(JsonElement element, string name) => element.GetProperty(name).GetString();

		/// <summary>
		/// The list must be a JSON array. Its order is kept, so the assertions that use this also
		/// check the order the server returns.
		/// </summary>
		static string[] Names(JsonElement list, string name = "Name") => list.EnumerateArray().Select(item => Text(item, name)).ToArray();

		[Fact]
		public async Task HelpPageListsEveryRoute()
		{
			// The help page is fetched anonymously. Its lines are sorted ordinally, so the server
			// may list routes in any order. Under ordinal sorting, "GET Series/{db}/{seriesID}"
			// comes before "GET Series/{db}?manufacturerID=…" because '/' sorts before '?'. A
			// trailing newline would add an empty entry and fail the comparison.
			var response = await Send("/", null);
			var routes = (await response.Content.ReadAsStringAsync()).Split('\n');
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			Assert.Equal(new[]
			{
				"GET Equipment", "GET Equipment/{equipmentID}", "GET Equipment?areaID={areaID}", "GET Equipment?facilityAuditID={facilityAuditID}",
				"GET Facility", "GET Facility/{facilityID}", "GET Facility?addressID={addressID}",
				"GET FacilityAudit", "GET FacilityAudit/{facilityAuditID}", "GET FacilityAudit?facilityID={facilityID}",
				"GET Manufacturer", "GET Manufacturer/{db}", "GET Manufacturer/{db}/{manufacturerID}",
				"GET PQDashboard/GetEquipmentImpacted?facilityID={facilityID}&magnitude={magnitude}&duration={duration}",
				"GET PQDashboard/GetFacilityInfo?facilityID={facilityID}",
				"GET PQDashboard/IsImpacted?facilityID={facilityID}&magnitude={magnitude}&duration={duration}",
				"GET Series", "GET Series/{db}", "GET Series/{db}/{seriesID}", "GET Series/{db}?manufacturerID={manufacturerID}",
			}, routes.OrderBy(route => route, StringComparer.Ordinal));
		}

		[Fact]
		public async Task DataWithoutCredentialsIsUnauthorized()
		{
			// Data routes need credentials, unlike the help page.
			Assert.Equal(HttpStatusCode.Unauthorized, (await Send("/Facility", null)).StatusCode);
		}

		[Fact]
		public async Task Facilities()
		{
			var facilities = await Get("/Facility");
			Assert.Equal(new[] { "Acme Bakery", "Acme Warehouse" }, Names(facilities));
			var warehouse = facilities[1];
			// Each facility carries a "Path" link to itself, and fetching that link must return
			// the same raw JSON as the list entry.
			Assert.Equal(warehouse.GetRawText(), (await Get(Text(warehouse, "Path"))).GetRawText());
			// "Address" is a link whose last segment is the ID that the addressID filter accepts.
			var addressID = Text(warehouse, "Address").Split('/').Last();
			Assert.Equal(new[] { warehouse.GetRawText() }, (await Get("/Facility?addressID=" + addressID)).EnumerateArray().Select(f => f.GetRawText()));
		}

		[Fact]
		public async Task FacilityAudits()
		{
			Assert.Equal(2, (await Get("/FacilityAudit")).GetArrayLength());
			var bakery = await Get("/Facility/1");
			// "FacilityAudits" is a link to an array. Single also asserts that the bakery has
			// exactly one audit.
			var audit = (await Get(Text(bakery, "FacilityAudits"))).EnumerateArray().Single();
			Assert.Equal(Text(bakery, "Path"), Text(audit, "Facility"));
			// The date is serialized with no offset and no fractional seconds.
			Assert.Equal("2026-03-02T00:00:00", Text(audit, "StartDate"));
			Assert.Equal(audit.GetRawText(), (await Get(Text(audit, "Path"))).GetRawText());
		}

		[Fact]
		public async Task Equipment()
		{
			Assert.Equal(3, (await Get("/Equipment")).GetArrayLength());
			var audit = await Get("/FacilityAudit/1");
			var equipment = await Get(Text(audit, "Equipment"));
			Assert.Equal(new[] { "Mixer drive", "Oven controls" }, Names(equipment, "Title"));
			Assert.All(equipment.EnumerateArray(), item => Assert.Equal(Text(audit, "Path"), Text(item, "FacilityAudit")));
			Assert.Equal(2, (await Get(Text(equipment[1], "Path"))).GetProperty("Rank").GetInt32());
			// The areaID filter keeps only the oven equipment out of the three items.
			Assert.Equal(new[] { "Oven controls" }, Names(await Get("/Equipment?areaID=2"), "Title"));
		}

		[Fact]
		public async Task Manufacturers()
		{
			var manufacturers = await Get("/Manufacturer");
			// The USER entry comes before the PELMETRA entries, and every path includes the db
			// segment.
			Assert.Equal(new[] { "/Manufacturer/USER/1", "/Manufacturer/PELMETRA/1", "/Manufacturer/PELMETRA/2" }, Names(manufacturers, "Path"));
			Assert.Equal(new[] { "Contactor Works", "Relay House" }, Names(await Get("/Manufacturer/PELMETRA")));
			Assert.Equal(manufacturers[0].GetRawText(), (await Get(Text(manufacturers[0], "Path"))).GetRawText());
		}

		[Fact]
		public async Task Series()
		{
			Assert.Equal(new[] { "AC-100", "CW-9", "RH-2" }, Names(await Get("/Series")));
			Assert.Equal(new[] { "CW-9", "RH-2" }, Names(await Get("/Series/PELMETRA")));
			var manufacturer = await Get("/Manufacturer/PELMETRA/2");
			var series = (await Get(Text(manufacturer, "Series"))).EnumerateArray().Single();
			Assert.Equal(Text(manufacturer, "Path"), Text(series, "Manufacturer"));
			Assert.Equal("Control relays", Text(await Get(Text(series, "Path")), "Description"));
		}

		[Fact]
		public async Task FacilityInfo()
		{
			var info = await Get("/PQDashboard/GetFacilityInfo?facilityID=1");
			Assert.Equal(new[] { "Acme Bakery", "Sherbrooke", "Acme Foods" }, new[] { "FacilityName", "City", "CompanyName" }.Select(name => Text(info, name)));
		}

		/// <summary>
		/// The point at magnitude 0.7 and duration 0.05 counts as impacted. Raising the magnitude
		/// to 0.71 or shortening the duration to 0.049 does not.
		/// </summary>
		[Theory]
		[InlineData(0.7, 0.05, true)]
		[InlineData(0.71, 0.05, false)]
		[InlineData(0.7, 0.049, false)]
		public async Task IsImpactedOnEitherSideOfACurvePoint(double magnitude, double duration, bool impacted)
		{
			// Invariant formatting keeps '.' as the decimal separator. Under a French culture, 0.7
			// would otherwise be sent as "0,7".
			Assert.Equal(impacted, (await Get(FormattableString.Invariant($"/PQDashboard/IsImpacted?facilityID=1&magnitude={magnitude}&duration={duration}"))).GetBoolean());
		}

		/// <summary>
		/// The third row passes no titles, so it expects an empty array.
		/// </summary>
		[Theory]
		[InlineData(0.6, 0.2, "Mixer drive")]
		[InlineData(0.4, 0.2, "Mixer drive", "Oven controls")]
		[InlineData(0.8, 1.0)]
		public async Task EquipmentImpactedThroughUserAndPelmetraCurves(double magnitude, double duration, params string[] titles)
		{
			var impacted = await Get(FormattableString.Invariant($"/PQDashboard/GetEquipmentImpacted?facilityID=1&magnitude={magnitude}&duration={duration}"));
			Assert.Equal(titles, Names(impacted, "SectionTitle"));
			// Area and manufacturer are checked only for the two-item row. There, one item comes
			// through the USER curve and the other through the PELMETRA curve.
			if (titles.Length == 2)
			{
				Assert.Equal(new[] { "Mixing room", "Oven line" }, Names(impacted, "Area"));
				Assert.Equal(new[] { "Acme Controls", "Contactor Works" }, Names(impacted, "Manufacturer"));
			}
		}

		[Fact]
		public async Task CustomerSeesOnlyItsOwnFacilities()
		{
			Assert.Equal(new[] { "Globex Mill" }, Names(await Get("/Facility", "2")));
		}

		/// <summary>
		/// Customer 3 is signed in but refused. An unknown ID or an unknown db segment gives 404
		/// Not Found.
		/// </summary>
		[Theory]
		[InlineData("/Facility", "3", HttpStatusCode.Forbidden)]
		[InlineData("/Facility/99", "1", HttpStatusCode.NotFound)]
		[InlineData("/Manufacturer/OTHER", "1", HttpStatusCode.NotFound)]
		public async Task ErrorPaths(string path, string customer, HttpStatusCode status)
		{
			// This calls Send directly, so a non-200 status is compared instead of failing inside
			// Get.
			Assert.Equal(status, (await Send(path, customer)).StatusCode);
		}
	}
}
