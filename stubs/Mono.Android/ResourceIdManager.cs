// Stand-in for the Android runtime (Mono.Android): only what the Android head's resource designer calls.
namespace Android.Runtime;

public static class ResourceIdManager
{
    // Plain stand-in: there are no library resource ids to update here.
    public static void UpdateIdValues()
    {
    }
}
