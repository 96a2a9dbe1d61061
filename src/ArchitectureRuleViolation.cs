namespace HiMediator.Testing;

/// <summary>
/// Identifies the subject and reason for an application architecture rule violation.
/// </summary>
/// <param name="Rule">The stable rule identifier.</param>
/// <param name="Subject">The request, handler, command, or query being evaluated.</param>
/// <param name="Message">The deterministic explanation of the breach.</param>
public sealed record ArchitectureRuleViolation(string Rule, string Subject, string Message);
