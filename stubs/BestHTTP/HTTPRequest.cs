// Stand-in for the BestHTTP library: HTTPRequest/HTTPResponse doing real HTTP over System.Net.Http.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }

	public enum HTTPRequestStates { Initial, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

	public delegate void OnRequestFinishedDelegate (HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPRequest
	{
		private static readonly HttpClient client = new HttpClient ();
		private readonly Dictionary<string, string> headers = new Dictionary<string, string> ();
		private readonly OnRequestFinishedDelegate callback;

		public HTTPRequest (Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback = null)
		{
			Uri = uri;
			MethodType = methodType;
			this.callback = callback;
		}

		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; private set; }
		public byte[] RawData { get; set; }
		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds (60);
		public HTTPRequestStates State { get; private set; }
		public HTTPResponse Response { get; private set; }
		public Exception Exception { get; private set; }

		public void SetHeader (string name, string value)
		{
			headers [name] = value;
		}

		/// <summary>
		/// Starts the request on a worker; State leaves Processing when it ends (Finished whenever a
		/// reply came, whatever its status; Error when none did) and the callback then runs on the engine's main thread.
		/// </summary>
		public HTTPRequest Send ()
		{
			State = HTTPRequestStates.Processing;
			Task.Run (async () => {
				try {
					var message = new HttpRequestMessage (new HttpMethod (MethodType.ToString ().ToUpperInvariant ()), Uri);
					if (RawData != null && MethodType != HTTPMethods.Get && MethodType != HTTPMethods.Head) {
						message.Content = new ByteArrayContent (RawData);
						message.Content.Headers.TryAddWithoutValidation ("Content-Type", "application/json");
					}
					foreach (var h in headers) {
						if (!message.Headers.TryAddWithoutValidation (h.Key, h.Value) && message.Content != null) {
							message.Content.Headers.Remove (h.Key);
							message.Content.Headers.TryAddWithoutValidation (h.Key, h.Value);
						}
					}
					using (var cts = new System.Threading.CancellationTokenSource (Timeout))
					using (var reply = await client.SendAsync (message, cts.Token)) {
						Response = new HTTPResponse ((int)reply.StatusCode, reply.ReasonPhrase, await reply.Content.ReadAsByteArrayAsync ());
					}
					State = HTTPRequestStates.Finished;
				} catch (Exception e) {
					Exception = e;
					State = e is TaskCanceledException ? HTTPRequestStates.TimedOut : HTTPRequestStates.Error;
				}
				if (callback != null) {
					UnityEngine.Engine.RunOnMainThread (() => callback (this, Response));
				}
			});
			return this;
		}
	}

	public class HTTPResponse
	{
		public HTTPResponse (int statusCode, string message, byte[] data)
		{
			StatusCode = statusCode;
			Message = message;
			Data = data;
		}

		public int StatusCode { get; private set; }
		public string Message { get; private set; }
		public byte[] Data { get; private set; }
		/// <summary>
		/// A 304 reply does not count as a success in this stub, unlike BestHTTP, whose IsSuccess
		/// also accepts 304.
		/// </summary>
		public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }
		public string DataAsText { get { return Data == null ? null : System.Text.Encoding.UTF8.GetString (Data); } }
	}
}

namespace BestHTTP.Authentication
{
	/// <summary>
	/// This stub has only Unknown; the library's enum also has Basic and Digest.
	/// </summary>
	public enum AuthenticationTypes { Unknown }
}
