namespace VelsaBex.API
{
    public class AutoDeskProcessTerminate
    {
        public int ProcessId { get; set; } // System ID for AutoDesk Process
        public string ProcessName { get; set; } = ""; // Name of AutoDesk Process
        /// <summary>
        /// Used as a filter on which processes are terminated.
        /// </summary>
        public string Status { get; set; } = ""; // Status of Autodesk process. Query use as filter for the presses that need to be terminated manually
        public AutoDeskProcessTerminate()
        {

        }
    }
}
