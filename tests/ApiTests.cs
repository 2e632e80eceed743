using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VelsaBex.API;
using VelsaBex.API.Tools;
using VelsaBex.Console;
using Xunit;

namespace VelsaBex.Tests
{
    /// <summary>
    /// VelsaBex.exe started as on a node, with saved settings, serving on a loopback port.
    /// </summary>
    public class ServedNode : IDisposable
    {
        public readonly string Queue = Node.NewFolder();
        public readonly int Port;
        public readonly IWebHost Host;
        public readonly HttpClient Client;

        public ServedNode()
        {
            // Binding port 0 lets the OS pick an unused port; stopping the listener frees it for
            // Kestrel, which Start binds to the Urls value written below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The default settings that the program writes on its first start, then what the setup
            // dialog saves.
            File.Delete(Node.SettingsFile);
            // Per Program, AppLogger writes the default appsettings.json when the file is missing;
            // the delete above forces that, so the test starts from the defaults and not from a
            // file an earlier run left.
            new AppLogger();
            // Only Urls and AppSettings are replaced; every other default section stays as
            // AppLogger wrote it.
            JObject settings = JObject.Parse(File.ReadAllText(Node.SettingsFile));
            settings["Urls"] = $"http://localhost:{Port}";
            // RefreshInterval 600 makes Start's timer wait 600 * 1000 = 600000 ms before its first
            // run, so no timed rescan or restart check fires during the tests, which call
            // Program.Refresh themselves.
            settings["AppSettings"] = JObject.FromObject(new AppSettings
            {
                ServerName = "node1",
                ServerType = "Revit",
                QueueName = Queue,
                SessionCount = "2",
                StartUpArg = Path.Combine(Queue, "start.rvt"),
                ExecFile = Node.Revit,
                MaxFailedJobs = "3",
                StartupTime = "0",
                MaxDarkTime = "10",
                RefreshInterval = "600"
            });
            File.WriteAllText(Node.SettingsFile, settings.ToString());
            // Cleared before Start, so the netsh call that opens the port lands in a fresh log
            // that the firewall test reads.
            File.Delete(Node.CallsLog);

            // With no arguments and the settings already saved, Start skips the setup dialog,
            // opens the port and returns the started host.
            Host = Program.Start(new string[0]);
            Client = new HttpClient { BaseAddress = new Uri($"http://localhost:{Port}/") };
        }

        /// <summary>
        /// Start registers its AppCore as a singleton, so this is the same instance the controllers
        /// serve and the timer refreshes.
        /// </summary>
        public AppCore AppCore => Host.Services.GetRequiredService<AppCore>();

        public Process StartSession()
        {
            return Process.Start(Node.Revit);
        }

        /// <summary>
        /// A session that keeps one core busy: sha256sum reading /dev/zero, under the name Revit.exe.
        /// </summary>
        public Process StartBusySession()
        {
            // A fresh folder per call keeps File.Copy from failing on an existing file; the copy
            // reads /dev/zero without end, so it stays busy until killed.
            string busy = Path.Combine(Node.NewFolder(), "Revit.exe");
            File.Copy("/usr/bin/sha256sum", busy);
            return Process.Start(busy, "/dev/zero");
        }

        public async Task<HttpResponseMessage> Post(string path, object body)
        {
            // Anonymous objects keep their member names as written, so new { sessionCount = 2 }
            // posts the JSON field sessionCount.
            return await Client.PostAsync(path, new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json"));
        }

        public void Dispose()
        {
            Client.Dispose();
            Host.Dispose();
            // Also ends sessions that a failed test left running, so they do not outlive the host.
            foreach (Process session in Process.GetProcessesByName("Revit")) session.Kill();
        }
    }

    public class ApiTests : IClassFixture<ServedNode>
    {
        private readonly ServedNode node;

        public ApiTests(ServedNode node)
        {
            this.node = node;
        }

        [Fact]
        public async Task Get_setting_gives_the_current_settings()
        {
            // The API answers in camelCase (serverName), while the settings file keeps PascalCase
            // (ServerName), as the next test reads it.
            JObject settings = JObject.Parse(await node.Client.GetStringAsync("api/Setting"));

            Assert.Equal("node1", (string)settings["serverName"]);
            Assert.Equal(Node.Revit, (string)settings["execFile"]);
        }

