using System.Reflection;

namespace NopeMode;

public static class BuildInfo
{
    /// <summary>When this assembly was built, UTC; the project file stamps it.</summary>
    public static string BuildDateUtc { get; } = typeof(BuildInfo).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>()
        .First(a => a.Key == nameof(BuildDateUtc)).Value!;
}
