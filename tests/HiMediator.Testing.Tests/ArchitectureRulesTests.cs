/*
 * Checks ArchitectureRules against the sample types in this test assembly, choosing the Clean or
 * Broken sample namespace through IncludeNamespacePrefix. The tests pin down the rule names, the
 * order and subjects of violations, the format of the EnsureSuccess message, how an added
 * write-dependency suffix widens a rule, and that each rule can be disabled only with a non-blank
 * justification.
 */
using System.Reflection;
using Broken = HiMediator.Testing.Tests.Samples.Broken;

namespace HiMediator.Testing.Tests;

public sealed class ArchitectureRulesTests
{
    private const string CLEAN = "HiMediator.Testing.Tests.Samples.Clean";
    private const string BROKEN = "HiMediator.Testing.Tests.Samples.Broken";
    /// <summary>
    /// Only the test assembly is scanned, so the types in Samples.cs are the subjects, and the
    /// namespace prefix picks which set counts.
    /// </summary>
    private static readonly Assembly[] ASSEMBLIES = [typeof(ArchitectureRulesTests).Assembly];

    [Fact]
    public void Evaluate_PassesCleanSamplesAndListsBreaches()
    {
        ArchitectureRules.Evaluate(ASSEMBLIES, options => options.IncludeNamespacePrefix(CLEAN)).EnsureSuccess();

        var result = ArchitectureRules.Evaluate(ASSEMBLIES, options => options.IncludeNamespacePrefix(BROKEN));

        var exception = Assert.Throws<InvalidOperationException>(result.EnsureSuccess);
        Assert.Contains(
            $"- [handlers_return_error_or] {typeof(Broken.PlaceOrderHandler).FullName}: Application request handlers must return ErrorOr<T>",
            exception.Message);
        // The message must have exactly one more line than there are violations, so each violation
        // has to fit on a single line.
        Assert.Equal(result.Violations.Count + 1, exception.Message.Split(Environment.NewLine).Length);
    }

    [Fact]
    public void Evaluate_ReportsEachRuleWithItsSubjectInFixedOrder()
    {
        var violations = ArchitectureRules.Evaluate(ASSEMBLIES, options => options.IncludeNamespacePrefix(BROKEN)).Violations;

        // GetOrderHandler is expected twice, which matches its two write-side constructor
        // parameters. The duplicate-handler subject is the closed IRequestHandler interface, not a
        // handler class.
        Assert.Equal(
            [
                ("handlers_return_error_or", typeof(Broken.PlaceOrderHandler).FullName),
                ("request_names_follow_cqrs_conventions", typeof(Broken.PlaceOrder).FullName),
                ("queries_do_not_depend_on_write_services", typeof(Broken.GetOrderHandler).FullName),
                ("queries_do_not_depend_on_write_services", typeof(Broken.GetOrderHandler).FullName),
                ("one_handler_per_request", typeof(IRequestHandler<Broken.GetOrderQuery, Results.ErrorOr<int>>).FullName)
            ],
            violations.Select(violation => (violation.Rule, (string?)violation.Subject)));
        // AnotherGetOrderHandler comes before GetOrderHandler, which is the alphabetical order of
        // their full names.
        Assert.Equal(
            $"More than one handler was found: {typeof(Broken.AnotherGetOrderHandler).FullName}, {typeof(Broken.GetOrderHandler).FullName}.",
            violations[4].Message);
    }

    [Fact]
    public void Options_NarrowAndWidenTheRules()
    {
        // The Clean set passes under the defaults, so its single violation here comes from
        // IOrderReader matching the added 'Reader' suffix.
        var violation = Assert.Single(ArchitectureRules.Evaluate(
            ASSEMBLIES,
            options => options.IncludeNamespacePrefix(CLEAN).AddWriteDependencySuffix("Reader")).Violations);

        Assert.Equal("queries_do_not_depend_on_write_services", violation.Rule);
        Assert.Contains("'Reader'", violation.Message);
    }

    [Fact]
    public void Disable_TurnsEachRuleOffOnlyWithAJustification()
    {
        var result = ArchitectureRules.Evaluate(ASSEMBLIES, options => options
            .IncludeNamespacePrefix(BROKEN)
            .DisableResultTypeRule("migrating")
            .DisableRequestNamingRule("legacy names")
            .DisableQueryWriteDependencyRule("read model is the write model")
            .DisableDuplicateHandlerRule("decorated handler"));

        // Disabling all four rules clears every Broken breach, and each Disable call must throw on
        // a whitespace-only justification.
        Assert.True(result.IsSuccess);
        var options = new ArchitectureRuleOptions();
        Assert.Throws<ArgumentException>(() => options.DisableResultTypeRule(" "));
        Assert.Throws<ArgumentException>(() => options.DisableRequestNamingRule(" "));
        Assert.Throws<ArgumentException>(() => options.DisableQueryWriteDependencyRule(" "));
        Assert.Throws<ArgumentException>(() => options.DisableDuplicateHandlerRule(" "));
    }
}
