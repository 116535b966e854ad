/*
 * Renders the bottom navigation bar with a live editing countdown: it re-renders on user-config
 * updates and, while editing is on, once per second via a timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using NopeMode.Services;
using System.Timers;

namespace NopeMode.Components.BottomNavMenu;

public partial class BottomNavBar : ReactiveComponent
{
    [Inject]
    private UserConfigService UserConfigService { get; set; } = null!;

    private System.Timers.Timer _timer = null!;

    protected override void OnInitialized()
    {
        UpdateOn(
            x => UserConfigService.OnConfigUpdated += x,
            x => UserConfigService.OnConfigUpdated -= x
        );

        _timer = new System.Timers.Timer(TimeSpan.FromSeconds(1));
        _timer.Elapsed += TimerOnElapsed;
        _timer.Start();
    }

    private void TimerOnElapsed(object? sender, ElapsedEventArgs e)
    {
        // Trigger re-render of the remaining time
        if (UserConfigService.IsEditing)
        {
            // Elapsed runs on a thread-pool thread, so the re-render is routed through InvokeAsync
            // onto the component's dispatcher.
            _ = InvokeAsync(StateHasChanged);
        }
    }

    protected override void OnDispose()
    {
        base.OnDispose();
        // Null-conditional in case disposal happens before OnInitialized created the timer.
        _timer?.Dispose();
    }

    private TimeSpan GetRemainingTime()
    {
        if (UserConfigService.EditingUntil == null)
        {
            return TimeSpan.Zero;
        }

        // EditingUntil is compared with UTC now, so it must be a UTC time; 90 seconds ahead yields
        // 1:30, and past times are clamped to zero below.
        var timeSpan = UserConfigService.EditingUntil.Value - DateTime.UtcNow;

        if (timeSpan.TotalSeconds <= 0)
        {
            return TimeSpan.Zero;
        }

        return timeSpan;
    }
}
