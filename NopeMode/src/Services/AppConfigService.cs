namespace NopeMode.Services;

public class AppConfigService
{
    /// <summary>
    /// The server's address: NOPEMODE_SERVER_URL when set, else the local server.
    /// </summary>
    public string BaseUrl { get; } = Environment.GetEnvironmentVariable("NOPEMODE_SERVER_URL") ?? "http://localhost:5080";

    public bool IsRunningOnEmulator() => DeviceInfo.DeviceType == DeviceType.Virtual;
}
