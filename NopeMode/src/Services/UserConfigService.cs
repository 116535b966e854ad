using NopeMode.Common.Hosted.Base;
using NopeMode.Shared;
using NopeMode.Shared.Services;
using System.Text.Json;

namespace NopeMode.Services;

/// <summary>
/// Service managing local user configuration, caching it, and syncing with the server.
/// Also handles Edit Mode control by tracking the expiration time.
/// </summary>
public class UserConfigService : HostedService, IRootHostedService, IDisposable
{
    private const string ConfigFileName = "config.json";
    private readonly CacheService _cacheService;
    private readonly HubConnectionService _hubService;
    private readonly RemotingClientService _remotingClientService;
    private readonly AuthService _authService;

    /// <summary>
    /// Expiration time of the current edit session, or null if not in edit mode.
    /// </summary>
    public DateTime? EditingUntil { get; private set; }

    /// <summary>
    /// True if in edit mode AND the expiration time has not passed.
    /// </summary>
    public bool IsEditing => EditingUntil is { } t && t > DateTime.UtcNow;

    /// <summary>
    /// Active config - what the rest of the app sees.
    /// </summary>
    public UserConfig ActiveConfig { get; private set; }

    /// <summary>
    /// A draft copy of the config used while editing.
    /// </summary>
    public UserConfig Draft { get; private set; } = new();

    /// <summary>
    /// The config that the rest of the app should use (Draft if editing, ActiveConfig otherwise).
    /// </summary>
    public UserConfig VisibleConfig => IsEditing ? Draft : ActiveConfig;

    /// <summary>
    /// Triggered when the active config is updated.
    /// </summary>
    public event Action? OnConfigUpdated;

    protected override TimeSpan TickInterval { get; } = TimeSpan.FromSeconds(15);

    public UserConfigService(
        CacheService cacheService,
        HubConnectionService hubService,
        RemotingClientService remotingClientService,
        AuthService authService)
    {
        _remotingClientService = remotingClientService;
        _hubService = hubService;
        _cacheService = cacheService;
        _authService = authService;

        // A missing cache file yields an empty config, so ActiveConfig is never null after
        // construction.
        ActiveConfig = cacheService.Load<UserConfig>(ConfigFileName) ?? new UserConfig();

        // Server pushes replace ActiveConfig directly, even while a Draft is being edited.
        _remotingClientService.OnConfigUpdated += ApplyReceivedConfig;
        _authService.OnLoggedOut += AuthServiceOnOnLoggedOut;
        // Each (re)connect fetches the latest config, so a newly signed-in device enforces it.
        _hubService.OnConnected += HubServiceOnConnected;
    }

    private void HubServiceOnConnected() => _ = Refresh();

    /// <summary>
    /// Logging out only ends the edit session locally; ActiveConfig and Draft are kept as they are.
    /// </summary>
    private void AuthServiceOnOnLoggedOut()
    {
        EditingUntil = null;
    }

    /// <summary>
    /// Fetches the current active config from the server and updates cache.
    /// </summary>
    public async Task<bool> Refresh()
    {
        var config = await _hubService.TryInvokeAsync<UserConfig>(x => x.GetLatestConfig());
        // A failed or empty call keeps ActiveConfig and its cache as they are, and reports false.
        if (config is null)
        {
            return false;
        }

        ActiveConfig = config;

        await _cacheService.SaveAsync(ConfigFileName, ActiveConfig);
        OnConfigUpdated?.Invoke();

        return true;
    }

    private void ApplyReceivedConfig(UserConfig newConfig)
    {
        ActiveConfig = newConfig;
        // The cache write is not awaited, so this stays synchronous for the event; a failed write
        // goes unobserved.
        _ = _cacheService.SaveAsync(ConfigFileName, ActiveConfig);
        OnConfigUpdated?.Invoke();
    }

    /// <summary>
    /// The 15-second tick does nothing, so an expired session is noticed only when IsEditing is
    /// next read.
    /// </summary>
    protected override Task OnTick(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    public async Task<EditModeEnterResult?> TryStartEditing(string? adminCode)
    {
        // A null response means the call itself failed, which the caller sees as null rather than
        // as a result value.
        var response = await _hubService.TryInvokeAsync<EditModeEnterResponse>(x => x.TryStartEditing(adminCode));
        if (response is null)
        {
            return null;
        }

        // A success whose expiration has already passed is returned as is, but edit mode is not
        // entered.
        if (response.Result is not EditModeEnterResult.Success || response.Expiration <= DateTime.UtcNow)
        {
            return response.Result;
        }

        EditingUntil = response.Expiration;
        // The Draft is a separate copy, so edits never touch ActiveConfig until the server accepts
        // them on save.
        Draft        = DeepClone(ActiveConfig); // Start with a clone of the active config
        OnConfigUpdated?.Invoke();

        return response.Result;
    }

    public async Task<bool> StopEditing(bool discard = false)
    {
        // Sending null tells the server to discard; otherwise the Draft is sent to be saved.
        var success = await _hubService.TryInvokeAsync<bool>(x => x.StopEditing(discard ? null : Draft));

        // Editing ends locally even when the server call fails, so the user is never stuck in edit
        // mode.
        EditingUntil = null; // Force editing off locally
        OnConfigUpdated?.Invoke();

        return success;
    }

    public void Dispose()
    {
        _remotingClientService.OnConfigUpdated -= ApplyReceivedConfig;
        _authService.OnLoggedOut -= AuthServiceOnOnLoggedOut;
        _hubService.OnConnected -= HubServiceOnConnected;
    }

    private static UserConfig DeepClone(UserConfig source)
    {
        // A JSON round trip makes the copy, so only members that System.Text.Json serializes carry
        // over.
        var json = JsonSerializer.Serialize(source);
        return JsonSerializer.Deserialize<UserConfig>(json) ?? new UserConfig();
    }
}
