/*
 * Checks the server for an update package and installs it. FetchManifestAsync gets the expected
 * size and SHA-256. Given that manifest, DownloadVerifyAndInstallAsync streams the package into
 * app data and refuses it unless both size and hash match. It then passes the file to
 * AdminReceiver.InstallPackage. Progress is reported as a state with a fraction from 0 to 1.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using NopeMode.Platforms.Android;
using NopeMode.Shared;

namespace NopeMode.Services;

public class UpdateService : IUpdateService
{
    private const string PackageFileName = "update.apk";
    private readonly HttpClient _http;

    public UpdateService(AppConfigService config)
    {
        _http = new HttpClient { BaseAddress = new Uri(config.BaseUrl) };
    }

    public async Task<UpdateManifest?> FetchManifestAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await _http.GetAsync("/api/update/manifest", ct);
            // A non-success status, such as 404 when the server offers no package, gives null just
            // as a network failure does; cancellation and malformed JSON are not caught and
            // propagate.
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<UpdateManifest>(ct) : null;
        }
        catch (HttpRequestException)
        {
            return null;
        }
    }

    public async Task<bool> DownloadVerifyAndInstallAsync(
        UpdateManifest info,
        IProgress<(UpdateState state, double progress)> progress,
        CancellationToken ct = default)
    {
        progress.Report((UpdateState.RequestingApk, 0));
        // ResponseHeadersRead returns once the headers arrive, so the body is read in pieces below
        // instead of being buffered whole.
        using var response = await _http.GetAsync("/api/update/apk", HttpCompletionOption.ResponseHeadersRead, ct);
        if (!response.IsSuccessStatusCode)
        {
            return false;
        }

        var path = Path.Combine(FileSystem.AppDataDirectory, PackageFileName);
        await using (var source = await response.Content.ReadAsStreamAsync(ct))
        await using (var file = File.Create(path))
        {
            var buffer = new byte[81920];
            int read;
            while ((read = await source.ReadAsync(buffer, ct)) > 0)
            {
                await file.WriteAsync(buffer.AsMemory(0, read), ct);
                // The fraction of the manifest size written so far: 163840 of 327680 bytes reports
                // 0.5.
                progress.Report((UpdateState.Downloading, (double)file.Length / info.Size));
            }
        }

        progress.Report((UpdateState.Verifying, 1));
        // The file is opened again after the write stream has closed, so the hash covers what is
        // on disk. The length check comes first and skips hashing when the length differs.
        await using (var file = File.OpenRead(path))
        {
            if (file.Length != info.Size || Convert.ToBase64String(await SHA256.HashDataAsync(file, ct)) != info.Sha256Base64)
            {
                // A failed check leaves update.apk in place; the next download's File.Create
                // overwrites it.
                return false;
            }
        }

        progress.Report((UpdateState.Installing, 1));
        AdminReceiver.InstallPackage(path);
        return true;
    }
}
