using System.Diagnostics;

namespace VelsaBex.API
{
    /// <summary>
    /// Status values are plain strings compared against the constants below, so any new status must
    /// use the same exact text.
    /// </summary>
    public class AutoDeskProcess
    {

        public const string STATUS_NOT_RESPONDING = "Not Responding";
        public const string STATUS_PROCESSING = "Processing";
        public const string STATUS_WAITING = "Waiting";
        public const string STATUS_STOPPED = "Stopped";
        public const string STATUS_SOLVING_OPTSET = "Solving Option Set";
        public const string STATUS_SOLVING_LOTJOB = "Solving Lot Job";


        public int ProcessId { get; set; } // System ID for AutoDesk Process
        public string ProcessName { get; set; } = ""; // Name of AutoDesk Process
        public TimeSpan TimeRunning { get; set; } = TimeSpan.Zero; // How long the process has been running
        public string MainWindowTitle { get; set; } = ""; // Name of AutoDesk File Session Opened
        public double CpuUsage { get; set; } // CPU usage of the process
        public TimeSpan DarkTime { get; set; } = TimeSpan.Zero; // Measuring how long a process has been not responding

        private string status = "";
        public string Status
        {
            // Status of Autodesk process (Not responding, proccessing, waiting)
            get
            {
                return status;
            }
            set
            {
                status = value;
                // IsNotResponding is kept in step with Status on every assignment; it is true only
                // for the exact "Not Responding" text.
                IsNotResponding = status == STATUS_NOT_RESPONDING;
            }
        }
        public bool IsNotResponding { get; set; } = false;

        public AutoDeskProcess()
        {

        }

        /// <summary>
        /// Dark time is computed so that we dont kill a node or job that is currently being sovled
        /// </summary>
        /// <param name="increment"></param>
        /// <param name="ap"></param>
        /// <returns></returns>
        public TimeSpan IncrementDarkTime(int increment, AutoDeskProcess ap)
        {
            if (IsNotResponding)
            {
                // Dark time builds on the previous snapshot's value: 30 s before plus an increment
                // of 10 gives 40 s. Any other status resets it to zero.
                DarkTime = ap.DarkTime + TimeSpan.FromSeconds(increment);
            }
            else
            {
                DarkTime = TimeSpan.Zero;
            }
            return DarkTime;
        }

    }
}
