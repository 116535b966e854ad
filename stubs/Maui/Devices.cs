// Stand-in for the members of MAUI's Essentials that the app calls: MAUI's Android workload is
// not available here, and the served Microsoft.Maui.Essentials only throws off a device.
namespace Microsoft.Maui.Devices;

public enum DeviceType
{
    Unknown,
    Physical,
    Virtual
}

public static class DeviceInfo
{
    /// <summary>This machine's name.</summary>
    public static string Name => Environment.MachineName;

    /// <summary>This machine is not virtual.</summary>
    public static DeviceType DeviceType => DeviceType.Physical;
}
