
/*
 * Two transport kinds: Polling is 0 and the default, WebSocket is 1.
 */
namespace BestHTTP.SocketIO.Transports
{
    public enum TransportTypes
    {
        Polling,
        WebSocket
    }
}
