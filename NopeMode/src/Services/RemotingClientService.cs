/*
 * Receives the server's hub calls, registered by HubConnectionService, and re-raises each as a
 * local event; a kick-out reaches AuthService, which clears the session.
 */
using NopeMode.Shared;
using NopeMode.Shared.Services;

namespace NopeMode.Services;

public class RemotingClientService : IRemotingClient
{
    public event Action<UserConfig>? OnConfigUpdated;
    public event Action? OnKickedOut;

    public Task ConfigUpdated(UserConfig newConfig)
    {
        OnConfigUpdated?.Invoke(newConfig);
        return Task.CompletedTask;
    }

    public Task KickedOut()
    {
        OnKickedOut?.Invoke();
        return Task.CompletedTask;
    }
}
