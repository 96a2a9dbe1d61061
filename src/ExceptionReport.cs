namespace HiMediator.Testing;

/// <summary>
/// Represents one captured unexpected exception for deterministic test assertions.
/// </summary>
/// <param name="Exception">The recorded exception instance exactly as supplied to telemetry.</param>
/// <param name="OperationType">The operation type supplied with the exception.</param>
public sealed record ExceptionReport(Exception Exception, Type OperationType);
