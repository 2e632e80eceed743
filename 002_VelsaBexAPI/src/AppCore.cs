/*
 * Coordinates the tracked desktop sessions for the API. Each process method asks ProcessTools for
 * live process data or acts on it, then writes the outcome and the process list through appLogger.
 * Reads from the API can be answered from the static ProcessCache once any call has filled it.
 * Starting, ending and server-state changes always re-query processes and overwrite that cache.
 * The restart helpers test a one-minute window around a target time and, when it is due, schedule
 * a machine reboot through schtasks.
 */
using VelsaBex.API.Tools;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using static VelsaBex.API.Tools.ProcessTools;

namespace VelsaBex.API
{
    public class AppCore
    {
        /// <summary>
        /// Used by every method below; it is never null after construction, because the constructor
        /// substitutes a new AppLogger when given null.
        /// </summary>
        public AppLogger appLogger;
        /// <summary>
        /// Chains to the logger constructor with null, so a default AppLogger is created.
        /// </summary>
        public AppCore() : this(null) { }

        public AppSettings appSettings = new AppSettings();
        public RunningSettings runSettings = new RunningSettings();
        /// <summary>
        /// Holds the result of the most recent process call; each method reassigns it rather than
        /// appending, then returns that same list instance.
        /// </summary>
        public List<AutoDeskProcess> AutoDeskProcesses = new List<AutoDeskProcess>();
        public List<Process> Processes = new List<Process>();
        public bool isRunning = true;

        public AppCore(AppLogger logger)
        {
            appLogger = logger ?? new AppLogger(); // fallback if null
        }


        /// <summary>
        /// gets the running autodesk proccesses
        /// </summary>
        /// <param name="fromAPI">determines if this call is coming from the API and if it should use the cached values</param>
        /// <returns></returns>
        public List<AutoDeskProcess> GetADProcesses(bool fromAPI)
        {
            string Action = "";
            // HasData becomes true after the first ProcessCache.Update anywhere and never turns
            // false, so from then on API reads stop re-querying processes; non-API callers always
            // get fresh data.
            if (fromAPI && ProcessCache.HasData)
            {
                // Fast path - use cached data
                AutoDeskProcesses = ProcessCache.GetAll();
                Action = "Api call from Swagger [GET AutoDeskProcess] called (cached)";
            }
            else
            {
                // Normal path - get fresh data
                AutoDeskProcesses = ProcessTools.GetAutoDeskProcesses();
                // Filling the cache here lets later API calls take the cached path.
                ProcessCache.Update(AutoDeskProcesses);
                Action = fromAPI
                    ? "Api call from Swagger [GET AutoDeskProcess] called"
                    : "LotSpec Remote Manager called";
            }

            appLogger.LogInformation(Action, AutoDeskProcesses);
            return AutoDeskProcesses;
        }


        public List<AutoDeskProcess> GetADProcessesByStatusFromApi(string status)
        {
            string Action;
            if (ProcessCache.HasData)
            {
                AutoDeskProcesses = ProcessCache.GetByStatus(status);
            }
            else
            {
                var allProcesses = ProcessTools.GetAutoDeskProcesses();
                // Only the filtered list is returned, but the full list goes into the cache, so
                // later queries for any status can be served from it.
                AutoDeskProcesses = ProcessTools.GetAutoDeskProcessesByStatus(status, allProcesses);
                ProcessCache.Update(allProcesses); // refresh cache too
            }
            Action = "Api call from Swagger [GET AutoDeskProcess By Status] called";

            appLogger.LogInformation(Action, AutoDeskProcesses);
            return AutoDeskProcesses;
        }

        /// <summary>
        /// starts the autodesk processes
        /// </summary>
        /// <param name="sessionCount"></param>
        /// <returns></returns>
        public List<AutoDeskProcess> StartProcesess(int sessionCount)
        {
            ProcessTools.StartProcesess(sessionCount);

            // Only the newly started processes are returned and logged, while the cache receives
            // the full current list so it is not narrowed to the new ones.
            AutoDeskProcesses = ProcessTools.GetNewProcesses();
            ProcessCache.Update(ProcessTools.GetAutoDeskProcesses());

            var Action = "Api call from Swagger [Post starting " + sessionCount + " session(s)] called";

            appLogger.LogInformation(Action, AutoDeskProcesses);

            return AutoDeskProcesses;
        }

        /// <summary>
        /// ends the autodesk processes
        /// </summary>
        /// <param name="processesToKill"></param>
        /// <param name="autoDeskProcessTerminate"></param>
        /// <returns></returns>
        public List<AutoDeskProcess> EndProcess(List<AutoDeskProcess> processesToKill, AutoDeskProcessTerminate? autoDeskProcessTerminate = null)
        {
            // To Check if we are running in waiting or not reponding

            if (autoDeskProcessTerminate != null)
            {
                // Narrows the caller's list by the terminate criteria before the folder check
                // runs.
                processesToKill = ProcessTools.FilterProcessesToKill(processesToKill, autoDeskProcessTerminate);
            }

            //makes sure that we are only killing processes whose folder holds no xml files
            // other than log.xml
            for (int i = processesToKill.Count - 1; i >= 0; i--)
            {
                var folderPath = FindInProcessFolder(processesToKill[i]);
                if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath)) continue;

                bool hasData = Directory.EnumerateFiles(folderPath, "*.xml")
                                        .Any(file => !Path.GetFileName(file)
                                            .Equals("log.xml", StringComparison.OrdinalIgnoreCase));
                if (hasData)
                {
                    processesToKill.RemoveAt(i);
                }
            }


