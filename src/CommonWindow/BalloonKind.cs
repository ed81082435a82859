/*
 * Four balloon kinds, implicitly numbered zero to three, with Normal first.
 */
namespace CommonWindow
{
    public enum BalloonKind
    {
        Normal,
        Think,
        Home,
        Spiritual,
    }
}
