namespace HiMediator;

/// <summary>
/// Marks a write-side request that returns no response.
/// </summary>
public interface ICommand
{
}

/// <summary>
/// Marks a write-side request.
/// </summary>
/// <typeparam name="TResponse">The response type.</typeparam>
public interface ICommand<TResponse>
{
}

/// <summary>
/// Marks a read-side request.
/// </summary>
/// <typeparam name="TResponse">The response type.</typeparam>
public interface IQuery<TResponse>
{
}

/// <summary>
/// Marks the handler of one request type.
/// </summary>
/// <typeparam name="TRequest">The handled request type.</typeparam>
/// <typeparam name="TResponse">The response type.</typeparam>
public interface IRequestHandler<TRequest, TResponse>
{
}
