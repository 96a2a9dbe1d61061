using System.Reflection;
using HiMediator.Results;

namespace HiMediator.Testing;

/// <summary>
/// Configures the deterministic local architecture rules.
/// </summary>
public sealed class ArchitectureRuleOptions
{
    private readonly HashSet<string> _writeDependencySuffixes = new(StringComparer.OrdinalIgnoreCase)
    {
        "Repository",
        "UnitOfWork",
        "CommandStore"
    };

    internal IReadOnlySet<string> WriteDependencySuffixes => _writeDependencySuffixes;

    internal string? NamespacePrefix { get; private set; }
    internal bool QueryWriteDependencyRuleEnabled { get; private set; } = true;
    internal bool RequestNamingRuleEnabled { get; private set; } = true;
    internal bool DuplicateHandlerRuleEnabled { get; private set; } = true;
    internal bool ResultTypeRuleEnabled { get; private set; } = true;

    /// <summary>
    /// Restricts evaluation to concrete types in the supplied namespace prefix.
    /// </summary>
    /// <param name="namespacePrefix">The namespace prefix to include.</param>
    public ArchitectureRuleOptions IncludeNamespacePrefix(string namespacePrefix)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(namespacePrefix);
        NamespacePrefix = namespacePrefix;
        return this;
    }

    /// <summary>
    /// Adds a handler dependency suffix that is treated as write-side access from queries.
    /// </summary>
    /// <param name="suffix">The constructor-parameter suffix to prohibit in query handlers.</param>
    public ArchitectureRuleOptions AddWriteDependencySuffix(string suffix)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(suffix);
        _writeDependencySuffixes.Add(suffix);
        return this;
    }

    /// <summary>
    /// Disables the query write-dependency rule. A non-empty justification is required.
    /// </summary>
    /// <param name="justification">A reviewable statement explaining why the rule does not apply.</param>
    public ArchitectureRuleOptions DisableQueryWriteDependencyRule(string justification)
    {
        ValidateJustification(justification);
        QueryWriteDependencyRuleEnabled = false;
        return this;
    }

    /// <summary>
    /// Disables CQRS naming validation. A non-empty justification is required.
    /// </summary>
    /// <param name="justification">A reviewable statement explaining why the rule does not apply.</param>
    public ArchitectureRuleOptions DisableRequestNamingRule(string justification)
    {
        ValidateJustification(justification);
        RequestNamingRuleEnabled = false;
        return this;
    }

    /// <summary>
    /// Disables duplicate-handler validation. A non-empty justification is required.
    /// </summary>
    /// <param name="justification">A reviewable statement explaining why duplicate handlers are intentional.</param>
    public ArchitectureRuleOptions DisableDuplicateHandlerRule(string justification)
    {
        ValidateJustification(justification);
        DuplicateHandlerRuleEnabled = false;
        return this;
    }

    /// <summary>
    /// Disables <c>ErrorOr&lt;T&gt;</c> result-type validation. A non-empty justification is required.
    /// </summary>
    /// <param name="justification">A reviewable statement explaining the generic override or migration plan.</param>
    public ArchitectureRuleOptions DisableResultTypeRule(string justification)
    {
        ValidateJustification(justification);
        ResultTypeRuleEnabled = false;
        return this;
    }

    private static void ValidateJustification(string justification) => ArgumentException.ThrowIfNullOrWhiteSpace(justification);
}

/// <summary>
/// Contains the result of evaluating application-library architecture rules.
/// </summary>
public sealed class ArchitectureRuleResult
{
    internal ArchitectureRuleResult(IReadOnlyList<ArchitectureRuleViolation> violations) => Violations = violations;

    /// <summary>
    /// Gets the deterministic rule violations; the collection is empty when all rules pass.
    /// </summary>
    public IReadOnlyList<ArchitectureRuleViolation> Violations { get; }

    /// <summary>
    /// Gets a value indicating whether no violations were found.
    /// </summary>
    public bool IsSuccess => Violations.Count == 0;

    /// <summary>
    /// Throws an actionable diagnostic if the result contains violations.
    /// </summary>
    public void EnsureSuccess()
    {
        if (IsSuccess)
        {
            return;
        }

        throw new InvalidOperationException(
            "hiMediator architecture validation failed:" +
            Environment.NewLine +
            string.Join(
                Environment.NewLine,
                Violations.Select(static violation => $"- [{violation.Rule}] {violation.Subject}: {violation.Message}")));
    }
}

