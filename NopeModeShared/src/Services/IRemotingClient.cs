/*
 * Calls a client receives: a pushed new UserConfig, or being kicked out.
 */
using System.Threading.Tasks;

namespace NopeMode.Shared.Services;

public interface IRemotingClient
{
    Task ConfigUpdated(UserConfig newConfig);
    Task KickedOut();
}
