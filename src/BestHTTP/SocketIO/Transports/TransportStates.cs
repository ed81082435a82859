
/*
 * Five transport states, implicitly Connecting = 0 through Paused = 4.
 */
namespace BestHTTP.SocketIO.Transports
{
    public enum TransportStates
    {
        Connecting,
        Opening,
        Open,
        Closed,
        Paused
    }
}
