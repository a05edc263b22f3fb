/*
 * Logging verbosity, rising from None at zero through Error and Info to Debug at three.
 */
namespace MelleZo
{
    public enum LogLevel
    {
        None=0,
        Error,
        Info,
        Debug
    }
}
