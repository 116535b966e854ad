/*
 * Checks that HostedService keeps ticking after a tick throws and adds no ticks once Stop returns,
 * using a service that counts its ticks and throws on every even one.
 */
using NopeMode.Common.Hosted.Base;

namespace NopeMode.Tests;

public class HostedServiceTests
{
    private sealed class CountingService : HostedService
    {
        public int Ticks;
        protected override TimeSpan TickInterval => TimeSpan.FromMilliseconds(10);

        protected override Task OnTick(CancellationToken cancellationToken)
        {
            // Every other tick throws; the loop must go on.
            if (Interlocked.Increment(ref Ticks) % 2 == 0)
                throw new InvalidOperationException("tick failed");
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task TicksWhileStarted_GoesOnAfterThrowingTick_StopsOnStop()
    {
        var service = new CountingService();

        await service.Start();
        Assert.True(service.IsRunning);
        // Ticks 2 and 4 throw, so reaching 4 proves tick 3 ran after a failed tick.
        await TestEnvironment.Until(() => Volatile.Read(ref service.Ticks) >= 4);

        await service.Stop();
        Assert.False(service.IsRunning);
        var stoppedAt = service.Ticks;
        // 100 ms is ten tick intervals, enough time for a loop that is still running to add ticks.
        await Task.Delay(100);
        Assert.Equal(stoppedAt, service.Ticks);
    }
}
