/*
 * Holds the configurable server values as nullable strings and moves them to and from the
 * AppSettings section of a JSON settings file. SaveSettings builds the new file text with
 * SerializedAppSettings, which keeps every other top-level section of the existing file, and then
 * writes it with retries. LoadSettings reads only that section back. By default both use the path
 * from Constants.GetAppSetting("AppSettingsJsonFile").
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelsaBex.API
{
    public class AppSettings
    {

        public string? ServerName { get; set; }
        public string? ServerType { get; set; }
        public string? QueueName { get; set; }
        public string? SessionCount { get; set; }
        public string? StartUpArg { get; set; }
        public string? ExecFile { get; set; }
        public string? MaxFailedJobs { get; set; }
        public string? StartupTime { get; set; }
        public string? RestartTime { get; set; }
        public string? MaxDarkTime { get; set; }
        public string? RefreshInterval { get; set; }
        public string? HostIP { get; set; }
        public string? ResourceGroup { get; set; }



        /// <summary>
        /// Returns text and writes nothing. A missing file starts from an empty object. An existing
        /// file keeps all its other sections, and only AppSettings is replaced as a whole, so a
        /// property that is null here is written out as null.
        /// </summary>
        public static string SerializedAppSettings(AppSettings appSet, string settingDirectory)
        {

            // Path to appsettings.json
            string filePath = Path.Combine(settingDirectory, Constants.SettingsFile);

            // Read existing JSON if it exists
            JsonNode? existingJson = null;
            if (File.Exists(filePath))
            {
                string existingJsonString = File.ReadAllText(filePath);
                existingJson = JsonNode.Parse(existingJsonString);
            }

            // Serialize your AppSettings class to JSON node
            var appSettingsNode = JsonSerializer.SerializeToNode(appSet, new JsonSerializerOptions { WriteIndented = true });

            // Update the 'AppSettings' section in the root JSON
            if (existingJson == null)
            {
                existingJson = new JsonObject();
            }

            existingJson["AppSettings"] = appSettingsNode;

            // Serialize whole JSON back to string with indentation
            string updatedJsonString = JsonSerializer.Serialize(existingJson, new JsonSerializerOptions { WriteIndented = true });

            return updatedJsonString;

        }
        public void SaveSettings(AppSettings appSet)
        {
            var updatedJsonString = AppSettings.SerializedAppSettings(appSet, Path.GetDirectoryName(Constants.GetAppSetting("AppSettingsJsonFile") ?? ""));
            
            RetryWriteAllText(Constants.GetAppSetting("AppSettingsJsonFile") ?? "", updatedJsonString, maxAttempts: 10, delayMs: 100);
        }

        /// <summary>
        /// Retries only on IOException. On the last attempt the filter is false, so the exception
        /// propagates. With the defaults that means up to nine 100 ms waits before the tenth and
        /// final try.
        /// </summary>
        private static void RetryWriteAllText(string path, string contents, int maxAttempts = 10, int delayMs = 100)
        {
            int attempt = 1;
            while (attempt <= maxAttempts)
            {
                try
                {
                    System.IO.File.WriteAllText(path, contents);
                    break;
                }
                catch (IOException) when (attempt < maxAttempts)
                {
                    System.Threading.Thread.Sleep(delayMs);
                }
                attempt++;
            }
        }


        /// <summary>
        /// A missing file yields an empty AppSettings, but an existing file with no AppSettings
        /// section makes GetProperty throw. System.Text.Json matches property names
        /// case-sensitively by default, so the JSON keys must match these property names exactly.
        /// </summary>
        public AppSettings LoadSettings(string settingFile = "")
        {
            if (String.IsNullOrEmpty(settingFile))
                settingFile = Constants.GetAppSetting("AppSettingsJsonFile") ?? "";

            if (!File.Exists(settingFile))
                return new AppSettings();

            // Read entire appsettings.json
            string json = File.ReadAllText(settingFile);

            // Parse JSON with System.Text.Json
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;

            // Extract AppSettings section as JSON string
            var appSettingsSection = root.GetProperty("AppSettings");
            string appSettingsJson = appSettingsSection.GetRawText();

            // Deserialize to AppSettings class
            var appSettings = JsonSerializer.Deserialize<AppSettings>(appSettingsJson);

            return appSettings;
        }
    }
}
