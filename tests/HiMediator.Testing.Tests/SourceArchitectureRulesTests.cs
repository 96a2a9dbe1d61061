/*
 * Runs SourceArchitectureRules over .cs files that each test writes into its own temporary folder,
 * which Dispose deletes afterwards. The tests cover the catch, throw and Value rules, the
 * reporting order, the skipped build folders, per-file allowances, and the narrower catch check
 * that reads only application paths.
 */
namespace HiMediator.Testing.Tests;

public sealed class SourceArchitectureRulesTests : IDisposable
{
    private const string CATCH = "try { } catch { }";
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets a fresh, empty folder.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("himediator-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public void Evaluate_ReportsCatchThrowAndValue()
    {
        Write("Orders.cs", "try { throw new X(); } catch { var v = result.Value; }");

        var violations = SourceArchitectureRules.Evaluate(_root).Violations;

        // One file that contains all three constructs yields one violation per rule, in catch,
        // throw, value order.
        Assert.Equal(
            [SourceArchitectureRules.CATCH_RULE, SourceArchitectureRules.THROW_RULE, SourceArchitectureRules.VALUE_RULE],
            violations.Select(violation => violation.Rule));
        Assert.All(violations, violation => Assert.Equal("Orders.cs", violation.Subject));
    }

    [Fact]
    public void Evaluate_ReportsOncePerFileInOrdinalOrderAndSkipsBuildFolders()
    {
        // a.cs holds two catches but is reported once. "B.cs" sorts first because ordinal order
        // puts uppercase 'B' before 'a'. bin, obj (even when nested under src) and .git are never
        // reported.
        Write("a.cs", CATCH + CATCH);
        Write("B.cs", CATCH);
        Write("bin/c.cs", CATCH);
        Write("src/obj/c.cs", CATCH);
        Write(".git/c.cs", CATCH);

        Assert.Equal(["B.cs", "a.cs"], SourceArchitectureRules.Evaluate(_root).Violations.Select(violation => violation.Subject));
    }

    [Fact]
    public void Allow_SuppressesOneFileAndRule()
    {
        Write("Sub/Boundary.cs", CATCH + "throw new X();");

        var violation = Assert.Single(SourceArchitectureRules.Evaluate(
            _root,
            options => options.Allow(@"sub\BOUNDARY.cs", SourceArchitectureRules.CATCH_RULE, "the one boundary")).Violations);

        Assert.Equal(SourceArchitectureRules.THROW_RULE, violation.Rule);
        var options = new SourceArchitectureRuleOptions();
        // Allow must reject an unknown rule, a blank reason, an absolute path and a path that
        // contains "..".
        Assert.Throws<ArgumentException>(() => options.Allow("a.cs", "unknown_rule", "reason"));
        Assert.Throws<ArgumentException>(() => options.Allow("a.cs", SourceArchitectureRules.CATCH_RULE, " "));
        Assert.Throws<ArgumentException>(() => options.Allow(Path.Combine(_root, "a.cs"), SourceArchitectureRules.CATCH_RULE, "reason"));
        Assert.Throws<ArgumentException>(() => options.Allow("src/../a.cs", SourceArchitectureRules.CATCH_RULE, "reason"));
    }

    [Fact]
    public void Scans_RefuseAMissingRoot()
    {
        var missing = Path.Combine(_root, "missing");

        Assert.Throws<DirectoryNotFoundException>(() => SourceArchitectureRules.Evaluate(missing));
        Assert.Throws<DirectoryNotFoundException>(() => SourceArchitectureRules.CheckForbiddenCatchStatements(missing));
    }

    [Fact]
    public void CheckForbiddenCatchStatements_ReportsCatchInApplicationSource()
    {
        Write("Application/Orders.cs", CATCH);

        var violation = Assert.Single(SourceArchitectureRules.CheckForbiddenCatchStatements(_root).Violations);

        // The subject is the path relative to the root, written with forward slashes.
        Assert.Equal((SourceArchitectureRules.CATCH_RULE, "Application/Orders.cs"), (violation.Rule, violation.Subject));
    }

    [Fact]
    public void CheckForbiddenCatchStatements_ReadsOnlyApplicationPathsThatAreNotExcluded()
    {
        Write("Domain/Order.cs", CATCH);
        Write("Handlers/Adapter.cs", CATCH);
        Write("Infrastructure/Store.cs", CATCH);

        // Domain is read and reported, Handlers/Adapter.cs is excluded despite the different case,
        // and Infrastructure is not reported at all.
        var violation = Assert.Single(SourceArchitectureRules.CheckForbiddenCatchStatements(_root, ["handlers/adapter.cs"]).Violations);

        Assert.Equal("Domain/Order.cs", violation.Subject);
    }

    private void Write(string relativePath, string source)
    {
        var path = Path.Combine(_root, relativePath);
        // Creates the parent folders that nested paths such as src/obj/c.cs need.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, source);
    }
}
