/*
 * Process-wide static settings. It mirrors the AppSettings values as static fields, copied in with
 * SetAppSettings and out with GetAppSettings. It also offers a key–value lookup that goes through
 * the Configuration object once config is assigned and through an in-memory dictionary before
 * that.
 */
using System.Collections.Generic;
using System.Configuration;

namespace VelsaBex.API
{
    #region Constants
    public class Constants
    {
        public const string APP_NAME = "LotSpec Remote Server";
        public const string SettingsFile = "appsettings.json";
        public static string DispatchQueue;
        /// <summary>
        /// When non-null, GetAppSetting and SetAppSetting use its appSettings section; while null,
        /// they use _inMemorySettings.
        /// </summary>
        public static Configuration config;

        public static string? ServerName;
        public static string? ServerType;
        public static string? QueueName;
        public static string? SessionCount;
        public static string? StartUpArg;
        public static string? ExecFile;
        public static string? MaxFailedJobs;
        public static string? StartupTime;
        public static string? RestartTime;
        public static string? MaxDarkTime;
        public static string? RefreshInterval;
        public static string? HostIP;
        public static string? ResourceGroup;

        private static readonly Dictionary<string, string> _inMemorySettings = new();

        /// <summary>
        /// With config set, the key must already exist, because the value is read straight from the
        /// indexed entry. Without config, a missing key returns null.
        /// </summary>
        public static string? GetAppSetting(string name, string assemblyPath = "")
        {
            if (config != null)
                return config.AppSettings.Settings[name].Value;

            // Fallback: in-memory dictionary
            _inMemorySettings.TryGetValue(name, out var value);
            return value;
        }

        /// <summary>
        /// With config set, only an existing key can be changed, and each call saves the modified
        /// configuration to disk. Otherwise the value stays in memory only and is lost when the
        /// process ends.
        /// </summary>
        public static void SetAppSetting(string name, string value)
        {
            if (config != null)
            {
                config.AppSettings.Settings[name].Value = value;
                config.Save(ConfigurationSaveMode.Modified);
            }
            else
            {
                _inMemorySettings[name] = value;
            }
        }

        /// <summary>
        /// Copies all thirteen values, so a null in data overwrites the matching static field with
        /// null.
        /// </summary>
        public static void SetAppSettings(AppSettings data)
        {
            ServerName = data.ServerName;
            ServerType = data.ServerType;
            QueueName = data.QueueName;
            SessionCount = data.SessionCount;
            StartUpArg = data.StartUpArg;
            ExecFile = data.ExecFile;
            MaxFailedJobs = data.MaxFailedJobs;
            StartupTime = data.StartupTime;
            RestartTime = data.RestartTime;
            MaxDarkTime = data.MaxDarkTime;
            RefreshInterval = data.RefreshInterval;
            HostIP = data.HostIP;
            ResourceGroup = data.ResourceGroup;
        }

        /// <summary>
        /// Builds a new instance on every call, so edits to it leave the static fields unchanged
        /// until the instance is passed back to SetAppSettings.
        /// </summary>
        public static AppSettings GetAppSettings()
        {
            AppSettings appSettings = new AppSettings
            {
                ServerName = ServerName,
                ServerType = ServerType,
                QueueName = QueueName,
                SessionCount = SessionCount,
                StartUpArg = StartUpArg,
                ExecFile = ExecFile,
                MaxFailedJobs = MaxFailedJobs,
                StartupTime = StartupTime,
                RestartTime = RestartTime,
                MaxDarkTime = MaxDarkTime,
                RefreshInterval = RefreshInterval,
                HostIP = HostIP,
                ResourceGroup = ResourceGroup
            };

            return appSettings;
        }
    }
    #endregion
}
