// Stand-in for the BestHTTP library: WebSocket over System.Net.WebSockets, callbacks delivered on the engine's main thread (Engine.RunOnMainThread, run at the start of the next frame).
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.Extensions;
using BestHTTP.WebSocket.Frames;
using UnityEngine;

namespace BestHTTP.Extensions
{
	public static class WebSocketUris
	{
		/// <summary>http/https addresses become ws/wss; ws/wss stay as they are.</summary>
		public static Uri ToSocketUri (this Uri uri)
		{
			if (uri.Scheme != "http" && uri.Scheme != "https") return uri;
			return new UriBuilder (uri) { Scheme = uri.Scheme == "https" ? "wss" : "ws" }.Uri;
		}
	}
}

namespace BestHTTP.WebSocket.Frames
{
	/// <summary>One outgoing message: text or binary payload.</summary>
	public sealed class WebSocketFrame
	{
		public WebSocketFrame (byte[] data, bool isText) { Data = data; IsText = isText; }
		public byte[] Data { get; private set; }
		public bool IsText { get; private set; }
	}

	/// <summary>One incoming message, read whole (all its fragments).</summary>
	public sealed class WebSocketFrameReader
	{
		public WebSocketFrameReader (byte[] data, bool isText) { Data = data; IsText = isText; }
		public byte[] Data { get; private set; }
		public bool IsText { get; private set; }
		public string DataAsText => Encoding.UTF8.GetString (Data);
	}
}

namespace BestHTTP.WebSocket
{
	/// <summary>The server's reply to the upgrade request (101 Switching Protocols).</summary>
	public sealed class WebSocketResponse : HTTPResponse
	{
		public WebSocketResponse () : base (101, "Switching Protocols", null) { }
	}

	/// <summary>The upgrade request behind a WebSocket; Abort drops the connection at once, with no further callbacks.</summary>
	public sealed class WebSocketRequest : HTTPRequest
	{
		internal readonly CancellationTokenSource Cancel = new CancellationTokenSource ();
		internal WebSocketRequest (Uri uri) : base (uri, HTTPMethods.Get) { }
		public bool IsAborted => Cancel.IsCancellationRequested;
		public void Abort () => Cancel.Cancel ();
	}

	public sealed class WebSocket
	{
		readonly ClientWebSocket socket = new ClientWebSocket ();
		Task sendChain;

		public WebSocket (Uri uri)
		{
			Uri = uri;
			InternalRequest = new WebSocketRequest (uri);
		}

		public Uri Uri { get; private set; }
		public WebSocketRequest InternalRequest { get; private set; }
		public bool IsOpen => socket.State == WebSocketState.Open && !InternalRequest.IsAborted;

		public OnWebSocketOpenDelegate OnOpen;
		public OnWebSocketMessageDelegate OnMessage;
		public OnWebSocketClosedDelegate OnClosed;
		public OnWebSocketErrorDelegate OnError;

		void Deliver (Action a) { if (!InternalRequest.IsAborted) Engine.RunOnMainThread (() => { if (!InternalRequest.IsAborted) a (); }); }

		/// <summary>Connects on a worker; OnOpen, then OnMessage per text message, then OnClosed (or OnError) follow on the main thread.</summary>
		public void Open ()
		{
			if (sendChain != null) return;
			var token = InternalRequest.Cancel.Token;
			var connect = Task.Run (() => socket.ConnectAsync (Uri.ToSocketUri (), token));
			sendChain = connect;
			Task.Run (async () => {
				try {
					await connect;
					Deliver (() => OnOpen?.Invoke (this));
					var buffer = new byte [16 * 1024];
					var message = new MemoryStream ();
					while (true) {
						var r = await socket.ReceiveAsync (new ArraySegment<byte> (buffer), token);
						if (r.MessageType == WebSocketMessageType.Close) {
							var code = (ushort)(socket.CloseStatus ?? WebSocketCloseStatus.Empty);
							var reason = socket.CloseStatusDescription;
							if (socket.State == WebSocketState.CloseReceived)
								await socket.CloseOutputAsync (WebSocketCloseStatus.NormalClosure, null, token);
							Deliver (() => OnClosed?.Invoke (this, code, reason));
							return;
						}
						message.Write (buffer, 0, r.Count);
						if (!r.EndOfMessage) continue;
						var frame = new WebSocketFrameReader (message.ToArray (), r.MessageType == WebSocketMessageType.Text);
						message.SetLength (0);
						if (frame.IsText) Deliver (() => OnMessage?.Invoke (this, frame.DataAsText));
					}
				} catch (Exception e) {
					Deliver (() => OnError?.Invoke (this, e));
				}
			});
		}

		/// <summary>Sends a text message once the connection is open, in call order; a send that fails reports OnError.</summary>
		public void Send (string message) => Send (new WebSocketFrame (Encoding.UTF8.GetBytes (message), true));

		void Send (WebSocketFrame frame)
		{
			if (sendChain == null) throw new InvalidOperationException ("WebSocket is not open");
			var token = InternalRequest.Cancel.Token;
			sendChain = sendChain.ContinueWith (async previous => {
				if (previous.IsFaulted || previous.IsCanceled || socket.State != WebSocketState.Open) return;
				try {
					await socket.SendAsync (new ArraySegment<byte> (frame.Data), frame.IsText ? WebSocketMessageType.Text : WebSocketMessageType.Binary, true, token);
				} catch (Exception e) {
					Deliver (() => OnError?.Invoke (this, e));
				}
			}, TaskScheduler.Default).Unwrap ();
		}

		/// <summary>Starts the closing handshake; OnClosed follows when the server answers it.</summary>
		public void Close (ushort code = 1000, string message = null)
		{
			if (sendChain == null) return;
			sendChain = sendChain.ContinueWith (async previous => {
				try {
					if (socket.State == WebSocketState.Open) await socket.CloseOutputAsync ((WebSocketCloseStatus)code, message, InternalRequest.Cancel.Token);
				} catch (Exception e) {
					Deliver (() => OnError?.Invoke (this, e));
				}
			}, TaskScheduler.Default).Unwrap ();
		}
	}
}
