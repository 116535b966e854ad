using Microsoft.AspNetCore.Components;
using NopeMode.Common;

namespace NopeMode.Components;

/// <summary>A component that reacts to changes in subscriptions to reload.</summary>
public abstract class ReactiveComponent : ComponentBase, IDisposable
{
    private readonly List<Action> _disposables = [];

    /// <summary>
    /// Subscribes to changes in the provided hierarchy and updates component state when notified.
    /// When disposed or component is disposed, unsubscribes from the subscription.
    /// </summary>
    protected void UpdateOn(Action<Action> subscribe, Action<Action> unsubscribe)
    {
        // StateHasChanged goes through InvokeAsync because notifications may come from non-UI
        // threads.
        Action handler = () => InvokeAsync(StateHasChanged);
        subscribe(handler);
        // The exact handler instance is kept, so the unsubscribe removes the same delegate that
        // was added.
        _disposables.Add(() => unsubscribe(handler));
    }

    protected virtual void OnDispose()
    {
    }

    void IDisposable.Dispose()
    {
        foreach (var d in _disposables)
        {
            d();
        }

        _disposables.Clear();
        // Subscriptions are removed before the subclass hook runs.
        OnDispose();
    }
}
