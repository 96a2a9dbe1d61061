using HiMediator.Testing;
using HiMediator.Testing.Example.Samples;

// Rules over this program's own request types.
var violations = ArchitectureRules
    .Evaluate([typeof(PlaceOrderCommand).Assembly], options => options.IncludeNamespacePrefix("HiMediator.Testing.Example.Samples"))
    .Violations
    .ToList();

// Rules over the sources of the folder given as the first argument.
var sourceRoot = args.Length > 0 ? args[0] : ".";
violations.AddRange(SourceArchitectureRules.Evaluate(sourceRoot).Violations);
violations.AddRange(SourceArchitectureRules.CheckForbiddenCatchStatements(sourceRoot).Violations);

foreach (var violation in violations)
{
    Console.WriteLine($"[{violation.Rule}] {violation.Subject}: {violation.Message}");
}

var sink = new RecordingUnexpectedExceptionSink();
await sink.ReportAsync(new InvalidOperationException("Sample failure."), typeof(PlaceOrderCommand), CancellationToken.None);
Console.WriteLine($"Unexpected-exception reports recorded: {sink.Reports.Count}");
