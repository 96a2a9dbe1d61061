/*
 * Holds the sample requests and handlers that the architecture-rule tests select by namespace: the
 * Clean set passes the default rules, and the Broken set breaks them.
 */
using HiMediator.Results;

namespace HiMediator.Testing.Tests.Samples.Clean
{
    public sealed record GetOrderQuery : IQuery<ErrorOr<int>>;

    public interface IOrderReader;

    public sealed class GetOrderQueryHandler : IRequestHandler<GetOrderQuery, ErrorOr<int>>
    {
        /// <summary>
        /// IOrderReader passes by default and is flagged only once "Reader" is added as a
        /// write-dependency suffix.
        /// </summary>
        public GetOrderQueryHandler(IOrderReader reader)
        {
        }
    }
}

namespace HiMediator.Testing.Tests.Samples.Broken
{
    /// <summary>
    /// PlaceOrder is flagged by the naming rule, and its handler, which returns int rather than
    /// ErrorOr, is flagged by the result-type rule.
    /// </summary>
    public sealed record PlaceOrder : ICommand<int>;

    public sealed record GetOrderQuery : IQuery<ErrorOr<int>>;

    public interface IOrderRepository;

    public interface IRepository<TEntity>;

    public sealed class PlaceOrderHandler : IRequestHandler<PlaceOrder, int>
    {
    }

    public sealed class GetOrderHandler : IRequestHandler<GetOrderQuery, ErrorOr<int>>
    {
        public GetOrderHandler(IOrderRepository repository, IRepository<int> orders)
        {
        }
    }

    /// <summary>
    /// This second handler for GetOrderQuery is what triggers one_handler_per_request.
    /// </summary>
    public sealed class AnotherGetOrderHandler : IRequestHandler<GetOrderQuery, ErrorOr<int>>
    {
    }
}