            // Only processes under these two image names can be killed; an entry whose ID matches
            // none of them is dropped silently by the ID match below.
            var procsRevit = Process.GetProcessesByName("Revit");
            var procsAcad = Process.GetProcessesByName("acad");

            var allProcsDefaultRevitAndAcad = procsRevit.Concat(procsAcad).ToArray();

            // Identify which of those THIS card is managing
            var processesToKillNow = allProcsDefaultRevitAndAcad
                                        .Where(b => processesToKill.Any(a => a.ProcessId == b.Id))
                                        .ToList();

            // The Process handles that were not selected are released at once, since only the
            // matched ones are passed on to KillProcess.
            var toDispose = allProcsDefaultRevitAndAcad.Except(processesToKillNow).ToList();

            foreach (var p in toDispose)
                p.Dispose();


            // AutoDeskProcesses now holds whatever KillProcess reports, not the refreshed list
            // that goes into the cache below.
            AutoDeskProcesses = ProcessTools.KillProcess(processesToKillNow);

            foreach (var p in processesToKillNow)
                p.Dispose();

            ProcessCache.Update(ProcessTools.GetAutoDeskProcesses());
            var Action = "Api call from Swagger [Post stopping as session] called";
            appLogger.LogInformation(Action, AutoDeskProcesses);

            return AutoDeskProcesses;
        }

        private string SanitizeFolderPath(ref string folderPath)
        {
            if (!folderPath.StartsWith(@"\\"))
                folderPath = Path.GetFullPath(folderPath);

            string queueName = Constants.QueueName.StartsWith(@"\\")
                ? Constants.QueueName
                : Path.GetFullPath(Constants.QueueName);

            return queueName;
        }


        /// <summary>
        /// Persists the running flag, then applies SetAccessControl to each process's dispatch
        /// folder with that flag. A failure on one process is logged and printed, and the loop
        /// moves on to the next one.
        /// </summary>
        public void UpdateServerAction(bool ServerRun)
        {
            AutoDeskProcesses = ProcessTools.GetAutoDeskProcesses();
            ProcessCache.Update(AutoDeskProcesses);
            // A fresh RunningSettings is what gets saved, so the runSettings field only acts as
            // the saver and its own isRunning stays unchanged.
            RunningSettings runningSettings = new RunningSettings();
            runningSettings.isRunning = ServerRun;
            runSettings.SaveSettings(runningSettings);

            foreach (var process in AutoDeskProcesses)
            {
                try
                {
                    string DispatchFolderPath = ProcessTools.GetDispatchFolderPath(process);
                    // ToLower makes the substring test case-insensitive for the process name.
                    bool isAcad = process.ProcessName.ToLower().Contains("acad");

                    ProcessTools.SetAccessControl(DispatchFolderPath, runningSettings.isRunning, isAcad);

                }
                catch (Exception ex)
                {
                    appLogger.LogError(ex.Message);
                    Console.WriteLine("Error: " + ex.Message);
                }
            }
            var Action = "Api call from Swagger [Post stopping server] called";
            appLogger.LogInformation(Action, AutoDeskProcesses);

        }

        /// <summary>
        /// Updates the restart time fromm being triggered once per day
        /// </summary>
        /// <param name="targetTime"></param>
        /// <param name="isValid"></param>
        /// <returns></returns>
        public TimeSpan UpdateRestartTime(TimeSpan targetTime, bool isValid)
        {
            DateTime now = DateTime.Now;
            TimeSpan timeWindowEnd = targetTime + TimeSpan.FromMinutes(1);

            if ((now.TimeOfDay >= targetTime && now.TimeOfDay <= timeWindowEnd) && isValid)
            {
                targetTime += TimeSpan.FromMinutes(1);
            }

            return targetTime;
        }

        /// <summary>
        /// Verifies if the job in process matchs the current restart time
        /// </summary>
        /// <param name="targetTime"></param>
        /// <param name="isValid"></param>
        public void VeryfyRestartTime(TimeSpan targetTime, bool isValid)
        {
            DateTime now = DateTime.Now;
            TimeSpan timeWindowEnd = targetTime + TimeSpan.FromMinutes(1);

            // Check if current time is exactly the target time (plus 1 minute)
            if (now.TimeOfDay >= targetTime && now.TimeOfDay <= timeWindowEnd && !isValid) // restart exactly
            {
                RestartServer();
            }
        }


        public void RestartServer()
        {
            this.appLogger.LogInformation("Restarting the server");

            var taskName = "LotSpecRemoteRestart";

            DateTime now = DateTime.Now;
            // At 14:37:20 the task is set for 14:38. At 14:37:58 it is set for 14:39, and at
            // 23:59:59 it is set for 00:01 the next day.
            int addMinutes = now.Second >= 58 ? 2 : 1;
            DateTime runTime = new DateTime(now.Year, now.Month, now.Day,
                                            now.Hour, now.Minute, 0)
                                .AddMinutes(addMinutes);

            // schtasks: create or overwrite an existing job; the start date keeps a run time past
            // midnight on the next day
            var create = new ProcessStartInfo
            {
                FileName = "schtasks.exe",
                Arguments =
                    $"/create /f /tn \"{taskName}\" " +
                    $"/tr \"shutdown /r /t 60\" " +
                    $"/sc once /st {runTime:HH:mm} /sd {runTime:d}",
                UseShellExecute = false
            };

            // Process.Start may return null. The handle is released without waiting for schtasks
            // to finish or checking its exit code.
            Process.Start(create)?.Dispose();
        }
    }
}
