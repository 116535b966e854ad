using NopeMode.Shared;

namespace NopeMode.Services;

/// <summary>
/// Не UI логика. Место для: скачать, проверить, открыть UI обновления.
/// </summary>
public interface IUpdateService
{
    /// <summary>Return manifest or null when offline</summary>
    Task<UpdateManifest?> FetchManifestAsync(CancellationToken ct = default);

    /// <summary>Download, verify hash, launch PackageInstaller</summary>
    Task<bool> DownloadVerifyAndInstallAsync(
        UpdateManifest info,
        IProgress<(UpdateState state, double progress)> progress,
        CancellationToken ct = default);
}

/// <summary>
/// Paired with a progress value in DownloadVerifyAndInstallAsync. Pending is the zero value, so a
/// default UpdateState reads as Pending.
/// </summary>
public enum UpdateState
{
    Pending,
    RequestingApk,
    Downloading,
    Verifying,
    Installing
}