/// <summary>
/// Evaluates assemblies for local hiMediator architecture policy.
/// </summary>
public static class ArchitectureRules
{
    /// <summary>
    /// Rule identifiers appear in violation output as "[rule]" and callers may match on them, so
    /// renaming one changes what tests see.
    /// </summary>
    private const string QUERY_RULE = "queries_do_not_depend_on_write_services";
    private const string NAMING_RULE = "request_names_follow_cqrs_conventions";
    private const string DUPLICATE_RULE = "one_handler_per_request";
    private const string COMMAND_SUFFIX = "Command";
    private const string QUERY_SUFFIX = "Query";
    private const string RESULT_RULE = "handlers_return_error_or";

    /// <summary>
    /// Evaluates the supplied assemblies. Validation is deterministic; no handler is instantiated.
    /// </summary>
    /// <param name="assemblies">The application assemblies to inspect.</param>
    /// <param name="configure">Optional rule configuration.</param>
    public static ArchitectureRuleResult Evaluate(
        IEnumerable<Assembly> assemblies,
        Action<ArchitectureRuleOptions>? configure = null)
    {
        // configure may be null; the defaults enable every rule with suffixes Repository,
        // UnitOfWork and CommandStore.
        ArgumentNullException.ThrowIfNull(assemblies);

        var options = new ArchitectureRuleOptions();
        configure?.Invoke(options);

        // Filtering runs after configure, so the prefix is applied. The match is an ordinal
        // StartsWith, so the prefix "Shop.App" also admits "Shop.Application". Types with no
        // namespace are dropped once a prefix is set. Distinct collapses an assembly passed twice.
        var types = assemblies
            .SelectMany(GetLoadableTypes)
            .Where(type => options.NamespacePrefix is null ||
                           type.Namespace?.StartsWith(options.NamespacePrefix, StringComparison.Ordinal) == true)
            .Distinct()
            .ToArray();

        var violations = new List<ArchitectureRuleViolation>();

        // The result-type flag is read inside the filter, so when it is off no type reaches this
        // loop.
        foreach (var handlerType in types.Where(type => options.ResultTypeRuleEnabled && type is { IsClass: true, IsAbstract: false }))
        {
            foreach (var handlerInterface in GetRequestHandlerInterfaces(handlerType))
            {
                // Index 1 is the response type; index 0, the request, is what
                // IsQueryHandlerInterface reads. ErrorOr<Order> passes; Order or
                // Task<ErrorOr<Order>> fails.
                var resultType = handlerInterface.GenericTypeArguments[1];
                if (!resultType.IsGenericType || resultType.GetGenericTypeDefinition() != typeof(ErrorOr<>))
                {
                    violations.Add(new ArchitectureRuleViolation(
                        RESULT_RULE,
                        handlerType.FullName ?? handlerType.Name,
                        $"Application request handlers must return ErrorOr<T>, but '{handlerInterface}' returns '{resultType}'."));
                }
            }
        }

        // Violations are appended in a fixed order (result type, naming, query dependencies,
        // duplicates), so the list is stable for the same input.
        if (options.RequestNamingRuleEnabled)
        {
            AddNamingViolations(types, violations);
        }

        if (options.QueryWriteDependencyRuleEnabled)
        {
            AddQueryDependencyViolations(types, options, violations);
        }

        if (options.DuplicateHandlerRuleEnabled)
        {
            AddDuplicateHandlerViolations(types, violations);
        }

        return new ArchitectureRuleResult(violations.AsReadOnly());
    }

