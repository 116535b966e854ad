/*
 * Declares a single parameterless operation, EnsureLocked, whose behavior implementations supply.
 */
namespace NopeMode.Services;

public interface ILockService
{
    void EnsureLocked();
}
