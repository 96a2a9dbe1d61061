/*
 * Checks that RecordingUnexpectedExceptionSink keeps each report as an ExceptionReport of
 * exception and operation type, in call order. A cancelled token or a null argument must make
 * ReportAsync throw and record nothing.
 */
namespace HiMediator.Testing.Tests;

public sealed class RecordingUnexpectedExceptionSinkTests
{
    [Fact]
    public async Task ReportAsync_KeepsReportsInSubmissionOrder()
    {
        var sink = new RecordingUnexpectedExceptionSink();
        var first = new InvalidOperationException();
        var second = new TimeoutException();

        await sink.ReportAsync(first, typeof(string), CancellationToken.None);
        await sink.ReportAsync(second, typeof(int), CancellationToken.None);

        Assert.Equal([new ExceptionReport(first, typeof(string)), new ExceptionReport(second, typeof(int))], sink.Reports);
    }

    [Fact]
    public async Task ReportAsync_RefusesCancelledOrIncompleteReports()
    {
        var sink = new RecordingUnexpectedExceptionSink();

        // ThrowsAnyAsync also accepts subclasses of OperationCanceledException, and AsTask turns
        // the ValueTask into the Task that the assertion awaits.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(
            () => sink.ReportAsync(new InvalidOperationException(), typeof(string), new CancellationToken(canceled: true)).AsTask());
        await Assert.ThrowsAsync<ArgumentNullException>(
            () => sink.ReportAsync(null!, typeof(string), CancellationToken.None).AsTask());
        await Assert.ThrowsAsync<ArgumentNullException>(
            () => sink.ReportAsync(new InvalidOperationException(), null!, CancellationToken.None).AsTask());
        // None of the three failed calls may leave a partial report behind.
        Assert.Empty(sink.Reports);
    }
}
