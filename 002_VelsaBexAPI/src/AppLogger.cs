/*
 * Wraps the shared LogService. The constructor makes sure the JSON settings file exists beside the
 * assembly, reads the log file path from it, creates that path's directory and initializes
 * LogService with the app name and trimmed version. The log methods then forward formatted,
 * timestamped messages. A failure during setup is only printed to the console. Each log call uses
 * ?., so nothing is written while LogService._logger is null.
 */
using LotSpec.Logging;
using Microsoft.Extensions.Configuration;
using System.Reflection;

namespace VelsaBex.API
{
    public class AppLogger
    {
        /// <summary>
        /// Static, so writes from every AppLogger instance are serialized and a header line stays
        /// grouped with its process lines.
        /// </summary>
        private static readonly object _LogLock = new object();
        public StreamWriter Writer { get; set; }

        public AppLogger()
        {
            try
            {
                string versionNumber = "";
                string airtableTitle = Constants.APP_NAME;
                var assembly = Assembly.GetExecutingAssembly();
                versionNumber = assembly.GetName().Version.ToString();
                versionNumber = versionNumber.Substring(0, versionNumber.LastIndexOf("."));
                string location = Path.GetDirectoryName(assembly.Location);

                // A missing settings file is recreated from the embedded default before the
                // builder reads it, since the builder marks the file as not optional.
                if (!File.Exists(Path.Combine(location, Constants.SettingsFile)))
                    CreateSettingsFile(assembly, location);


                var configurationSettings = new ConfigurationBuilder()
                                            .SetBasePath(location)
                                            .AddJsonFile(Constants.SettingsFile, optional: false, reloadOnChange: true)
                                            .Build();


                // The setting needs a directory part. For a bare file name the directory is empty,
                // and creating it throws; the catch below absorbs that and initialization is
                // skipped.
                var logPath = configurationSettings["Logging:FileLogging:LogFilePath"];
                var logDirectory = Path.GetDirectoryName(logPath);

                if (!Directory.Exists(logDirectory)) Directory.CreateDirectory(logDirectory);

                LogService.Initialize(
                    configurationSettings,
                    airtableHostApp: "",               // Host application name (empty string for Tool scripts)
                    airtableTitle: airtableTitle,      // Script title displayed in Airtable
                    airtableVersion: versionNumber,    // Script version
                    operatingSystem: Environment.OSVersion.Platform.ToString(),
                    operatingSystemVersion: Environment.OSVersion.VersionString
                    );
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        private static void CreateSettingsFile(Assembly thisAssembly, string location)
        {
            using (var stream = thisAssembly.GetManifestResourceStream("VelsaBex.API.appsettings.json"))
            using (var reader = new StreamReader(stream))
                File.WriteAllText(Path.Combine(location, Constants.SettingsFile), reader.ReadToEnd());
        }

        /// <summary>
        /// Written at warning level and told apart from LogWarning output only by its Error prefix.
        /// </summary>
        public void LogError(string message)
        {
            lock (_LogLock)
            {
                LogService._logger?.LogWarning(string.Format("Error: {0} || Time: {1}", message, DateTime.Now.ToString()));
            }
        }
        public void LogWarning(string message)
        {
            lock (_LogLock)
            {
                LogService._logger?.LogWarning(string.Format("Warning: {0} || Time: {1}", message, DateTime.Now.ToString()));
            }
        }

        /// <summary>
        /// Writes one header line, then one line per process. With a null or empty list it writes a
        /// no-process warning instead, unless isStartup is true.
        /// </summary>
        public void LogInformation(string message, List<AutoDeskProcess> autoDeskProcesses = default, bool isStartup = false)
        {
            lock (_LogLock)
            {
                LogService._logger?.LogInformation($"Log: {message} || Time: {DateTime.Now.ToString()}");

                if (autoDeskProcesses != null && autoDeskProcesses.Count > 0)
                {
                    foreach (var ap in autoDeskProcesses)
                    {
                        LogService._logger?.LogInformation(string.Format("Process: {0} || ID: {1} || Average CPU Usage {2} || Status:{3} || Time Running {4}",
                            ap.ProcessName,
                            ap.ProcessId,
                            ap.CpuUsage,
                            ap.Status,
                            ap.TimeRunning
                        ));
                    }
                }
                else
                {
                    if (isStartup == false) { LogService._logger?.LogInformation($"Warning: No processes found. || Time: {DateTime.Now.ToString()}"); }
                }
            }
        }

        /// <summary>
        /// Creates a log that only Airtable sees.
        /// </summary>
        /// <param name="message">Message that's going to be shown on the AT logs.</param>
        public void LogEvent(string message)
        {
            lock (_LogLock)
            {
                LogService._logger?.LogEvent(message);
            }
        }

    }
}
