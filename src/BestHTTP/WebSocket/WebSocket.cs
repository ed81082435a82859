using System;

using BestHTTP.Extensions;
using BestHTTP.WebSocket.Extensions;
using BestHTTP.WebSocket.Frames;

namespace BestHTTP.WebSocket
{
    /// <summary>
    /// Callback delegate for the OnOpen event.
    /// </summary>
    public delegate void OnWebSocketOpenDelegate  (WebSocket webSocket);

    /// <summary>
    /// Callback delegate for the OnMessage event.
    /// </summary>
    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);

    /// <summary>
    /// Callback delegate for the OnBinary event.
    /// </summary>
    public delegate void OnWebSocketBinaryDelegate (WebSocket webSocket, byte[] data);

    /// <summary>
    /// Callback delegate for the OnClosed event.
    /// </summary>
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);

    /// <summary>
    /// Callback delegate for the OnError event.
    /// </summary>
    public delegate void OnWebSocketErrorDelegate (WebSocket webSocket, Exception ex);

    /// <summary>
    /// Callback delegate for internal errors.
    /// </summary>
    public delegate void OnWebSocketErrorDescriptionDelegate (WebSocket webSocket, string reason);


    /// <summary>
    /// Called for every incomplete frame that arrives from the server.
    /// </summary>
    public delegate void OnWebSocketIncompleteFrameDelegate(WebSocket webSocket, WebSocketFrameReader frame);
}
