using HiMediator.Results;

namespace HiMediator.Testing.Example.Samples;

/// <summary>
/// Places an order.
/// </summary>
public sealed record PlaceOrderCommand(int Quantity) : ICommand<ErrorOr<int>>;

/// <summary>
/// Reads an order; its name breaks the naming rule.
/// </summary>
public sealed record OrderLookup(int Id) : IQuery<ErrorOr<int>>;

/// <summary>
/// Handles <see cref="PlaceOrderCommand"/>.
/// </summary>
public sealed class PlaceOrderHandler : IRequestHandler<PlaceOrderCommand, ErrorOr<int>>
{
}

/// <summary>
/// Handles <see cref="OrderLookup"/>.
/// </summary>
public sealed class OrderLookupHandler : IRequestHandler<OrderLookup, ErrorOr<int>>
{
}
