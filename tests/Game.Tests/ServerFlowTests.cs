/*
 * Sends sign-up, home and shop-list requests to the test server inside a GameHost and checks that
 * the replies carry back what was sent. The first test runs requests directly with TestServer.Run.
 * The others go through the GameServer singleton's coroutines and callbacks, pumping frames with
 * GameHost.RunUntil until those callbacks have fired.
 */
using Xunit;
using Home = Belririx.Api.Net.Home.Home;
using Signup = Belririx.Api.Net.Player.Signup;

namespace Game.Tests
{
	/// <summary>
	/// Tests in one xUnit collection never run in parallel, which matters because these tests share
	/// static game state.
	/// </summary>
	[Collection ("game state")]
	public class ServerFlowTests
	{
		[Fact]
		public void SignupThenHomeReadTheNewPlayerBackFromTheServer ()
		{
			using (new GameHost ()) {
				var signup = Signup.Post (new Signup.Request ("Alice"));
				TestServer.Run (signup);
				Assert.False (signup.HasException);
				Assert.Equal ("Alice", signup.Result.Player.Player.Name);

				var home = Home.Post (new Home.Request (string.Empty));
				TestServer.Run (home);
				Assert.False (home.Result.IsError);
				Assert.Equal ("Alice", home.Result.Player.Player.Name);
			}
		}

		[Fact]
		public void AHomeRequestMadeWhileOneIsInFlightWaitsForItsReply ()
		{
			using (new GameHost ()) {
				TestServer.Run (Signup.Post (new Signup.Request ("Bob")));
				MyApplication.Instance.Initialize ();
				// Both callbacks write here, so Assert.Same passing means the second request was
				// handed the first one's reply object.
				Home.Response first = null, second = null;
				var server = Belririx.GameServer.Instance;
				server.StartCoroutine (server.RequestHomeCoroutine (r => first = r));
				server.StartCoroutine (server.RequestHomeCoroutine (r => second = r));
				GameHost.RunUntil (() => first != null && second != null);
				Assert.Same (first, second);
				Assert.Equal ("Bob", MyApplication.Instance.GetPlayerObject ().Player.Name);
			}
		}

		[Fact]
		public void AShopListKeptForOneShopIsNotHandedToARequestForAnother ()
		{
			using (new GameHost ()) {
				TestServer.Run (Signup.Post (new Signup.Request ("Bob")));
				Belririx.Api.Net.Shop.List.Response gokigen = null, clanJewel = null;
				var server = Belririx.GameServer.Instance;
				server.RetrieveShopList (Belririx.Masterdata.Shop.ShopType.GokigenPointShop, r => gokigen = r, true);
				GameHost.RunUntil (() => gokigen != null);
				server.RetrieveShopList (Belririx.Masterdata.Shop.ShopType.ClanJewelShop, r => clanJewel = r, true);
				GameHost.RunUntil (() => clanJewel != null);
				Assert.NotEmpty (gokigen.Items);
				Assert.Empty (clanJewel.Items);
			}
		}
	}
}
