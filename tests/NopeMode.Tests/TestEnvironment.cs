using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using NopeMode.Common.Hosted.Base;
using NopeMode.Server;
using NopeMode.Services;

// The tests share one app-data folder, one server and the console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NopeMode.Tests;

/// <summary>
/// The tests keep their app data in a folder of their own and find the stand-in server, started on
/// first use, on a free loopback port; it serves UpdatePackage as the update.
/// </summary>
public static class TestEnvironment
{
    private static readonly Lazy<Task> Server = new(() =>
        ServerApp.Build(["--urls", Environment.GetEnvironmentVariable("NOPEMODE_SERVER_URL")!]).StartAsync());

    public static string UpdatePackage { get; private set; } = null!;

    [ModuleInitializer]
    internal static void Initialize()
    {
        var folder = Directory.CreateTempSubdirectory("nopemode-tests").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        UpdatePackage = Path.Combine(folder, "package.apk");
        Environment.SetEnvironmentVariable("UPDATE_PACKAGE", UpdatePackage);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Environment.SetEnvironmentVariable("NOPEMODE_SERVER_URL", $"http://127.0.0.1:{port}");
    }

    public static Task StartServer() => Server.Value;

    /// <summary>What the action writes to the console.</summary>
    public static async Task<string> Console(Func<Task> action)
    {
        var original = System.Console.Out;
        var writer = new StringWriter();
        System.Console.SetOut(writer);
        try
        {
            await action();
        }
        finally
        {
            System.Console.SetOut(original);
        }

        return writer.ToString();
    }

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

/// <summary>Components rendered with the services of MauiProgram.CreateMauiApp(), as the app runs them.</summary>
public abstract class AppTest : IDisposable
{
    /// <summary>Each app starts signed out.</summary>
    protected AppTest()
    {
        File.Delete(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "auth.json"));
        App = MauiProgram.CreateMauiApp().Services;
        Context.Services.AddFallbackServiceProvider(App);
        // In place of bUnit's placeholders for authorization.
        Context.Services.AddSingleton(Get<AuthenticationStateProvider>());
        Context.Services.AddSingleton(Get<IAuthorizationService>());
        Context.Services.AddSingleton(Get<IAuthorizationPolicyProvider>());
        // bUnit's own provider would answer an empty list.
        Context.Services.AddSingleton(Get<IEnumerable<HostedService>>());
        Context.JSInterop.Mode = JSRuntimeMode.Loose;
    }

    protected BunitContext Context { get; } = new();
    protected IServiceProvider App { get; }
    protected T Get<T>() where T : notnull => App.GetRequiredService<T>();
    protected string Url => Context.Services.GetRequiredService<NavigationManager>().Uri;

    protected async Task<string> SignIn(string? email = null, string deviceName = "phone")
    {
        email ??= await Device.NewAccount();
        var (_, response) = await Get<AuthService>().TryLoginOrGetSelectionAsync(email, "pw", deviceName, false);
        Assert.NotNull(response);
        await TestEnvironment.Until(() => Get<HubConnectionService>().IsConnected);
        // Not left to the refresh that the connect starts, so no cached config from another test stays.
        await Get<UserConfigService>().Refresh();
        return email;
    }

    public void Dispose() => Context.Dispose();
}

public static class Markup
{
    public static AngleSharp.Dom.IElement Button<T>(this IRenderedComponent<T> cut, string text) where T : IComponent =>
        cut.FindAll("button").First(b => b.TextContent.Trim() == text);

    public static void Type(this AngleSharp.Dom.IElement input, string value) => input.Input(new ChangeEventArgs { Value = value });
}