        [Fact]
        public async Task Post_setting_saves_valid_values_and_keeps_the_current_ones_for_invalid_values()
        {
            JObject settings = JObject.Parse(await node.Client.GetStringAsync("api/Setting"));
            settings["serverName"] = "node2";
            settings["maxFailedJobs"] = "4";
            settings["restartTime"] = "7:05";
            // refreshInterval is not a number and maxDarkTime is negative; both are expected to be
            // dropped, keeping the saved 600 and 10, while the three valid changes are written.
            settings["refreshInterval"] = "soon";
            settings["maxDarkTime"] = "-1";

            HttpResponseMessage response = await node.Post("api/Setting", settings);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            JObject file = JObject.Parse(File.ReadAllText(Node.SettingsFile));
            JToken saved = file["AppSettings"];
            Assert.Equal("node2", (string)saved["ServerName"]);
            Assert.Equal("4", (string)saved["MaxFailedJobs"]);
            Assert.Equal("7:05", (string)saved["RestartTime"]);
            Assert.Equal("600", (string)saved["RefreshInterval"]);
            Assert.Equal("10", (string)saved["MaxDarkTime"]);
            Assert.Equal($"http://localhost:{node.Port}", (string)file["Urls"]);
            // The saved values must also reach the in-process Constants, not only the file.
            Assert.Equal("node2", Constants.ServerName);

            // 24:00 is not accepted as a restart time, so Constants keeps 7:05. Resetting it to
            // null makes TimeSpan.TryParse in Refresh fail, which turns off the restart check for
            // tests that call Refresh later.
            settings["restartTime"] = "24:00";
            await node.Post("api/Setting", settings);
            Assert.Equal("7:05", Constants.RestartTime);
            Constants.RestartTime = null;
        }

        [Fact]
        public async Task Get_session_lists_the_running_sessions()
        {
            using (Process session = node.StartSession())
            using (Process busy = node.StartBusySession())
            {
                // One sample each: the CPU usage of a session is its own, not zero nor another's.
                Constants.SetAppSetting("CPUIterations", "1");
                List<AutoDeskProcess> earlier = ProcessTools.GetAutoDeskProcesses();
                // Rescans now rather than waiting for the timer, so api/Session lists both
                // processes.
                Program.Refresh(node.AppCore);
                Constants.SetAppSetting("CPUIterations", "");

                JArray sessions = JArray.Parse(await node.Client.GetStringAsync("api/Session"));

                JToken listed = sessions.Single(s => (int)s["processId"] == session.Id);
                Assert.StartsWith("Revit", (string)listed["processName"]);
                Assert.Equal(AutoDeskProcess.STATUS_NOT_RESPONDING, (string)listed["status"]);
                Assert.True((double)listed["cpuUsage"] < 20);
                Assert.True((double)sessions.Single(s => (int)s["processId"] == busy.Id)["cpuUsage"] > 50);
                Assert.True(TimeSpan.Parse((string)listed["timeRunning"]) >= TimeSpan.Zero);
                Assert.Contains(earlier, s => s.ProcessId == session.Id);
                session.Kill();
                busy.Kill();
            }
        }

        [Fact]
        public async Task Get_session_by_status_lists_only_the_sessions_with_that_status()
        {
            using (Process session = node.StartSession())
            {
                Program.Refresh(node.AppCore);

                JArray notResponding = JArray.Parse(await node.Client.GetStringAsync("api/Session/not%20responding"));
                JArray waiting = JArray.Parse(await node.Client.GetStringAsync("api/Session/Waiting"));

                Assert.Contains(notResponding, s => (int)s["processId"] == session.Id);
                Assert.Empty(waiting);
                session.Kill();
            }
        }

        [Fact]
        public async Task Start_session_starts_the_configured_exec_file_one_to_three_times()
        {
            int before = Process.GetProcessesByName("Revit").Length;

            // Two starts must add exactly two Revit processes; 0 and 4 lie outside the accepted
            // range of one to three and get BadRequest.
            HttpResponseMessage response = await node.Post("api/Session/Start", new { sessionCount = 2 });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(before + 2, Process.GetProcessesByName("Revit").Length);
            Assert.Equal(HttpStatusCode.BadRequest, (await node.Post("api/Session/Start", new { sessionCount = 0 })).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await node.Post("api/Session/Start", new { sessionCount = 4 })).StatusCode);
            // Kills every Revit process, so later tests that count by name do not see these.
            foreach (Process session in Process.GetProcessesByName("Revit")) session.Kill();
        }

