namespace NopeMode.Common.Hosted.Base;

/// <summary>
/// Marks the hosted services that ServiceHost starts.
/// </summary>
public interface IRootHostedService
{
}
