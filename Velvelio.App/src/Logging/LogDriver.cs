using System;
using System.IO;

namespace Velvelio.App.Logging
{
    public class LogDriver : ILogDriver
    {
        /// <summary>
        /// Relative path, resolved against the process working directory.
        /// </summary>
        public string Directory { get; set; } = "./logs/";
        public string Filename { get; set; } = "log.txt";
        public LogLevel MinimumLogLevel { get; set; }

        public LogDriver()
        {

        }

        protected virtual string GetLogDirectoryPath()
        {
            return Directory;
        }

        protected virtual string GetLogFileName()
        {
            return Filename;
        }

        public void Log(LogLevel level, object message)
        {
            // Entries below MinimumLogLevel are dropped before any file access.
            if (level < MinimumLogLevel)
                return;

            string fileName = Path.Combine(GetLogDirectoryPath(), GetLogFileName());

            // Create directory if it doesn't exists
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            try
            {
                // Line format is "[time] LEVEL: message", e.g. "WARNING" for Warning. The time
                // uses the current culture and each entry ends in "\n".
                File.AppendAllText(fileName, string.Format("[{0}] {1}: {2}\n", DateTime.Now, level.ToString().ToUpper(), message));
            }
            catch (Exception)
            {
                // If the file cannot be written,
                // (mostly because file permissions when using the Portable app)
                // the log entry is ignored silently
            }
        }
    }
}
