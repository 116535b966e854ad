using NopeMode.Platforms.Android;

namespace NopeMode.Services;

public class LockService : ILockService
{
    /// <summary>Locks the device through its admin.</summary>
    public void EnsureLocked() => AdminReceiver.LockNow();
}
