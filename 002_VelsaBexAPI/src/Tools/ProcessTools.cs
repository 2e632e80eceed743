/*
 * Gathers, starts, stops and files the processes named "Revit" and "acad" that the API manages. A
 * scan reads each process's start time, samples its CPU through a Windows performance counter, and
 * derives a status and a project name from its main window title. The finished list becomes the
 * static snapshot that the next scan uses to carry dark time forward per process id, and
 * _ProcessLock guards that hand-over. Launching runs the configured executable with a delay after
 * each session, and killing builds a stopped record before each kill. Folder helpers map a process
 * to its In-Process queue folder and toggle write-deny rules on it. Failures on single processes
 * are logged through the shared static logger, and that process is skipped.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;


namespace VelsaBex.API.Tools
{
    public class ProcessTools
    {
        public ProcessTools() {}

        /// <summary>
        /// Title marker that IsDefaultProject treats as Revit's default document; it is matched
        /// case-insensitively.
        /// </summary>
        private const String nameDefaultProjectRevit = "[Home]";

        /// <summary>
        /// Result of the previous scan, read and replaced only under _ProcessLock. It stays null
        /// until the first scan finishes, so that first scan assigns no DarkTime at all.
        /// </summary>
        public static List<AutoDeskProcess>? tmpAutoDeskProcesses;
        private static readonly object _ProcessLock = new object();

        /// <summary>
        /// Runs a full scan into a fresh list. Like GetAutoDeskProcesses, it also replaces the
        /// static snapshot as a side effect.
        /// </summary>
        public static List<AutoDeskProcess> SaveAutoDeskProcesses()
        {
            var autoDeskProcesses = new List<AutoDeskProcess>();
            LoopThroughAutoDeskProcesses(autoDeskProcesses);
            return autoDeskProcesses;
        }

        public static List<AutoDeskProcess> GetAutoDeskProcesses()
        {
            List<AutoDeskProcess> autoDeskProcesses = new List<AutoDeskProcess>();
            LoopThroughAutoDeskProcesses(autoDeskProcesses);
            return autoDeskProcesses;
        }

        /// <summary>
        /// Compares lower-cased text, so "processing" matches "Processing". The status argument and
        /// every process's Status must be non-null.
        /// </summary>
        public static List<AutoDeskProcess> GetAutoDeskProcessesByStatus(string status, List<AutoDeskProcess> autoDeskProcesses)
        {
            return autoDeskProcesses.Where(p => p.Status.ToLower() == status.ToLower()).ToList();
        }

        /// <summary>
        /// The CPUIterations setting gives the sample count, which falls back to 4 when the setting
        /// is missing or not an integer. Readings are 250 ms apart, so the default blocks about one
        /// second per process. A count of 0 leaves the list empty and Average throws
        /// InvalidOperationException, so the count must be positive. "% Processor Time" is relative
        /// to one core, so a busy multi-threaded process can read above 100.
        /// </summary>
        public static double GetAverageCpuUsage(PerformanceCounter myAppCpu)
        {
            var loop = 0;
            int max;

            if (!Int32.TryParse(Constants.GetAppSetting("CPUIterations", ""), out max))
            {
                max = 4;
            }

            var cpu = new List<double>(); //CPU Value is inaccurate and needs to be averaged.
            myAppCpu.NextValue(); // the first value of a new counter is always 0

            while (true)
            {
                if (loop == max)
                {
                    break;
                }

                Thread.Sleep(250);
                var nextValue = myAppCpu.NextValue();
                loop++;
                cpu.Add(nextValue);
            }

            return cpu.Average();
        }

        // Sessions of one program share its name, so the counter instance is found by process id:
        // "Revit", "Revit#1", ... by their "ID Process" counter on Windows, "<id>/Revit.exe" under Mono.
        public static string GetCounterInstanceName(Process process)
        {
            // The Mono form is tested first. Names that do not start with the process name are
            // skipped before any counter is opened. The bare process name is the fallback when
            // nothing matches, such as after the process has exited.
            foreach (var instance in new PerformanceCounterCategory("Process").GetInstanceNames())
            {
                if (instance.StartsWith(process.Id + "/")) return instance;
                if (!instance.StartsWith(process.ProcessName)) continue;
                using (var idProcess = new PerformanceCounter("Process", "ID Process", instance, true))
                {
                    if (idProcess.RawValue == process.Id) return instance;
                }
            }
            return process.ProcessName;
        }

        /// <summary>
        /// Scans every Revit and AutoCAD process once, and CPU sampling makes this slow: with four
        /// samples, three processes take about three seconds. A process that fails any step, such
        /// as exiting mid-scan or hitting a non-numeric RefreshInterval, is logged and left out of
        /// the result. The snapshot is replaced only after all processes are read, so DarkTime
        /// lookups within a scan see the previous scan's list.
        /// </summary>
        public static void LoopThroughAutoDeskProcesses(List<AutoDeskProcess> autoDeskProcesses)
        {
            var revitProcesses = Process.GetProcessesByName("Revit");
            var autoCADprocesses = Process.GetProcessesByName("acad");
            var processes = revitProcesses.Concat(autoCADprocesses).ToArray();
            foreach (var process in processes)
            {
                try
                {
                    var uptime = DateTime.Now.Subtract(process.StartTime);
                    double cpu;

                    using (var myAppCpu = new PerformanceCounter("Process", "% Processor Time", GetCounterInstanceName(process), true))
                    {
                        cpu = GetAverageCpuUsage(myAppCpu);
                    }

                    var autoDeskProcess = new AutoDeskProcess
                    {
                        ProcessName = GetProcessNameAndVersion(process),
                        ProcessId = process.Id,
                        MainWindowTitle = GetProject(process),
                        CpuUsage = cpu,
                        Status = GetProcessStatus(process),
                        TimeRunning = GetTimeRunning(uptime)
                    };

                    // DarkTime comes from the record with the same process id in the previous
                    // snapshot when there is one. A process that is new since then is passed
                    // itself as the previous record.
                    lock (_ProcessLock)
                    {
                        if (tmpAutoDeskProcesses != null)
                        {
                            var existingProcess = tmpAutoDeskProcesses.Where(p => p.ProcessId == autoDeskProcess.ProcessId)
                                                                      .ToList();

                            if(existingProcess.Count > 0)
                            {
                                autoDeskProcess.DarkTime = autoDeskProcess.IncrementDarkTime(Int32.Parse(Constants.RefreshInterval), existingProcess.First());
                            }
                            else
                            {
                                autoDeskProcess.DarkTime = autoDeskProcess.IncrementDarkTime(Int32.Parse(Constants.RefreshInterval), autoDeskProcess);
                            }
                        }
                    }

                    autoDeskProcesses.Add(autoDeskProcess);
                }
                catch (Exception ex)
                {
                    appLogger.LogError(ex.Message);
                    Console.WriteLine("Error: " + ex.Message);
                }
            }

            // Dispose all process handles now that we have read what we need
            foreach (var process in processes)
            {
                process.Dispose();
            }

            lock (_ProcessLock)
            {
                // The new snapshot is a copy of the list, so later edits to the caller's list
                // leave it unchanged, though both hold the same AutoDeskProcess objects. Clear
                // empties the old list object for anyone still holding it.
                if (tmpAutoDeskProcesses != null) tmpAutoDeskProcesses.Clear();    
                tmpAutoDeskProcesses = new List<AutoDeskProcess>(autoDeskProcesses);
            }
        }

        /// <summary>
        /// Checks run in order. Not responding wins. Then a default document means waiting. Then a
        /// project absent from StartUpArg means processing. Example: with StartUpArg
        /// "C:\Jobs\Base.rvt", project "Base" stays waiting and "Lot12" becomes processing. An
        /// empty project is contained in any StartUpArg, and a null StartUpArg skips the check, so
        /// both stay waiting.
        /// </summary>
        public static string GetProcessStatus(Process process)
        {
            var status = "";

            if (process.Responding)
            {
                status = AutoDeskProcess.STATUS_WAITING;
            }
            else
            {
                status = AutoDeskProcess.STATUS_NOT_RESPONDING;
                return status;
            }

            var project = GetProject(process) ?? "";

            if (IsDefaultProject(process))
            {
                status = AutoDeskProcess.STATUS_WAITING;
                return status;
            }

            // If the start-up argument does not contain the current project, the session is processing a job.
            if (Constants.StartUpArg != null && !Constants.StartUpArg.Contains(project))
            {
                status = AutoDeskProcess.STATUS_PROCESSING;
            }

            return status;
        }

        /// <summary>
        /// Each record is built before Kill, while StartTime and the main module can still be read.
        /// A process that cannot be read or killed is logged as a warning and left out, so the
        /// result lists only processes killed here.
        /// </summary>
        public static List<AutoDeskProcess> KillProcess(List<Process> processesToKill)
        {
            var autoDeskProcesses = new List<AutoDeskProcess>();

            foreach (var process in processesToKill)
            {
                try
                {
                    var uptime = DateTime.Now.Subtract(process.StartTime);

                    var autoDeskProcess = new AutoDeskProcess()
                    {
                        ProcessName = GetProcessNameAndVersion(process),
                        ProcessId = process.Id,
                        CpuUsage = 0,
                        Status = AutoDeskProcess.STATUS_STOPPED,
                        TimeRunning = GetTimeRunning(uptime)
                    };

                    process.Kill();
                    autoDeskProcesses.Add(autoDeskProcess);
                }
                catch (Exception ex)
                {
                    appLogger.LogWarning("KillProcess: failed to kill process — " + ex.Message);
                }
            }

            return autoDeskProcesses;
        }

        /// <summary>
        /// The 1 to 3 range repeats the controller's check, so direct callers are held to it too.
        /// For Revit, a helper executable from the application folder is launched hidden first; if
        /// it fails, the error is logged and sessions still start.
        /// </summary>
        public static void StartProcesess(int sessionCount)
        {
            if (sessionCount <= 0 || sessionCount > 3) throw new ArgumentException("sessionCount must be between 1 and 3.");

            if (Constants.ExecFile.Contains("Revit"))
            {
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "FileOpenedByAnotherUserAutomation.exe";
                    startInfo.UseShellExecute = true;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    Process.Start(startInfo)?.Dispose();
                }
                catch (Exception ex)
                {
                    appLogger.LogError(ex.Message);
                    Console.WriteLine("Error: " + ex.Message);
                }
            }

            var counter = 1;

            // Each pass starts one session and then sleeps StartupTime seconds, so three sessions
            // at "60" block the caller for about three minutes. An ExecFile naming neither AutoCAD
            // nor Revit starts nothing. A failing session is logged and the loop goes on.
            while (counter <= sessionCount)
            {
                try
                {
                    using Process process = new Process();
                    ProcessStartInfo startInfo = new ProcessStartInfo();

                    if (Constants.ExecFile.Contains("AutoCAD"))
                    {
                        startInfo.WindowStyle = ProcessWindowStyle.Maximized;
                        startInfo.UseShellExecute = false;
                        startInfo.CreateNoWindow = false;

                        var workingDirectory = "";
                        // AutoCAD gets an empty quoted drawing path, and through /b the
                        // LotSpecServer.scr script from the application folder.
                        ProcessStartInfo start = new ProcessStartInfo(Constants.ExecFile, "\"" + workingDirectory + "\" /b \"" + AppDomain.CurrentDomain.BaseDirectory + "LotSpecServer.scr\"");
                        Process.Start(start)?.Dispose();

                        // A non-numeric StartupTime throws here, after the launch. The error is
                        // logged and the next session starts without waiting.
                        Thread.Sleep(Int32.Parse(Constants.StartupTime) * 1000);
                    }
                    else if (Constants.ExecFile.Contains("Revit"))
                    {
                        startInfo.WindowStyle = ProcessWindowStyle.Normal;
                        startInfo.UseShellExecute = true;
                        startInfo.Arguments = "\"" + Constants.StartUpArg + "\"";
                        startInfo.FileName = Constants.ExecFile;
                        process.StartInfo = startInfo;
                        process.Start();

                        Thread.Sleep(Int32.Parse(Constants.StartupTime) * 1000);
                    }
                }
                catch (Exception ex)
                {
                    appLogger.LogError(ex.Message);
                    Console.WriteLine("Error: " + ex.Message);
                }

                counter++;
            }
        }

        /// <summary>
        /// Lists only Revit and AutoCAD processes started less than a minute ago. CpuUsage is left
        /// at 0 rather than sampled, and the snapshot is not touched. Processes whose start time
        /// cannot be read are logged and dropped. Handles outside the window are disposed at once,
        /// and the rest after their records are built.
        /// </summary>
        public static List<AutoDeskProcess> GetNewProcesses()
        {
            var Processes = new List<AutoDeskProcess>();
            var autoDeskProcesses = Process.GetProcessesByName("Revit");
            var autoCADprocesses = Process.GetProcessesByName("acad");
            var concatProcesses = autoDeskProcesses.Concat(autoCADprocesses).ToArray();
            var filteredProcesses = concatProcesses.Where(s =>
            {
                try
                {
                    var uptime = DateTime.Now.Subtract(s.StartTime);
                    return uptime.TotalMinutes < 1;
                }
                catch (Exception ex)
                {
                    appLogger.LogInformation("GetNewProcesses: could not read StartTime for process '" + s.ProcessName + "' — " + ex.Message);
                    return false;
                }
            }).ToArray();

            foreach (var process in concatProcesses.Except(filteredProcesses))
                process.Dispose();

            foreach (var process in filteredProcesses)
            {
                TimeSpan uptime;
                try
                {
                    // Start time is read again because time has passed since the filter. A process
                    // that crosses the one-minute mark in between is skipped by the check below.
                    uptime = DateTime.Now.Subtract(process.StartTime);
                }
                catch (Exception ex)
                {
                    appLogger.LogInformation($"GetNewProcesses: could not read StartTime for process '{process.ProcessName}' (PID {process.Id}) — {ex.Message}");
                    continue;
                }
                if (uptime.TotalMinutes < 1)
                {
                    var autoDeskProcess = new AutoDeskProcess()
                    {
                        ProcessName = GetProcessNameAndVersion(process),
                        ProcessId = process.Id,
                        CpuUsage = 0,
                        Status = GetProcessStatus(process),
                        TimeRunning = GetTimeRunning(uptime)
                    };

                    Processes.Add(autoDeskProcess);
                }
            }

            foreach (var p in filteredProcesses) p.Dispose();
            return Processes;
        }

        /// <summary>
        /// Returns "" for an empty title, a title with "[]", or a default document. For Revit it
        /// takes the text after "- [" up to the next " -" and cuts it at ".rvt", so "Autodesk Revit
        /// - [Lot12.rvt - Floor Plan: Level 1]" gives "Lot12". A name found in StartUpArg is reset
        /// to "". An unparsed title also ends as "", because "" is contained in any string.
        /// </summary>
        public static string GetProject(Process process)
        {
            string project = "";
            string mainWindowTitle;
            try { mainWindowTitle = process.MainWindowTitle ?? ""; }
            catch (Exception ex) { appLogger.LogInformation($"GetProject: could not read MainWindowTitle for process '{process.ProcessName}' (PID {process.Id}) — {ex.Message}"); return ""; }
            // if string is empty or contains [] then return "" because its the default document
            if (mainWindowTitle == "" || mainWindowTitle.Contains("[]") || IsDefaultProject(process))
                return "";

            if (process.ProcessName.ToLower().Contains("revit"))
            {
                int nameLowerBound = mainWindowTitle.IndexOf("- [") + 3;
                int nameUpperBound = mainWindowTitle.IndexOf(" -", nameLowerBound);
                if (nameLowerBound > 2 && nameUpperBound > nameLowerBound)
                {
                    project = mainWindowTitle.Substring(nameLowerBound, nameUpperBound - nameLowerBound);
                }

                int index = project.IndexOf(".rvt");
                if (index > 0)
                {
                    project = project.Substring(0, index);
                }

                // if current projects matches the startuparg then project = ""                
                if (Constants.StartUpArg.Contains(project))
                {
                    project = "";
                    return project;
                }
            }

            if (process.ProcessName.ToLower().Contains("acad"))
            {
                // Takes the text after the first "[" (or the whole title when there is none)
                // through ".dwg": "AutoCAD - [C:\Jobs\Lot12.dwg]" gives "C:\Jobs\Lot12.dwg", and a
                // title without ".dwg" gives "". Any digit anywhere in a name containing "Drawing"
                // empties it, so "Drawing1.dwg" and "C:\Jobs2\Drawing.dwg" both give "".
                project = mainWindowTitle.Substring(mainWindowTitle.IndexOf("[") + 1);
                project = project.IndexOf(".dwg") < 0 ? "" : project.Substring(0, project.IndexOf(".dwg") + 4);
                if (project.Contains("Drawing"))
                {
                    // if a drawing file contains numbers e.g Drawing1.dwg then its a new file and not open.
                    bool containsNumber = Regex.IsMatch(project, @"\d",
                                        RegexOptions.None,
                                        TimeSpan.FromSeconds(2));
                    if (containsNumber)
                    {
                        project = "";
                        return project;
                    }
                }
            }

            return project;
        }

        /// <summary>
        /// Gives the name, a space and the file version. A null version leaves a trailing space,
        /// and an unreadable main module gives the bare name.
        /// </summary>
        public static string GetProcessNameAndVersion(Process process)
        {
            try
            {
                var fileVersion = process.MainModule?.FileVersionInfo?.FileVersion ?? "";
                return process.ProcessName + " " + fileVersion;
            }
            catch (Exception ex)
            {
                appLogger.LogInformation($"GetProcessNameAndVersion: could not read MainModule for process '{process.ProcessName}' (PID {process.Id}) — {ex.Message}");
                return process.ProcessName;
            }
        }

        /// <summary>
        /// Rounds to whole seconds, because 10^(9-2) = 10,000,000 ticks of 100 ns each is one
        /// second: 1:02:03.6 becomes 1:02:04. Math.Round rounds halves to even, so 2.5 s becomes 2
        /// s.
        /// </summary>
        public static TimeSpan GetTimeRunning(TimeSpan ts)
        {
            int decimals = 2;
            var roundTo = (int)Math.Pow(10, 9 - decimals);
            var rounded = new TimeSpan((long)Math.Round(1.0 * ts.Ticks / roundTo) * roundTo);
            return rounded;
        }

        /// <summary>
        /// True when any status equals either solving status; false for an empty list.
        /// </summary>
        public static bool VerifySolving(List<AutoDeskProcess> processes)
        {
            foreach (var process in processes)
            {
                if (process.Status == AutoDeskProcess.STATUS_SOLVING_LOTJOB || process.Status == AutoDeskProcess.STATUS_SOLVING_OPTSET)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds QueueName\In-Process\ServerName(Revit-PID) for names containing "Revit"
        /// (case-sensitive), and uses (acad-PID) for all others. QueueName "Q:\Queue", ServerName
        /// "SRV1" and PID 4120 give "Q:\Queue\In-Process\SRV1(Revit-4120)".
        /// </summary>
        public static string GetDispatchFolderPath(AutoDeskProcess process)
        {
            var folderPath = Constants.QueueName + @"\In-Process\" + Constants.ServerName;
            if (process.ProcessName.Contains("Revit"))
            {
                folderPath = folderPath + "(Revit-" + process.ProcessId.ToString() + ")";
            }
            else
            {
                folderPath = folderPath + "(acad-" + process.ProcessId.ToString() + ")";
            }

            return folderPath;
        }

        // Finds the first folder under the In-Process directory whose name ends with
        // the "(Revit-PID)" or "(acad-PID)" suffix of the given process.
        // Returns the full path of the first match, or null if none exists.
        public static string? FindInProcessFolder(AutoDeskProcess process)
        {
            // Unlike GetDispatchFolderPath, this ignores the server-name part, so any folder with
            // the same PID suffix matches. A missing directory or an enumeration error gives null.
            var inProcessDir = System.IO.Path.Combine(Constants.QueueName, "In-Process");
            if (!System.IO.Directory.Exists(inProcessDir)) return null;

            var pidSuffix = process.ProcessName.Contains("Revit")
                ? $"(Revit-{process.ProcessId})"
                : $"(acad-{process.ProcessId})";

            try
            {
                return System.IO.Directory.EnumerateDirectories(inProcessDir)
                    .FirstOrDefault(d =>
                        System.IO.Path.GetFileName(d)
                            .EndsWith(pidSuffix, System.StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                appLogger.LogError($"FindInProcessFolder: error enumerating '{inProcessDir}' — {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Both deny-Write rules apply to the folder and inherit to its subfolders, not to files.
        /// Stopping adds them for the account this process runs as and for Administrators; for
        /// AutoCAD it also protects the ACL and drops inherited rules, so only explicit ones
        /// remain. Running removes the two rules and, for AutoCAD, turns inheritance back on.
        /// Nothing changes on disk until SetAccessControl at the end.
        /// </summary>
        public static void SetAccessControl(string folderPath, bool isRunning, bool isAcadProcess)
        {
            var folderInfo = new DirectoryInfo(folderPath);

            // Get the current access control for the folder
            var access = folderInfo.GetAccessControl();

            var windowsIdentity = WindowsIdentity.GetCurrent();

            // Modify the access control rules
            var fileSystemAccessRule = new FileSystemAccessRule(
                windowsIdentity.Name,
                FileSystemRights.Write,
                InheritanceFlags.ContainerInherit,
                PropagationFlags.None,
                AccessControlType.Deny
            );

            var administrators = "Administrators";
            var fileSystemAccessRuleAdministrators = new FileSystemAccessRule(
                administrators,
                FileSystemRights.Write,
                InheritanceFlags.ContainerInherit,
                PropagationFlags.None,
                AccessControlType.Deny
            );

            if (isRunning)
            {
                if (isAcadProcess)
                    access.SetAccessRuleProtection(false, true);
                access.RemoveAccessRule(fileSystemAccessRule);
                access.RemoveAccessRule(fileSystemAccessRuleAdministrators);
            }
            else
            {
                if (isAcadProcess)
                    access.SetAccessRuleProtection(true, false);
                access.AddAccessRule(fileSystemAccessRule);
                access.AddAccessRule(fileSystemAccessRuleAdministrators);
            }

            // Apply the modified access control back to the folder
            folderInfo.SetAccessControl(access);
        }

        /// <summary>
        /// A process is picked when any one of name, id or status matches, not all three. Names are
        /// compared with their version suffix, so product.ProcessName must be the full "name
        /// version" text. A filter with status "Waiting" and an unmatched name and id selects every
        /// waiting process. The filter's name and status must be non-null.
        /// </summary>
        public static List<AutoDeskProcess> FilterProcessesToKill(List<AutoDeskProcess> autoDeskProcesses, AutoDeskProcessTerminate product)
        {
            var autoDeskProcessToKill = new List<AutoDeskProcess>();

            foreach (var adProcess in autoDeskProcesses)
            {
                if (adProcess.ProcessName.ToLower() == product.ProcessName.ToLower() || adProcess.ProcessId == product.ProcessId || adProcess.Status.ToLower() == product.Status.ToLower())
                {
                    autoDeskProcessToKill.Add(adProcess);
                }
            }
            return autoDeskProcessToKill;
        }

        /// <summary>
        /// An empty title is never a default document. Revit counts when the title contains
        /// "[Home]" in any case. AutoCAD counts when the title contains a bracketed name such as
        /// "[Drawing3.dwg]".
        /// </summary>
        public static bool IsDefaultProject(Process process)
        {
            // in case of an excpetion in ToLower()
            if (string.IsNullOrEmpty(process.MainWindowTitle))
                return false;

            var drawingPattern = @"\[Drawing\d+\.dwg\]";
            if ((process.ProcessName.ToLower().Contains("revit")) && process.MainWindowTitle.IndexOf(nameDefaultProjectRevit, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (process.ProcessName.ToLower().Contains("acad") && Regex.IsMatch(process.MainWindowTitle, drawingPattern, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(2)))
                return true;

            return false;
        }

        public static AppSettings appSettings = new AppSettings();
        /// <summary>
        /// Shared by every static method here, and each catch block logs through it.
        /// </summary>
        public static AppLogger appLogger = new AppLogger();
    }
}
