/*
 * Holds a single Stop flag, true unless set otherwise.
 */
namespace VelsaBex.API
{
    public class StopServer
    {
        public bool Stop { get; set; } = true;

    }
}
