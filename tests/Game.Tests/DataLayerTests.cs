/*
 * Tests the client's data layer without the UI: master tables read from downloaded files, API
 * request and response JSON, and Requests.Send against a TestServer, including error statuses and
 * the auth handshake. Tests in the game state collection share Requests' static settings and the
 * DownloadResource instance. For that reason the constructor gives each test a fresh persistent
 * data folder and resets Requests before any test body runs.
 */
using System;
using System.IO;
using System.Linq;
using Api.Net;
using Belririx.Masterdata.Clan;
using LitJson;
using Util;
using Xunit;

namespace Game.Tests
{
	[Collection ("game state")]
	public class DataLayerTests
	{
		public DataLayerTests ()
		{
			// A unique temp folder per test, so resource files mapped in one test never show up in
			// another.
			var dir = Path.Combine (Path.GetTempPath (), "game-tests-" + Guid.NewGuid ().ToString ("N"));
			Environment.SetEnvironmentVariable ("PERSISTENT_DATA_PATH", dir);
			// Created only after the environment variable is set. Its ResourceDirectory is then
			// created so the tests can write table files into it.
			DownloadResource.Instance = new DownloadResource ();
			Directory.CreateDirectory (DownloadResource.Instance.ResourceDirectory);
			Requests.Reset ();
			Requests.CurrentServer = ServerType.UserServer;
			Requests.RedirectApiUrl = null;
		}

		[Fact]
		public void MasterTableReadsItsMappedFileByGetAndAll ()
		{
			// The table's JSON sits in a file named h1. AddMapping ties the table's path to that
			// file, and All and Get then read its rows by id.
			File.WriteAllText (Path.Combine (DownloadResource.Instance.ResourceDirectory, "h1"),
				"[{\"id\":3,\"cid\":\"c3\",\"chapter\":1,\"specialId\":0,\"name\":\"first\"},{\"id\":7,\"cid\":\"c7\",\"chapter\":2,\"specialId\":5,\"name\":\"second\"}]");
			DownloadResource.Instance.AddMapping ("Belririx/Masterdata/Clan/ClanBoostChapter", "h1");

			Assert.Equal (new[] { 3, 7 }, ClanBoostChapter.All ().Select (x => x.Id.Get ()));
			var row = ClanBoostChapter.Get (TaggedInt32<ClanBoostChapterTag>.Make (7));
			Assert.Equal ("second", row.Name);
			Assert.Equal (5, row.Specialid);
			// An id with no row, here 4 between 3 and 7, throws KeyNotFoundException rather than
			// returning null.
			Assert.Throws<System.Collections.Generic.KeyNotFoundException> (() => ClanBoostChapter.Get (TaggedInt32<ClanBoostChapterTag>.Make (4)));
		}

		[Fact]
		public void ApiRequestAndResponseRoundTripAsTheClientSendsAndReadsThem ()
		{
			var sent = JsonMapper.ToJson (new Api.Net.Player.Signup.Request ("Alice").ToJson ());
			Assert.Equal ("{\"name\":\"Alice\"}", sent);

			var reply = "{\"is_error\":false,\"created\":true,\"player\":{\"name\":\"Alice\",\"short_number\":\"123\",\"money\":50,\"birthday\":null}}";
			var response = Api.Net.Player.Signup.Response.FromJson (JsonMapper.ToObject<Api.Net.Player.Signup.ResponseJson> (reply));
			Assert.True (response.Created);
			Assert.False (response.IsError);
			Assert.Equal (50, response.Player.Money);
			Assert.Equal ("Alice", response.Player.Name);
		}

		[Fact]
		public void SendDeliversTheReplyAndAnErrorStatusReachesHasException ()
		{
			// The handler echoes the body on /ok and answers every other path with 503.
			using (var server = new TestServer ((path, auth, body) => path == "/ok" ? (200, "reply:" + body) : (503, "down"))) {
				Requests.UserServerUrl = server.Url + "/";
				int fatal = 0;
				// The hook records the status code, so the test can check that the failure reached
				// it.
				Requests.OnFatalError = (code, url) => fatal = code;

				var ok = Requests.Send (Requests.BASE_URL + "/ok", BestHTTP.HTTPMethods.Post, System.Text.Encoding.UTF8.GetBytes ("hi"), false);
				TestServer.Run (ok);
				Assert.False (ok.HasException);
				Assert.Equal ("reply:hi", System.Text.Encoding.UTF8.GetString (ok.Result));

				var failed = Requests.Send (Requests.BASE_URL + "/down", BestHTTP.HTTPMethods.Post, new byte[0], false);
				TestServer.Run (failed);
				Assert.True (failed.HasException);
				Assert.Equal (503, ((HTTPException)failed.Exception).Response.StatusCode);
				Assert.Equal (503, fatal);
				// Cleared so later tests do not call into this test's closure.
				Requests.OnFatalError = null;
			}
		}

		[Fact]
		public void AnAuthorizedSendRegistersOnceTakesATokenAndCarriesIt ()
		{
			// Register hands out a device id and accesstoken hands out a token. Any other path
			// succeeds only when it carries that bearer token, and otherwise gets 401.
			using (var server = new TestServer ((path, auth, body) => {
				switch (path) {
				case "/api/auth/register": return (200, "{\"device_id\":\"dev1\"}");
				case "/api/auth/accesstoken": return (200, "{\"access_token\":\"tok1\",\"expires_in\":60}");
				default: return (auth == "Bearer tok1" ? 200 : 401, "{}");
				}
			})) {
				Requests.UserServerUrl = server.Url;
				var first = Requests.Send (Requests.BASE_URL + "/kt/api/home", BestHTTP.HTTPMethods.Post, new byte[0]);
				TestServer.Run (first);
				Assert.False (first.HasException);
				Assert.Equal ("dev1", Requests.AuthOperate ().auth.DeviceId);

				// After Reset the second send takes a new token but does not register again, as
				// the counts below show. So the device id outlives Reset, while the token does
				// not.
				Requests.Reset ();
				var second = Requests.Send (Requests.BASE_URL + "/kt/api/home", BestHTTP.HTTPMethods.Post, new byte[0]);
				TestServer.Run (second);
				Assert.False (second.HasException);
				Assert.Equal (1, server.Seen.Count (p => p == "/api/auth/register"));
				Assert.Equal (2, server.Seen.Count (p => p == "/api/auth/accesstoken"));
			}
		}
	}
}
