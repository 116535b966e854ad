/*
 * Check feeds schedules to a new Device through its ConfigUpdated handler, as a server push would.
 * It then starts a ScheduleCheckService on that Device's config with an ILockService that only
 * counts calls, and returns the counter.
 */
using NopeMode.Services;
using NopeMode.Shared;

namespace NopeMode.Tests;

public class ScheduleCheckServiceTests
{
    private sealed class CountingLock : ILockService
    {
        public int Locks;
        public void EnsureLocked() => Interlocked.Increment(ref Locks);
    }

    private static async Task<CountingLock> Check(params Schedule[] schedules)
    {
        var device = new Device();
        var config = new UserConfig();
        config.Schedules.AddRange(schedules);
        await device.Remoting.ConfigUpdated(config);
        var lockService = new CountingLock();
        await new ScheduleCheckService(device.Config, lockService).Start();
        return lockService;
    }

    [Fact]
    public async Task ActiveLockdownLocksEverySecond_OtherLevelsOrInactiveDoNot()
    {
        // idle holds a Nsfw schedule and a Lockdown schedule on every day except today; locking
        // holds one Lockdown schedule with its default days and times.
        var idle = await Check(
            new Schedule { Level = BlockLevel.Nsfw },
            new Schedule { Level = BlockLevel.Lockdown, Days = Day.AllDays & ~ScheduleTests.Today });
        var locking = await Check(new Schedule { Level = BlockLevel.Lockdown });

        // Waiting for two locks shows that the locking repeats instead of firing once; by then
        // idle has had as long and must still be at zero.
        await TestEnvironment.Until(() => locking.Locks >= 2);
        Assert.Equal(0, idle.Locks);
    }

    [Fact]
    public async Task ReceivedConfig_SurvivesARestart()
    {
        var device = new Device();
        var config = new UserConfig();
        config.Schedules.Add(new Schedule { Name = "Kept" });
        await device.Remoting.ConfigUpdated(config);

        // A second, new Device reads the config back, so the config has to have been kept beyond
        // the first Device's memory; the wait gives the save time to finish.
        await TestEnvironment.Until(() => new Device().Config.ActiveConfig.Schedules.SingleOrDefault()?.Name == "Kept");
    }
}
