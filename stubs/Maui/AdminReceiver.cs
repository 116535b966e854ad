// Stand-in for the app's Android device admin receiver. There is no device here, so the app is
// not its owner.
namespace NopeMode.Platforms.Android;

public static class AdminReceiver
{
    public static bool IsOwner() => false;
}
