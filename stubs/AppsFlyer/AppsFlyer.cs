// Stand-in for the AppsFlyer attribution SDK: keeps the key and app id it got and whether tracking started.
public static class AppsFlyer
{
    public static string devKey;
    public static string appId;
    public static bool started;

    public static void initSDK(string devKey, string appId)
    {
        AppsFlyer.devKey = devKey;
        AppsFlyer.appId = appId;
    }

    public static void startSDK()
    {
        started = true;
    }
}
