using FirewallUtils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VelsaBex.API;
using VelsaBex.API.Tools;
using Timer = System.Threading.Timer;

namespace VelsaBex.Console
{
    /// <summary>
    /// Starts VelsaBex.exe: "uninstall" removes it; the setup dialog runs on the first start or with
    /// "settings"; then the REST API of VelsaBex.API is served and the sessions are rescanned every
    /// RefreshInterval seconds.
    /// </summary>
    public class Program
    {
        private static Timer refreshTimer;

        [STAThread]
        public static void Main(string[] args)
        {
            Start(args)?.WaitForShutdown();
        }

        /// <summary>
        /// Returns the started web host, or null when nothing is to be served.
        /// </summary>
        public static IWebHost Start(string[] args)
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            Environment.CurrentDirectory = directory;
            Constants.SetAppSetting("AppSettingsJsonFile", Path.Combine(directory, Constants.SettingsFile));
            Constants.SetAppSetting("RunSettingsJsonFile", Path.Combine(directory, "running.json"));

            if (args.Contains("uninstall"))
            {
                MyUninstaller.Uninstall();
                return null;
            }

            // The AppLogger of the AppCore writes the default appsettings.json on the first start.
            AppCore appCore = new AppCore();
            AppSettings settings = appCore.appSettings.LoadSettings();
            if (settings == null || args.Contains("settings"))
            {
                Application.Run(new StartupSettings(settings == null));
                settings = appCore.appSettings.LoadSettings();
                if (settings == null) return null;
            }
            Constants.SetAppSettings(settings);
            appCore.UpdateServerAction(true);

            string url = new ConfigurationBuilder().SetBasePath(directory).AddJsonFile(Constants.SettingsFile).Build()["Urls"];
            FirewallManager firewallManager = new FirewallManager();
            if (!firewallManager.IsInboundRuleExists("VelsaBex"))
                firewallManager.OpenPort(new Uri(url.Replace("*", "localhost")).Port);

            IWebHost host = new WebHostBuilder()
                .UseKestrel()
                .UseUrls(url)
                .ConfigureServices(services => services.AddSingleton(appCore).AddMvc().AddApplicationPart(typeof(AppCore).Assembly))
                .Configure(app => app.UseMvc())
                .Build();
            host.Start();

            int interval = int.Parse(Constants.RefreshInterval) * 1000;
            refreshTimer = new Timer(state => Refresh(appCore), null, interval, interval);
            return host;
        }

        /// <summary>
        /// Rescans the sessions and, at RestartTime, restarts the server unless a job is being solved.
        /// </summary>
        public static void Refresh(AppCore appCore)
        {
            List<AutoDeskProcess> processes = appCore.GetADProcesses(false);
            if (TimeSpan.TryParse(Constants.RestartTime, out TimeSpan restartTime))
            {
                bool isValid = ProcessTools.VerifySolving(processes);
                appCore.VeryfyRestartTime(appCore.UpdateRestartTime(restartTime, isValid), isValid);
            }
        }
    }
}
