// Stand-in for Awesome.Iiko.ViewSession, a library that hooks the host's screens: it only opens
// and closes the session.
namespace Awesome.Iiko.ViewSession
{
    public static class ViewSession
    {
        public static bool IsOpen { get; private set; }

        public static void Initialize()
        {
            IsOpen = true;
        }

        public static void Shutdown()
        {
            IsOpen = false;
        }
    }
}
