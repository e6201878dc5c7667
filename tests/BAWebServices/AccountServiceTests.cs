using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using WelmeVio.Tests.MultisiteManager;
using Xunit;

namespace WelmeVio.Tests.BAWebServices
{
	/// <summary>
	/// The multisite manager's accounts (050's AccountService, served by the service 002 starts): the
	/// superuser adds the people who may log in.
	/// </summary>
	[Collection("Settings directory")]
	public class AccountServiceTests : IClassFixture<MultisiteManagerFixture>
	{
		const string Superuser = "DEFAULT_CREDENTIAL_PLACEHOLDER";
		readonly MultisiteManagerFixture manager;

		public AccountServiceTests(MultisiteManagerFixture manager)
		{
			this.manager = manager;
		}

		private static string Account(string username, string email)
		{
			return new JObject { ["Username"] = username, ["Password"] = username, ["Email"] = email, ["PermittedSites"] = new JArray() }.ToString();
		}

		[Fact]
		public void AnAccountTheSuperuserAddsLogsInAndNoOtherTakesItsNameOrEmail()
		{
			var added = manager.Send(HttpMethod.Post, "/accounts", Superuser, Account("ops", "ops@example.com"));
			Assert.Equal(HttpStatusCode.OK, added.StatusCode);
			JToken account = JObject.Parse(added.Content.ReadAsStringAsync().Result)["Account"];
			Assert.Equal(new[] { "User" }, account["Roles"].ToObject<string[]>());
			Assert.Equal("(None)", (string)account["PermittedSiteListing"]);

			// The account holder logs in and reads its own account; a plain user adds none.
			var own = manager.Send(HttpMethod.Get, "/users/ops", "ops");
			Assert.Equal(HttpStatusCode.OK, own.StatusCode);
			Assert.Equal((string)account["AccountId"], (string)JObject.Parse(own.Content.ReadAsStringAsync().Result)["Account"]["AccountId"]);
			Assert.Equal(HttpStatusCode.Forbidden, manager.Send(HttpMethod.Post, "/accounts", "ops", Account("ops2", "ops2@example.com")).StatusCode);

			Assert.Equal(HttpStatusCode.Conflict, manager.Send(HttpMethod.Post, "/accounts", Superuser, Account("ops", "other@example.com")).StatusCode);
			Assert.Equal(HttpStatusCode.Conflict, manager.Send(HttpMethod.Post, "/accounts", Superuser, Account("audit", "OPS@example.com")).StatusCode);
			Assert.Equal(HttpStatusCode.Conflict, manager.Send(HttpMethod.Post, "/accounts", Superuser, Account(Superuser, "admin@example.com")).StatusCode);
		}

		[Fact]
		public void AnAccountTheSuperuserRenamesLogsInAndIsFoundUnderItsNewName()
		{
			var added = manager.Send(HttpMethod.Post, "/accounts", Superuser, Account("ren", "ren@example.com"));
			string accountId = (string)JObject.Parse(added.Content.ReadAsStringAsync().Result)["Account"]["AccountId"];
			var renamed = new JObject { ["Username"] = "ren2", ["Password"] = "ren2" }.ToString();
			Assert.Equal(HttpStatusCode.OK, manager.Send(HttpMethod.Put, "/accounts/" + accountId, Superuser, renamed).StatusCode);

			Assert.Equal(HttpStatusCode.OK, manager.Send(HttpMethod.Get, "/users/ren2", "ren2").StatusCode);
			Assert.Equal(HttpStatusCode.OK, manager.Send(HttpMethod.Put, "/users/ren2", Superuser, new JObject { ["Comment"] = "renamed" }.ToString()).StatusCode);
		}

		[Fact]
		public void AnAccountWithoutTheSiteIsRefusedItsMachines()
		{
			manager.Send(HttpMethod.Post, "/accounts", Superuser, Account("guest", "guest@example.com"));
			Assert.Equal(HttpStatusCode.Forbidden, manager.Send(HttpMethod.Get, "/sites/S-" + System.Guid.NewGuid() + "/machines", "guest").StatusCode);
		}
	}
}
