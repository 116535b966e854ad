/*
 * Enforces lockdown schedules once a second: whenever the current user configuration holds an
 * active Lockdown schedule, it asks the lock service to lock.
 */
using Microsoft.Extensions.Logging;
using NopeMode.Common.Hosted.Base;
using NopeMode.Shared;
using NopeMode.Shared.Services;

namespace NopeMode.Services;

public class ScheduleCheckService : HostedService, IRootHostedService
{
    private UserConfigService _configService;
    private ILockService _lockService;

    public ScheduleCheckService(UserConfigService configService, ILockService lockService)
    {
        _configService = configService;
        _lockService = lockService;
    }

    protected override TimeSpan TickInterval => TimeSpan.FromSeconds(1);

    protected override Task OnTick(CancellationToken cancellationToken)
    {
        // One active schedule at Lockdown level is enough; with no schedules, nothing
        // happens.
        if (_configService.ActiveConfig.Schedules
            .Where(x => x.IsActive)
            .ToArray()
            .Any(x => x.Level == BlockLevel.Lockdown))
        {
            // Runs on every matching tick, about once a second while such a schedule stays active;
            // this service only ever locks, never unlocks.
            _lockService.EnsureLocked();
        }

        return Task.CompletedTask;
    }
}
