using BestHTTP.WebSocket.Frames;

namespace BestHTTP.WebSocket.Extensions
{
    public interface IExtension
    {
        /// <summary>
        /// AddNegotiation writes to the outgoing request; ParseNegotiation later reads the server's
        /// response.
        /// </summary>
        void AddNegotiation(HTTPRequest request);

        /// <remarks>
        /// Don't forget to set BestHTTP.Extensions.HTTPResponse.IsUpgraded to true if the upgrade is successful.
        /// </remarks>
        bool ParseNegotiation(WebSocketResponse resp);

        byte GetFrameHeader(WebSocketFrame writer, byte inFlag);
        byte[] Encode(WebSocketFrame writer);
        byte[] Decode(byte header, byte[] data);
    }
}
