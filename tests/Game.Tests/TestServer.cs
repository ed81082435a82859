/*
 * Serves HTTP on a free loopback port from a background thread. Each request's path, Authorization
 * header and body go to the supplied handler, and the handler's status code and text become the
 * reply. Every path served is recorded in Seen. Run steps a coroutine-style enumerator
 * synchronously under a deadline.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Game.Tests
{
	/// <summary>
	/// A loopback HTTP listener answering each path with a handler, for the client's request tests.
	/// </summary>
	public sealed class TestServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener ();
		public readonly string Url;
		public readonly List<string> Seen = new List<string> ();

		/// <summary>
		/// handle receives path, Authorization header and body, and returns a status code and a
		/// UTF-8 reply.
		/// </summary>
		public TestServer (Func<string, string, string, (int, string)> handle)
		{
			var port = FreePort ();
			Url = "http://127.0.0.1:" + port;
			listener.Prefixes.Add (Url + "/");
			listener.Start ();
			new Thread (() => {
				while (listener.IsListening) {
					HttpListenerContext ctx;
					// GetContext throws once Dispose closes the listener, which ends the thread.
					try { ctx = listener.GetContext (); } catch { return; }
					var body = new StreamReader (ctx.Request.InputStream).ReadToEnd ();
					// Seen is locked because the serving thread writes it while tests may read it.
					lock (Seen) Seen.Add (ctx.Request.Url.AbsolutePath);
					var (status, reply) = handle (ctx.Request.Url.AbsolutePath, ctx.Request.Headers ["Authorization"], body);
					ctx.Response.StatusCode = status;
					var bytes = Encoding.UTF8.GetBytes (reply);
					ctx.Response.OutputStream.Write (bytes, 0, bytes.Length);
					ctx.Response.Close ();
				}
			}) { IsBackground = true }.Start ();
		}

		public static int FreePort ()
		{
			// Port 0 makes the system pick a free port. The listener is stopped at once, so only
			// the number is kept.
			var l = new System.Net.Sockets.TcpListener (IPAddress.Loopback, 0);
			l.Start ();
			var port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop ();
			return port;
		}

		/// <summary>Steps a coroutine to its end, as frames would.</summary>
		public static void Run (IEnumerable routine)
		{
			// The deadline is 20 seconds of wall-clock time. Yielded values are ignored, and the 1
			// ms sleep stands in for a frame.
			var deadline = DateTime.Now.AddSeconds (20);
			foreach (var step in routine) {
				if (DateTime.Now > deadline) throw new TimeoutException ();
				Thread.Sleep (1);
			}
		}

		public void Dispose ()
		{
			listener.Close ();
		}
	}
}
