// Stand-in for the app-status native plug-in (FBAppStatusPlugin): the Facebook app is not installed.
namespace FBAppStatusPlugin
{
    public static class FBAppStatus
    {
        public static bool isFBAppInstalled()
        {
            return false;
        }
    }
}
