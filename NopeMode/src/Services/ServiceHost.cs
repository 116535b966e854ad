/*
 * Runs every root hosted service on one background task. EnsureStarted starts the services in
 * order, then parks the task on an infinite delay tied to a cancellation token. When the task
 * exits, it stops each service that still reports running. A repeat call while that task is live
 * does nothing.
 */
using NopeMode.Common.Hosted.Base;

namespace NopeMode.Services;

/// <summary>
/// Host service to start, run and stop hosted services.
/// </summary>
public class ServiceHost
{
    private Task?                _runningTask;
    private CancellationTokenSource? _cancellationTokenSource;
    private readonly HostedService[] _rootHostedServices;

    public ServiceHost(IEnumerable<IRootHostedService> rootHostedServices)
    {
        // ToArray casts each service immediately, so an implementation that is not a HostedService
        // throws InvalidCastException in the constructor.
        _rootHostedServices = rootHostedServices
                              .Cast<HostedService>()
                              .ToArray();
    }

    /// <summary>
    /// Ensures all root hosted services are started if not already running.
    /// </summary>
    public void EnsureStarted()
    {
        if (_runningTask is not null && _runningTask.IsCompleted is false)
        {
            return;
        }

        _cancellationTokenSource = new CancellationTokenSource();
        var token                = _cancellationTokenSource.Token;

        _runningTask = Task.Run(async () =>
        {
            try
            {
                try
                {
                    foreach (var service in _rootHostedServices)
                    {
                        // Starts run one at a time in injection order. If one throws, the rest are
                        // skipped, and the finally block stops only those reporting running.
                        await service.Start();
                    }

                    await Task.Delay(Timeout.Infinite, token); // Keep the task alive until cancellation
                }
                catch (OperationCanceledException)
                {
                    // Operation Cancelled
                }
                catch (Exception e)
                {
                    Console.WriteLine("[ServiceHost] {0}", $"Error in {nameof(ServiceHost)}: {e}");
                }
            }
            finally
            {
                foreach (var service in _rootHostedServices)
                {
                    if (service.IsRunning is false)
                    {
                        continue;
                    }
                    await service.Stop();
                }
            }
        }, token);
    }
}
