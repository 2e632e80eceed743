namespace VelsaBex.API
{
    public class AutoDeskProcessStart
    {
        /// <summary>
        /// Bound from the start request body.
        /// </summary>
        public int SessionCount { get; set; } // Number of session wanted to run
        public AutoDeskProcessStart()
        {

        }
    }

}
