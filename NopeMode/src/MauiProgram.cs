/*
 * Registers the app's services as singletons, builds the app, and calls EnsureStarted on the
 * ServiceHost resolved from the built provider before the app is returned. The three hosted
 * services go through AddRootHostedService, so one instance of each answers for its own type, for
 * HostedService and for IRootHostedService.
 */
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using NopeMode.Common.Hosted.Base;
using NopeMode.Services;

namespace NopeMode;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();

        builder.Services.AddMauiBlazorWebView();
        builder.Services.AddAuthorizationCore();

        builder.Services.AddSingleton<CacheService>();
        builder.Services.AddSingleton<AppConfigService>();
        builder.Services.AddSingleton<RemotingClientService>();
        builder.Services.AddSingleton<AuthService>();
        builder.Services.AddSingleton<AuthenticationStateProvider, AppAuthenticationStateProvider>();
        builder.Services.AddSingleton<ILockService, LockService>();
        builder.Services.AddSingleton<IUpdateService, UpdateService>();
        builder.Services.AddSingleton<ServiceHost>();
        AddRootHostedService<HubConnectionService>(builder.Services);
        AddRootHostedService<UserConfigService>(builder.Services);
        AddRootHostedService<ScheduleCheckService>(builder.Services);

        var app = builder.Build();
        // This resolve has to come after Build, because only the built provider can create
        // services.
        app.Services.GetRequiredService<ServiceHost>().EnsureStarted();
        return app;
    }

    /// <summary>
    /// One instance under its own type, as HostedService (the debug card lists those) and as
    /// IRootHostedService (ServiceHost starts those, in this order).
    /// </summary>
    private static void AddRootHostedService<T>(IServiceCollection services) where T : HostedService, IRootHostedService
    {
        services.AddSingleton<T>();
        // Each factory resolves T rather than building a new one, so T, HostedService and
        // IRootHostedService give the same instance; AddSingleton<HostedService, T> would create a
        // second, separate object.
        services.AddSingleton<HostedService>(x => x.GetRequiredService<T>());
        services.AddSingleton<IRootHostedService>(x => x.GetRequiredService<T>());
    }
}
