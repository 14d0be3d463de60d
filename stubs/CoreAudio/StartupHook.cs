// Stand-in for Windows Core Audio: lets a run of the service (which does not reference this assembly) load it. Start
// the service with DOTNET_STARTUP_HOOKS=<path of CoreAudio.dll>; AudioEndpoint then finds CoreAudio.MMDeviceEnumerator
// by name. (A startup hook is a class named StartupHook in no namespace.)
internal static class StartupHook
{
    public static void Initialize()
    {
    }
}
