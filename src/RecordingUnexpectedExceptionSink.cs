using System.Collections.Concurrent;

namespace HiMediator.Testing;

/// <summary>
/// Captures telemetry reports without routing through the standard pipeline logger.
/// </summary>
public sealed class RecordingUnexpectedExceptionSink : IUnexpectedExceptionSink
{
    /// <summary>
    /// The concurrent queue lets parallel ReportAsync calls record without extra locking.
    /// </summary>
    private readonly ConcurrentQueue<ExceptionReport> _reports = new();

    /// <summary>
    /// Gets reports in submission order.
    /// </summary>
    public IReadOnlyList<ExceptionReport> Reports => _reports.ToArray();

    /// <inheritdoc />
    public ValueTask ReportAsync(Exception exception, Type operationType, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(exception);
        ArgumentNullException.ThrowIfNull(operationType);
        // A cancelled call throws before enqueueing, so it leaves no report.
        cancellationToken.ThrowIfCancellationRequested();

        _reports.Enqueue(new ExceptionReport(exception, operationType));
        return ValueTask.CompletedTask;
    }
}
