/*
 * Stores and reads objects as indented JSON files in the app data directory, one file per name,
 * with no copy kept in memory.
 */
using System.Text.Json;

namespace NopeMode.Services;

public class CacheService
{
    /// <summary>
    /// The CACHE_PREFIX environment variable is prepended; when unset, concatenating null adds
    /// nothing, so auth.json stays auth.json.
    /// </summary>
    private string GetFilePath(string fileName) => Path.Combine(FileSystem.AppDataDirectory, Environment.GetEnvironmentVariable("CACHE_PREFIX") + fileName);

    public async Task SaveAsync<T>(string fileName, T data)
    {
        var json = JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true });
        await File.WriteAllTextAsync(GetFilePath(fileName), json);
    }

    /// <summary>
    /// A missing file yields default; unlike Load, malformed JSON throws to the caller.
    /// </summary>
    public async Task<T?> LoadAsync<T>(string fileName)
    {
        var filePath = GetFilePath(fileName);
        if (!File.Exists(filePath))
            return default;

        var json = await File.ReadAllTextAsync(filePath);
        return JsonSerializer.Deserialize<T>(json);
    }

    public T? Load<T>(string fileName)
    {
        var filePath = GetFilePath(fileName);
        if (!File.Exists(filePath))
            return default;

        var json = File.ReadAllText(filePath);

        // Unreadable contents are treated like a missing file.
        try
        {
            return JsonSerializer.Deserialize<T>(json);
        }
        catch
        {
            return default;
        }
    }
}
