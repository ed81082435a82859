/*
 * Runs the client's server calls end to end: a signup followed by a Home request that reads the
 * new player back, and two Home coroutines started together that must share one reply.
 */
using Xunit;
using Home = Belririx.Api.Net.Home.Home;
using Signup = Belririx.Api.Net.Player.Signup;

namespace Game.Tests
{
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
				Home.Response first = null, second = null;
				var server = Belririx.GameServer.Instance;
				// Both coroutines start before either reply arrives, so the second finds the first
				// still in flight. Assert.Same then shows they received the same response object.
				server.StartCoroutine (server.RequestHomeCoroutine (r => first = r));
				server.StartCoroutine (server.RequestHomeCoroutine (r => second = r));
				GameHost.RunUntil (() => first != null && second != null);
				Assert.Same (first, second);
				Assert.Equal ("Bob", MyApplication.Instance.GetPlayerObject ().Player.Name);
			}
		}
	}
}
