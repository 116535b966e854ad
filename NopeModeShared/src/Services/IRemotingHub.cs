/*
 * Hub calls: fetch config, enter edit mode with an admin code, and end editing by sending a
 * UserConfig.
 */
using System.Threading.Tasks;

namespace NopeMode.Shared.Services;

public interface IRemotingHub
{
    Task<UserConfig> GetLatestConfig();
    Task<EditModeEnterResponse> TryStartEditing(string adminCode);
    Task<bool> StopEditing(UserConfig config);
}

public enum EditModeEnterResult
{
    Success,
    InvalidAdminCode,
    LockHeldByAnotherDevice
}
