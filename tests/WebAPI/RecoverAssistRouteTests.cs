using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WelmeVio.Tests.WebAPI
{
	/// <summary>
	/// The RecoverAssist routes of the Web API the service starts.
	/// </summary>
	[Collection("Settings directory")]
	public class RecoverAssistRouteTests : WebApiServiceTestBase
	{
		/// <summary>
		/// Before any build, nothing runs and the progress is 0 of 0; a build request without
		/// options is refused; a build request stops where the media builder's licence token is
		/// made, whose key (the pub.xml resource) this tree does not hold, and nothing is left
		/// running.
		/// </summary>
		[Fact]
		public void ARecoverAssistBuildStopsAtItsLicenceKeyAndNothingRuns()
		{
			host.AddAccount("TESTDOMAIN", "operator", "op secret", true);

			using (var status = Send(HttpMethod.Get, "/api/v1/recoverassist/status", "TESTDOMAIN\\operator", "op secret"))
				Assert.False((bool)JObject.Parse(Body(status))["Running"], Body(status));
			using (var progress = Send(HttpMethod.Get, "/api/v1/recoverassist/progress", "TESTDOMAIN\\operator", "op secret"))
			{
				JObject details = JObject.Parse(Body(progress));
				Assert.Equal(0, (int)details["Total"]);
				Assert.Equal("None", (string)details["Target"]);
				Assert.Equal("Progress", (string)details["StatusType"]);
			}

			using (var missing = Send(HttpMethod.Post, "/api/v1/recoverassist/build", "TESTDOMAIN\\operator", "op secret", "null"))
			{
				Assert.Equal(HttpStatusCode.Forbidden, missing.StatusCode);
				Assert.Equal("Missing parameters", (string)JObject.Parse(Body(missing))["Message"]);
			}
			using (var build = Send(HttpMethod.Post, "/api/v1/recoverassist/build", "TESTDOMAIN\\operator", "op secret", "{\"BuildTarget\":\"ISO\",\"TargetPath\":\"/tmp/ra.iso\"}"))
			{
				Assert.Equal(HttpStatusCode.InternalServerError, build.StatusCode);
				Assert.Equal("Value cannot be null.\nParameter name: stream", (string)JObject.Parse(Body(build))["Message"]);
			}
			using (var status = Send(HttpMethod.Get, "/api/v1/recoverassist/status", "TESTDOMAIN\\operator", "op secret"))
				Assert.False((bool)JObject.Parse(Body(status))["Running"]);
		}
	}
}
