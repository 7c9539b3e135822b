// Stand-in for the Oculus Platform SDK's Core: Initialize only records the app id (no platform service is contacted).
// Stand-in additions: AppId (null until Initialize) and IsInitialized.
namespace Oculus.Platform
{
    public static class Core
    {
        public static string AppId { get; private set; }

        public static bool IsInitialized { get { return AppId != null; } }

        public static void Initialize(string appId)
        {
            AppId = appId ?? "";
        }
    }
}
