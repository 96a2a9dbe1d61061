namespace HiMediator;

/// <summary>
/// Receives exceptions that escaped an operation unexpectedly, for telemetry.
/// </summary>
public interface IUnexpectedExceptionSink
{
    /// <summary>
    /// Reports one unexpected exception.
    /// </summary>
    /// <param name="exception">The exception that escaped the operation.</param>
    /// <param name="operationType">The type of the operation that raised it.</param>
    /// <param name="cancellationToken">Cancels the report.</param>
    ValueTask ReportAsync(Exception exception, Type operationType, CancellationToken cancellationToken);
}
