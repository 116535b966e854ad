namespace NopeMode.Helpers;

public static class RazorHelper
{
    /// <summary>The class name when the condition holds, else empty.</summary>
    public static string If(bool condition, string className) => condition ? className : string.Empty;
}
