namespace Velvelio.App.Logging
{
    /// <summary>
    /// This enum represents the LogLevels that a particular ILogDriver may implement.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Levels rise with severity, so they can be compared numerically.
        /// </summary>
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
    }

    /// <summary>
    /// Core interface for implementing a single Log driver. LogDrivers facilitate the
    /// logging of messages to specific targets (e.g. Trace._debug(), console, file, etc.).
    /// </summary>
    public interface ILogDriver
    {
        /// <summary>
        /// Writes one message at the given level to this driver's target.
        /// </summary>
        void Log(LogLevel level, object message);
    }
}