        [Fact]
        public async Task Terminate_kills_the_matching_sessions_but_spares_one_with_a_job_in_its_folder()
        {
            using (Process busy = node.StartSession())
            using (Process idle = node.StartSession())
            {
                // A session's in-process folder is named ServerName(Revit-pid) under the queue's
                // In-Process folder; only the busy one holds a job.xml.
                string busyFolder = Path.Combine(node.Queue, "In-Process", $"node1(Revit-{busy.Id})");
                string idleFolder = Path.Combine(node.Queue, "In-Process", $"node1(Revit-{idle.Id})");
                Directory.CreateDirectory(busyFolder);
                Directory.CreateDirectory(idleFolder);
                File.WriteAllText(Path.Combine(busyFolder, "job.xml"), "<job/>");
                File.WriteAllText(Path.Combine(idleFolder, "log.xml"), "<log/>");

                HttpResponseMessage byId = await node.Post("api/Session/Terminate", new { processId = busy.Id });
                HttpResponseMessage byStatus = await node.Post("api/Session/Terminate", new { status = AutoDeskProcess.STATUS_NOT_RESPONDING });

                // By id, the only match has a job in its folder and is spared, and the test
                // expects NotFound for that; by status, the idle one, whose folder holds just a
                // log, is killed.
                Assert.Equal(HttpStatusCode.NotFound, byId.StatusCode);
                Assert.Equal(HttpStatusCode.OK, byStatus.StatusCode);
                Assert.True(idle.WaitForExit(5000));
                Assert.False(busy.HasExited);
                busy.Kill();
            }
        }

        [Fact]
        public async Task Server_stop_and_start_set_the_running_flag()
        {
            // The flag is true from the start, since Start calls UpdateServerAction(true).
            Assert.Equal("true", await node.Client.GetStringAsync("api/Server/Status"));

            await node.Post("api/Server/Stop", new { });
            Assert.Equal("false", await node.Client.GetStringAsync("api/Server/Status"));
            // The flag is also written to running.json, which RunningSettings reads back.
            Assert.False(new RunningSettings().LoadSettings().isRunning);

            // Set back so that tests sharing the host see a running server.
            await node.Post("api/Server/Start", new { });
            Assert.Equal("true", await node.Client.GetStringAsync("api/Server/Status"));
        }

        [Fact]
        public async Task Server_restart_schedules_a_reboot_through_schtasks()
        {
            HttpResponseMessage response = await node.Client.PostAsync("api/Server/Restart", new StringContent(""));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.True(SpinWait.SpinUntil(() => Node.Restarts().Any(), 5000));
            // The expected call forces (/f) a one-time task at an HH:mm time whose command,
            // shutdown /r /t 60, reboots the machine a minute after it runs.
            Assert.Matches("\"/create\" \"/f\" \"/tn\" \".+\" \"/tr\" \"shutdown /r /t 60\" \"/sc\" \"once\" \"/st\" \"\\d\\d:\\d\\d\"",
                Node.Restarts().Last());
        }

        [Fact]
        public void The_timer_restarts_the_server_at_restart_time_when_no_job_is_solved()
        {
            int before = Node.Restarts().Length;
            // The current minute with zero seconds, e.g. 14:07:00 at 14:07:42, lies within the
            // minute in which a restart fires.
            Constants.RestartTime = DateTime.Now.ToString("HH:mm:00");

            Program.Refresh(node.AppCore);
            // Reset at once so later Refresh calls schedule nothing; the test then polls for up to
            // five seconds for the recorded schtasks call.
            Constants.RestartTime = null;

            Assert.True(SpinWait.SpinUntil(() => Node.Restarts().Length > before, 5000));
        }

        [Fact]
        public void The_start_opens_the_api_port_when_no_firewall_rule_exists()
        {
            // Expected from the fixture's Start: no VelsaBex rule existed, so the port from Urls
            // was opened, and the log had been cleared just before.
            Assert.Contains($"netsh \"advfirewall\" \"firewall\" \"add\" \"rule\" \"name=VelsaBex\" \"dir=in\" \"action=allow\" \"protocol=TCP\" \"localport={node.Port}\"",
                Node.Calls());
        }
    }
}
