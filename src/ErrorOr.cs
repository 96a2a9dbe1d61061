namespace HiMediator.Results;

/// <summary>
/// The result type that application request handlers return: a value or the errors that replace it.
/// </summary>
/// <typeparam name="TValue">The type of the value.</typeparam>
public readonly struct ErrorOr<TValue>
{
}