    private static void AddNamingViolations(
        IEnumerable<Type> types,
        List<ArchitectureRuleViolation> violations)
    {
        foreach (var type in types.Where(type => type is { IsClass: true, IsAbstract: false }))
        {
            // A type can be both a command and a query; then both suffix checks apply and it may
            // get two violations.
            var isCommand = ImplementsOpenInterface(type, typeof(ICommand<>)) ||
                            typeof(ICommand).IsAssignableFrom(type);
            var isQuery = ImplementsOpenInterface(type, typeof(IQuery<>));
            // A generic request's reflection name carries an arity suffix ("CreateCommand`1").
            var name = type.Name.Split('`')[0];

            if (isCommand && !name.EndsWith(COMMAND_SUFFIX, StringComparison.Ordinal))
            {
                violations.Add(new ArchitectureRuleViolation(NAMING_RULE, type.FullName ?? type.Name, "Command names must end with 'Command'."));
            }

            if (isQuery && !name.EndsWith(QUERY_SUFFIX, StringComparison.Ordinal))
            {
                violations.Add(new ArchitectureRuleViolation(NAMING_RULE, type.FullName ?? type.Name, "Query names must end with 'Query'."));
            }
        }
    }

    private static void AddQueryDependencyViolations(
        IEnumerable<Type> types,
        ArchitectureRuleOptions options,
        List<ArchitectureRuleViolation> violations)
    {
        // Only concrete classes that handle at least one IQuery<> request are checked.
        foreach (var handlerType in types.Where(type => type is { IsClass: true, IsAbstract: false } &&
            GetRequestHandlerInterfaces(type).Any(IsQueryHandlerInterface)))
        {
            // Every public instance constructor is inspected, so one parameter type repeated
            // across constructors is reported once per constructor.
            foreach (var constructor in handlerType.GetConstructors(BindingFlags.Public | BindingFlags.Instance))
            {
                foreach (var parameter in constructor.GetParameters())
                {
                    // Only the simple type name, less any generic arity suffix, is matched,
                    // case-insensitively: IOrderRepository, IRepository<Order> and orderunitofwork
                    // match; IRepositoryReader does not.
                    var dependencyName = parameter.ParameterType.Name.Split('`')[0];
                    // Each parameter produces at most one violation, naming one matching suffix
                    // even when several match.
                    var matchedSuffix = options.WriteDependencySuffixes.FirstOrDefault(
                        suffix => dependencyName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));

                    if (matchedSuffix is not null)
                    {
                        violations.Add(new ArchitectureRuleViolation(
                            QUERY_RULE,
                            handlerType.FullName ?? handlerType.Name,
                            $"Query handler dependency '{parameter.ParameterType.FullName}' matches write-side suffix '{matchedSuffix}'."));
                    }
                }
            }
        }
    }

    private static void AddDuplicateHandlerViolations(
        IEnumerable<Type> types,
        List<ArchitectureRuleViolation> violations)
    {
        // Grouping is by the closed interface, so two classes that both implement
        // IRequestHandler<GetOrderQuery, ErrorOr<Order>> form one group. The same request with
        // different response types falls into separate groups.
        var registrations = types
            .Where(type => type is { IsClass: true, IsAbstract: false })
            .SelectMany(handler => GetRequestHandlerInterfaces(handler)
                .Select(service => (Handler: handler, Service: service)))
            .GroupBy(registration => registration.Service);

        foreach (var registration in registrations.Where(static group =>
            group.Select(item => item.Handler).Distinct().Count() > 1))
        {
            // Names are sorted ordinally so the message does not depend on reflection order.
            var implementations = string.Join(
                ", ",
                registration.Select(item => item.Handler.FullName).Order(StringComparer.Ordinal));

            violations.Add(new ArchitectureRuleViolation(
                DUPLICATE_RULE,
                registration.Key.FullName ?? registration.Key.Name,
                $"More than one handler was found: {implementations}."));
        }
    }

    private static bool IsQueryHandlerInterface(Type handlerInterface) =>
        ImplementsOpenInterface(handlerInterface.GenericTypeArguments[0], typeof(IQuery<>));

    private static IEnumerable<Type> GetRequestHandlerInterfaces(Type type) =>
        type.GetInterfaces()
            .Where(interfaceType =>
                interfaceType.IsGenericType &&
                interfaceType.GetGenericTypeDefinition() == typeof(IRequestHandler<,>));

    private static bool ImplementsOpenInterface(Type type, Type openInterface) =>
        type.GetInterfaces().Any(interfaceType =>
            interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == openInterface);

    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException exception)
        {
            // Types that failed to load come back as null entries; OfType drops them, so one bad
            // type does not hide the rest of the assembly.
            return exception.Types.OfType<Type>();
        }
    }
}
