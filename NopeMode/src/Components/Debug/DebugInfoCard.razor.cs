/*
 * Debug card that fetches the update manifest on initialization and lets the user download, verify
 * and install it, showing progress and a running flag in the UI.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using NopeMode.Common.Hosted.Base;
using NopeMode.Platforms.Android;
using NopeMode.Services;

namespace NopeMode.Components.Debug;

public partial class DebugInfoCard
{
    [Inject] private ILockService LockService { get; set; } = null!;
    [Inject] private AppConfigService AppConfigService { get; set; } = null!;
    [Inject] private IUpdateService UpdateService { get; set; } = null!;

    [Inject] private IEnumerable<HostedService> HostedServices { get; set; } = null!;

    private Shared.UpdateManifest? _manifest;
    /// <summary>
    /// State is shown as the label and Progress is a fraction scaled to the bar width, so 0.42 renders
    /// as 42%.
    /// </summary>
    private (UpdateState State, double Progress) _progress;
    private bool _running;

    protected override Task OnInitializedAsync() => Reload();

    private async Task Reload()
    {
        _manifest = await UpdateService.FetchManifestAsync();
        
        StateHasChanged();
    }

    private async Task PerformUpdate()
    {
        _running = true;
        StateHasChanged();
        try
        {
            // Progress<T> posts each report to the context captured here, so the callback updates
            // state on the component's context; _manifest must already be loaded by Reload.
            await UpdateService.DownloadVerifyAndInstallAsync(_manifest!, new Progress<(UpdateState State, double Progress)>(x =>
            {
                _progress = x;
                StateHasChanged();
            }));
        }
        finally
        {
            // Runs even when the install throws, so the running state never stays stuck on.
            _running = false;
            StateHasChanged();
        }
    }

    private bool IsOwner() => AdminReceiver.IsOwner();
}
