/*
 * Writes 200,000 random bytes as the package that the server offers, then runs UpdateService from
 * start to end. It fetches the manifest, then downloads, verifies and installs while recording
 * each progress report. The download is then repeated with manifests whose hash or size is
 * altered, and the test expects that nothing is installed in either case.
 */
using System.Security.Cryptography;
using NopeMode.Services;

namespace NopeMode.Tests;

public class UpdateServiceTests
{
    /// <summary>
    /// Adds each report to the list at once, in the order it is reported, so the sequence of states
    /// can be asserted.
    /// </summary>
    private sealed class Recorder : IProgress<(UpdateState state, double progress)>
    {
        public List<(UpdateState state, double progress)> Reports { get; } = [];
        public void Report((UpdateState state, double progress) value) => Reports.Add(value);
    }

    [Fact]
    public async Task GoodPackageInstalls_WrongHashOrSizeInstallsNothing()
    {
        await TestEnvironment.StartServer();
        var bytes = RandomNumberGenerator.GetBytes(200_000);
        await File.WriteAllBytesAsync(TestEnvironment.UpdatePackage, bytes);
        var service = new UpdateService(new AppConfigService());

        var manifest = await service.FetchManifestAsync();
        Assert.NotNull(manifest);
        Assert.Equal(bytes.Length, manifest.Size);

        var progress = new Recorder();
        var installed = false;
        // The install step writes the package path to the console, so the output is captured.
        var output = await TestEnvironment.Console(async () => installed = await service.DownloadVerifyAndInstallAsync(manifest, progress));
        Assert.True(installed);
        var path = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "update.apk");
        Assert.Contains(path, output);
        Assert.Equal(bytes, await File.ReadAllBytesAsync(path));
        // Distinct keeps the order in which states first appear, so they must occur in this order.
        Assert.Equal([UpdateState.RequestingApk, UpdateState.Downloading, UpdateState.Verifying, UpdateState.Installing],
            progress.Reports.Select(r => r.state).Distinct());
        // The last download report must reach 1, which means the whole package was read.
        Assert.Equal(1, progress.Reports.Last(r => r.state == UpdateState.Downloading).progress);

        // A changed hash and a size one byte too large must each fail verification.
        foreach (var wrong in new[] { manifest with { Sha256Base64 = Convert.ToBase64String(new byte[32]) }, manifest with { Size = manifest.Size + 1 } })
        {
            output = await TestEnvironment.Console(async () => installed = await service.DownloadVerifyAndInstallAsync(wrong, new Recorder()));
            Assert.False(installed);
            // Failing verification stops the update before the install step writes anything.
            Assert.DoesNotContain("Installing", output);
        }
    }
}
