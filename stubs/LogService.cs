// Stand-in for the LogService of the LotSpec logging library, which is not served here: it appends
// each line to the file at Logging:FileLogging:LogFilePath. LogEvent feeds the remote log service
// there; here it is a plain stand-in that sends nothing.
using Microsoft.Extensions.Configuration;
using System;
using System.IO;

namespace LotSpec.Logging
{
    public static class LogService
    {
        public static FileLogger _logger;

        public static void Initialize(IConfiguration configuration, string airtableHostApp, string airtableTitle,
            string airtableVersion, string operatingSystem, string operatingSystemVersion)
        {
            _logger = new FileLogger(configuration["Logging:FileLogging:LogFilePath"]);
        }
    }

    public class FileLogger
    {
        private readonly string path;

        public FileLogger(string path)
        {
            this.path = path;
        }

        public void LogInformation(string message)
        {
            File.AppendAllText(path, message + Environment.NewLine);
        }

        public void LogWarning(string message)
        {
            File.AppendAllText(path, message + Environment.NewLine);
        }

        public void LogEvent(string message)
        {
        }
    }
}
