// Stand-in for the app's server, with everything kept in memory: the auth API, the remoting hub
// and the update files that the app's services call.
using System.Security.Cryptography;
using NopeMode.Shared;
using NopeMode.Shared.Services;

namespace NopeMode.Server;

public static class ServerApp
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://localhost:5080");
        }

        builder.Services.AddSignalR();
        builder.Services.AddSingleton<Store>();

        var app = builder.Build();
        var store = app.Services.GetRequiredService<Store>();

        app.UseWebSockets();
        // The hub takes the session token as a bearer header or, on the socket, as access_token.
        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/hubs/remoting"))
            {
                var session = store.FindSession(BearerToken(context) ?? context.Request.Query["access_token"]);
                if (session is null)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }

                context.Items[nameof(Session)] = session;
            }

            await next();
        });

        app.MapPost("/api/auth/register", (RegisterRequest request) =>
            store.Register(request.Email, request.Password, request.AdminCode) ? Results.Ok() : Results.Conflict());

        app.MapPost("/api/auth/login", async (LoginRequest request) =>
        {
            var user = store.FindUser(request.Email, request.Password);
            if (user is null)
            {
                return Results.Unauthorized();
            }

            var sameDevice = store.SessionsOf(user).Where(s => s.DeviceName == request.DeviceName).ToList();
            if (sameDevice.Count > 0 && !request.LogoutOtherDevices)
            {
                return Results.Conflict();
            }

            foreach (var session in sameDevice)
            {
                await store.EndSession(session);
            }

            return Results.Ok(new LoginResponse { Token = store.StartSession(user, request.DeviceName).Token });
        });

        app.MapPost("/api/auth/logout", async (HttpContext context) =>
        {
            var session = store.FindSession(BearerToken(context));
            if (session is null)
            {
                return Results.Unauthorized();
            }

            await store.EndSession(session);
            return Results.Ok();
        });

        // The update is the file named by the setting UPDATE_PACKAGE, while it is there.
        string? Package() => app.Configuration["UPDATE_PACKAGE"] is { Length: > 0 } path && File.Exists(path) ? Path.GetFullPath(path) : null;

        app.MapGet("/api/update/manifest", async () =>
        {
            var path = Package();
            if (path is null)
            {
                return Results.NotFound();
            }

            var bytes = await File.ReadAllBytesAsync(path);
            return Results.Ok(new UpdateManifest(
                File.GetLastWriteTimeUtc(path).ToString("yyyy-MM-dd HH:mm:ss"),
                Convert.ToBase64String(SHA256.HashData(bytes)),
                bytes.LongLength));
        });

        app.MapGet("/api/update/apk", () =>
            Package() is { } path ? Results.File(path, "application/vnd.android.package-archive") : Results.NotFound());

        app.MapHub<RemotingHub>("/hubs/remoting");
        return app;
    }

    private static string? BearerToken(HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.Ordinal) ? header["Bearer ".Length..] : null;
    }
}
