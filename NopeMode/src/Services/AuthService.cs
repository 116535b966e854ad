/*
 * Keeps the signed-in session: it posts credentials to the server's auth endpoints, reads user id,
 * name and device id from the returned token, and stores them as one AuthState JSON file through
 * CacheService. The saved state is loaded in the constructor, so IsAuthenticated reflects an
 * earlier session before any login. Each change replaces the whole state, saves it, then raises
 * OnAuthStateChanged; clearing it also raises OnLoggedOut. A server kick-out arriving through
 * RemotingClientService clears the state the same way.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Json;
using System.Security.Claims;
using NopeMode.Shared.Services;

namespace NopeMode.Services;

public class AuthService
{
    private const string AuthFileName = "auth.json";
    private readonly CacheService _cache;
    private readonly AppConfigService _config;
    private HttpClient _http = null!;

    /// <summary>
    /// Never null: LoadState falls back to an empty AuthState, which has no token, so
    /// IsAuthenticated starts false.
    /// </summary>
    private AuthState _state = new();
    
    public AuthService(CacheService cache, AppConfigService config, RemotingClientService remotingClient)
    {
        _cache = cache;
        _config = config;
        // The returned task is discarded, so the kick-out handler does not wait for the state file
        // to be written.
        remotingClient.OnKickedOut += () => LoggedOutAsync();
        
        InitializeHttpClient();
        LoadState();
    }

    public event Action? OnAuthStateChanged;
    public event Action? OnLoggedOut;

    public bool IsAuthenticated => !string.IsNullOrWhiteSpace(_state.Token);

    public AuthState State => _state;

    public string? GetAccessToken() => _state.Token;
    public string? GetUserId() => _state.UserId;
    public Guid? GetDeviceId() => _state.DeviceId;

    private void InitializeHttpClient()
    {
        var handler = new HttpClientHandler();

        _http = new HttpClient(handler)
        {
            BaseAddress = new Uri(_config.BaseUrl)
        };
    }

    private void LoadState()
    {
        var loaded = _cache.Load<AuthState>(AuthFileName);
        _state = loaded ?? new AuthState();
    }

    private async Task PersistAsync()
    {
        await _cache.SaveAsync(AuthFileName, _state);
    }

    /// <summary>
    /// deviceLimitReached is true only for a 409 Conflict; any other failed status, an empty body
    /// or an exception while reading body or token gives (false, null).
    /// </summary>
    public async Task<(bool deviceLimitReached, LoginResponse? response)> TryLoginOrGetSelectionAsync(string email,
        string password, string deviceName, bool logoutOtherDevices)
    {
        var request = new LoginRequest
        {
            Email = email,
            Password = password,
            DeviceName = deviceName,
            LogoutOtherDevices = logoutOtherDevices
        };

        var response = await _http.PostAsJsonAsync("/api/auth/login", request);

        if (!response.IsSuccessStatusCode)
        {
            var conflict = response.StatusCode == System.Net.HttpStatusCode.Conflict;
            return (conflict, null);
        }

        try
        {
            var auth = await response.Content.ReadFromJsonAsync<LoginResponse>(
                new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

            if (auth is null)
                return (false, null);

            var handler = new JwtSecurityTokenHandler();
            // The token is decoded only to read its claims; a malformed token throws here and
            // lands in the catch below.
            var jwt = handler.ReadJwtToken(auth.Token);

            var userId =
                jwt.Claims.FirstOrDefault(c => c.Type == ClaimTypes.NameIdentifier)?.Value;
            var emailClaim =
                jwt.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name)?.Value;
            var deviceIdClaim = jwt.Claims.FirstOrDefault(c => c.Type == "tguid")?.Value;

            Guid? deviceId = null;

            // A missing or non-GUID tguid claim leaves DeviceId null instead of failing the login.
            if (Guid.TryParse(deviceIdClaim, out var parsedDeviceId))
            {
                deviceId = parsedDeviceId;
            }

            _state = new AuthState
            {
                Token = auth.Token,
                UserId = userId,
                Email = emailClaim ?? email,
                DeviceId = deviceId
            };

            // Saved before OnAuthStateChanged is raised, so the file already matches when
            // listeners run.
            await PersistAsync();
            OnAuthStateChanged?.Invoke();
            return (false, auth);
        }
        catch
        {
            // swallow and return failure
        }

        return (false, null);
    }

    /// <summary>
    /// Reports only whether the server answered with a success status; nothing is stored, so this
    /// does not sign the user in.
    /// </summary>
    public async Task<bool> RegisterAsync(string email, string password, string adminCode)
    {
        var request = new RegisterRequest
        {
            Email = email,
            Password = password,
            AdminCode = adminCode
        };

        var response = await _http.PostAsJsonAsync("/api/auth/register", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// An empty state makes IsAuthenticated false, so HubConnectionService opens no new connection
    /// on later ticks.
    /// </summary>
    public async Task LoggedOutAsync()
    {
        _state = new AuthState();
        await PersistAsync();
        OnAuthStateChanged?.Invoke();
        OnLoggedOut?.Invoke();
    }
    
    /// <summary>
    /// Only notifies the server, ignoring the response status; the local state is left as it is,
    /// and LoggedOutAsync is what clears it.
    /// </summary>
    public async Task RequestLogout()
    {
        if (!IsAuthenticated) return;

        try
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/logout");
            request.Headers.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _state.Token);

            await _http.SendAsync(request);
        }
        catch
        {
            // ignore network failures
        }
    }

    /// <summary>
    /// Init-only properties mean a session is never edited in place; each change builds a new
    /// instance and assigns _state.
    /// </summary>
    public class AuthState
    {
        public string? Token { get; init; }
        public string? UserId { get; init; }
        public string? Email { get; init; }
        public Guid? DeviceId { get; init; }
    }
}
