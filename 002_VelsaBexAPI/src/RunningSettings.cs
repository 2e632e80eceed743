/*
 * Persists the single isRunning flag as indented JSON at the path from
 * Constants.GetAppSetting("RunSettingsJsonFile"). SaveSettings writes the instance it is given,
 * and LoadSettings reads it back.
 */
using Newtonsoft.Json;

namespace VelsaBex.API
{
    public class RunningSettings
    {
        public bool isRunning { get; set; }

        public void SaveSettings(RunningSettings runSet)
        {
            string json = JsonConvert.SerializeObject(runSet, Formatting.Indented);
            File.WriteAllText(Constants.GetAppSetting("RunSettingsJsonFile") ?? "", json);
        }

        public RunningSettings LoadSettings()
        {
            string json = File.ReadAllText(Constants.GetAppSetting("RunSettingsJsonFile") ?? "");
            RunningSettings runSettings = JsonConvert.DeserializeObject<RunningSettings>(json);

            return runSettings;
        }
    }
}
