/*
 * Start launches a background loop that awaits OnTick and then waits TickInterval, over and over,
 * until Stop cancels the loop's token and awaits the loop's end. Start and Stop return at once
 * when IsRunning already has the state they would set, so a repeated call does nothing.
 */
namespace NopeMode.Common.Hosted.Base;

/// <summary>
/// Runs OnTick every TickInterval between Start and Stop. A tick that throws is written to the
/// console and the loop goes on.
/// </summary>
public abstract class HostedService
{
    private CancellationTokenSource? _cancellationTokenSource;
    private Task? _loop;

    protected abstract TimeSpan TickInterval { get; }

    protected abstract Task OnTick(CancellationToken cancellationToken);

    public bool IsRunning { get; private set; }

    public Task Start()
    {
        if (IsRunning)
        {
            return Task.CompletedTask;
        }

        _cancellationTokenSource = new CancellationTokenSource();
        var token = _cancellationTokenSource.Token;
        _loop = Task.Run(() => RunAsync(token));
        IsRunning = true;
        return Task.CompletedTask;
    }

    public async Task Stop()
    {
        if (!IsRunning)
        {
            return;
        }

        // Cancelling makes the pending Task.Delay, or an OnTick that honours the token, throw; the
        // outer catch in RunAsync takes that, so the await below ends normally.
        _cancellationTokenSource!.Cancel();
        await _loop!;
        IsRunning = false;
    }

    private async Task RunAsync(CancellationToken token)
    {
        try
        {
            while (true)
            {
                try
                {
                    await OnTick(token);
                }
                catch (Exception e) when (!token.IsCancellationRequested)
                {
                    // Only errors raised before cancellation are logged here; one thrown after
                    // Stop bypasses this catch and ends the loop through the outer catch.
                    Console.WriteLine("[{0}] {1}", GetType().Name, $"Error in {GetType().Name}: {e}");
                }

                // The wait follows each tick, so tick starts are TickInterval plus the tick's own
                // run time apart.
                await Task.Delay(TickInterval, token);
            }
        }
        catch (Exception) when (token.IsCancellationRequested)
        {
            // Stopped.
        }
    }
}
