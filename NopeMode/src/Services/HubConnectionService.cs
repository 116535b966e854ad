/*
 * Keeps one SignalR connection to the server's remoting hub while the user is signed in. A tick
 * every two seconds rebuilds and starts the connection whenever it is disconnected, using the
 * current access token; once started, server calls go to RemotingClientService and outgoing calls
 * use a typed proxy through TryInvokeAsync. A 401 on start or on close signs the user out through
 * AuthService. OnStateChanged follows each start attempt and connection event, and OnConnected
 * fires when the state moves into Connected.
 */
using System.Net.Security;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using NopeMode.Common.Hosted.Base;
using NopeMode.Shared;
using NopeMode.Shared.Services;
using TypedSignalR.Client;

namespace NopeMode.Services;

public class HubConnectionService : HostedService, IRootHostedService
{
    private readonly ILogger<HubConnectionService> _logger;
    private readonly AppConfigService _appConfigService;
    private readonly AuthService _authService;
    private readonly RemotingClientService _remotingClientService;
    private HubConnection? _hubConnection;
    private IRemotingHub? _proxy;
    private IDisposable? _clientRegistration;

    /// <summary>
    /// Kept current by the constructor's OnStateChanged subscription; OnTick compares it with State
    /// to spot changes between ticks.
    /// </summary>
    private HubConnectionState? _lastState;

    public HubConnectionService(AppConfigService appConfigService, RemotingClientService remotingClientService, AuthService authService, ILogger<HubConnectionService> logger)
    {
        _remotingClientService = remotingClientService;
        _appConfigService = appConfigService;
        _authService = authService;
        _logger = logger;
        OnStateChanged += () => _lastState = State;
    }

    private async Task Reconnect()
    {
        if (_hubConnection != null)
        {
            // Handlers are detached from the old connection so that its late events cannot fire
            // against the replacement, and the old connection is disposed.
            _clientRegistration?.Dispose();
            _hubConnection.Closed -= OnHubConnectionOnClosed;
            _hubConnection.Reconnecting -= OnHubConnectionOnReconnecting;
            _hubConnection.Reconnected -= OnHubConnectionOnReconnected;
            await _hubConnection.DisposeAsync();
        }

        // Checked after the old connection is gone, so a signed-out user keeps no live connection
        // and each tick returns here until a token exists.
        if (!_authService.IsAuthenticated)
        {
            return;
        }

        _hubConnection = BuildConnection();

        try
        {
            // If StartAsync throws, the handlers and proxy below are not set up; the next tick
            // sees Disconnected and tries again.
            await _hubConnection.StartAsync();
            OnStateChanged?.Invoke();
        }
        catch (HttpRequestException httpEx) when (httpEx.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            _logger.LogWarning("Hub connect unauthorized: {Message}", httpEx.Message);
            // Clearing the session makes the check above stop further attempts until the user
            // signs in again.
            await _authService.LoggedOutAsync();
            OnStateChanged?.Invoke();
            return;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Hub start failed");
            OnStateChanged?.Invoke();
            return;
        }

        // Created only after a successful start, so TryInvokeAsync refuses calls until then.
        _proxy = _hubConnection.CreateHubProxy<IRemotingHub>();
        _clientRegistration = _hubConnection.Register<IRemotingClient>(_remotingClientService);
        // Attached here and detached at the top of Reconnect, so a connection carries at most one
        // set of handlers.
        _hubConnection.Closed += OnHubConnectionOnClosed;
        _hubConnection.Reconnecting += OnHubConnectionOnReconnecting;
        _hubConnection.Reconnected += OnHubConnectionOnReconnected;
    }

    private Task OnHubConnectionOnReconnected(string? connectionId)
    {
        _logger.LogInformation("SignalR reconnected with connection id {ConnectionId}", connectionId);
        OnConnected?.Invoke();
        OnStateChanged?.Invoke();
        return Task.CompletedTask;
    }

    private Task OnHubConnectionOnReconnecting(Exception? error)
    {
        _logger.LogWarning(error, "SignalR reconnecting");
        OnStateChanged?.Invoke();
        return Task.CompletedTask;
    }

    private Task OnHubConnectionOnClosed(Exception? error)
    {
        if (error is HttpRequestException { StatusCode: System.Net.HttpStatusCode.Unauthorized })
        {
            // An unauthorized close clears the session like a rejected start, ending reconnection
            // attempts.
            _authService.LoggedOutAsync();
        }
        
        _logger.LogWarning(error, "SignalR connection closed");
        OnStateChanged?.Invoke();
        return Task.CompletedTask;
    }

    public bool IsConnected => _hubConnection?.State == HubConnectionState.Connected;
    public HubConnectionState State => _hubConnection?.State ?? HubConnectionState.Disconnected;
    public event Action? OnStateChanged;
    public event Action? OnConnected;

    /// <summary>
    /// Returns default without calling func when not connected, so a default result can mean no
    /// connection or a real answer; exceptions from the call reach the caller.
    /// </summary>
    public async Task<T?> TryInvokeAsync<T>(Func<IRemotingHub, Task<T>> func)
    {
        if (!IsConnected || _proxy == null)
            return default;

        return await func(_proxy);
    }

    protected override TimeSpan TickInterval => TimeSpan.FromSeconds(2);

    protected override async Task OnTick(CancellationToken cancellationToken)
    {
        // Taken before Reconnect, whose own OnStateChanged already records the new state.
        var lastState = _lastState;
        if (State == HubConnectionState.Disconnected)
        {
            await Reconnect();
        }

        // Example: the tick starts Disconnected, Reconnect connects and its own event sets
        // _lastState to Connected, but lastState still holds Disconnected, so OnConnected and a
        // second OnStateChanged fire below.
        if (lastState == State) return;

        // Any earlier state counts, including null before the first recorded event.
        if (lastState != HubConnectionState.Connected && State == HubConnectionState.Connected)
            OnConnected?.Invoke();

        OnStateChanged?.Invoke();
    }

    private HubConnection BuildConnection()
    {
        // Left null, so both the HTTP handler and the WebSocket use default certificate
        // validation.
        RemoteCertificateValidationCallback? debugValidationCallback = null;

        return new HubConnectionBuilder()
            .WithUrl(_appConfigService.BaseUrl + "/hubs/remoting",
                options =>
                {
                    options.HttpMessageHandlerFactory = x =>
                        new SocketsHttpHandler
                        {
                            SslOptions =
                            {
                                RemoteCertificateValidationCallback = debugValidationCallback
                            }
                        };

                    options.WebSocketConfiguration = (ws) =>
                    {
                        ws.RemoteCertificateValidationCallback = debugValidationCallback;
                    };

                    // Only WebSockets are allowed, so no other transport is tried.
                    options.Transports = Microsoft.AspNetCore.Http.Connections.HttpTransportType.WebSockets;
                    options.Headers.Add("x-client-build", BuildInfo.BuildDateUtc);

                    // Read each time the connection asks for a token, so it carries the session
                    // current at that moment rather than at build time.
                    options.AccessTokenProvider = () =>
                        Task.FromResult(_authService.GetAccessToken());
                })
            .Build();
    }
}
