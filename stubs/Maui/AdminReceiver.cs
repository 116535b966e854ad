// Stand-in for the app's Android device admin receiver. There is no device here: the app is not
// its owner, and locking or installing a package is written to the console.
namespace NopeMode.Platforms.Android;

public static class AdminReceiver
{
    public static bool IsOwner() => false;

    public static void LockNow() => Console.WriteLine("[AdminReceiver] Device locked.");

    public static void InstallPackage(string path) => Console.WriteLine("[AdminReceiver] Installing package {0}", path);
}
