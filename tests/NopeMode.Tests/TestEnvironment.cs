using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging.Abstractions;
using NopeMode.Server;
using NopeMode.Services;

namespace NopeMode.Tests;

/// <summary>
/// The tests keep their app data in a folder of their own and find the stand-in server, started on
/// first use, on a free loopback port.
/// </summary>
public static class TestEnvironment
{
    private static readonly Lazy<Task> Server = new(() => ServerApp.Build([]).StartAsync());

    [ModuleInitializer]
    internal static void Initialize()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("nopemode-tests").FullName);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Environment.SetEnvironmentVariable("NOPEMODE_SERVER_URL", $"http://127.0.0.1:{port}");
        Environment.SetEnvironmentVariable("ASPNETCORE_URLS", $"http://127.0.0.1:{port}");
    }

    public static Task StartServer() => Server.Value;

    public static async Task Until(Func<bool> condition)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(10); !condition(); await Task.Delay(20))
            Assert.True(DateTime.UtcNow < deadline, "timed out");
    }
}

/// <summary>One device: the app's services joined as MauiProgram joins them.</summary>
public sealed class Device
{
    public Device()
    {
        var cache = new CacheService();
        var config = new AppConfigService();
        Remoting = new RemotingClientService();
        Auth = new AuthService(cache, config, Remoting);
        Hub = new HubConnectionService(config, Remoting, Auth, NullLogger<HubConnectionService>.Instance);
        Config = new UserConfigService(cache, Hub, Remoting, Auth);
    }

    public RemotingClientService Remoting { get; }
    public AuthService Auth { get; }
    public HubConnectionService Hub { get; }
    public UserConfigService Config { get; }

    public static async Task<Device> SignedIn(string email, string deviceName)
    {
        var device = new Device();
        var (_, response) = await device.Auth.TryLoginOrGetSelectionAsync(email, "pw", deviceName, false);
        Assert.NotNull(response);
        await device.Hub.Start();
        await TestEnvironment.Until(() => device.Hub.IsConnected);
        return device;
    }

    public static async Task<string> NewAccount(string adminCode = "code")
    {
        await TestEnvironment.StartServer();
        var email = $"{Guid.NewGuid()}@test";
        Assert.True(await new Device().Auth.RegisterAsync(email, "pw", adminCode));
        return email;
    }
}
