// Part of the server stand-in: the hub the app's HubConnectionService connects to.
using Microsoft.AspNetCore.SignalR;
using NopeMode.Shared;
using NopeMode.Shared.Services;

namespace NopeMode.Server;

public class RemotingHub(Store store) : Hub<IRemotingClient>, IRemotingHub
{
    /// <summary>Set by the server's token check before the connection reaches the hub.</summary>
    private Session Session => (Session)Context.GetHttpContext()!.Items[nameof(Session)]!;

    public override Task OnConnectedAsync()
    {
        store.Connected(Context, Session);
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        store.Disconnected(Context.ConnectionId);
        return base.OnDisconnectedAsync(exception);
    }

    public Task<UserConfig> GetLatestConfig() => Task.FromResult(Session.User.Config);

    public Task<EditModeEnterResponse> TryStartEditing(string adminCode) => Task.FromResult(store.TryStartEditing(Session, adminCode));

    public Task<bool> StopEditing(UserConfig config) => store.StopEditing(Session, config);
}
