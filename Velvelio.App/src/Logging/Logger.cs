/*
 * Static entry point that routes every log call, with its level, to one shared driver. The driver
 * is created lazily as a plain LogDriver on first use unless one was assigned.
 */
namespace Velvelio.App.Logging
{
    public static class Logger
    {
        static ILogDriver driver;

        public static ILogDriver Driver {
            get
            {
                driver ??= new LogDriver();

                return driver;
            }
            // Assigning null makes the next read create a fresh default driver.
            set
            {
                driver = value;
            }
        }

        public static void Info(object message)
        {
            Log(LogLevel.Info, message);
        }

        public static void Warning(object message)
        {
            Log(LogLevel.Warning, message);
        }

        public static void Error(object message)
        {
            Log(LogLevel.Error, message);
        }

        public static void Debug(object message)
        {
            Log(LogLevel.Debug, message);
        }

        public static void Log(LogLevel level, object message)
        {
            Driver.Log(level, message);
        }
    }
}
