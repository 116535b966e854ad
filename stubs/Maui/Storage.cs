// Stand-in for MAUI's FileSystem: the app's folder under the user's local app data.
namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    public static string AppDataDirectory =>
        Directory.CreateDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NopeMode")).FullName;
}
