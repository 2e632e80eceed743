/*
 * Holds a single Start flag, true unless set otherwise.
 */
namespace VelsaBex.API
{
    public class StartServer
    {
        public bool Start { get; set; } = true;
    }
}
