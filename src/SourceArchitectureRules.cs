using System.Text.RegularExpressions;

namespace HiMediator.Testing;

/// <summary>
/// Configures the local static source-file architecture rules.
/// </summary>
public sealed class SourceArchitectureRuleOptions
{
    private readonly Dictionary<(string Path, string Rule), string> _exceptions = new();

    /// <summary>
    /// Allows a specific relative file and rule with a mandatory non-empty reason.
    /// </summary>
    public SourceArchitectureRuleOptions Allow(string relativePath, string rule, string justification)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(relativePath);
        ArgumentException.ThrowIfNullOrWhiteSpace(justification);
        if (rule is not (SourceArchitectureRules.CATCH_RULE or SourceArchitectureRules.THROW_RULE or SourceArchitectureRules.VALUE_RULE))
        {
            throw new ArgumentException("Unknown source architecture rule.", nameof(rule));
        }

        // Rooted paths and ".." segments are rejected, so an exception always names a file under
        // the scanned root.
        if (Path.IsPathRooted(relativePath) || relativePath.Split('/', '\\').Contains("..", StringComparer.Ordinal))
        {
            throw new ArgumentException("An exception must identify a relative path within the source root.", nameof(relativePath));
        }

        // Normalizing makes keys ignore case and separator style: "App\Foo.cs" and "app/foo.cs"
        // are the same entry. A repeated Allow replaces the earlier justification.
        _exceptions[(Normalize(relativePath), rule)] = justification;
        return this;
    }

    internal bool IsAllowed(string relativePath, string rule) => _exceptions.ContainsKey((Normalize(relativePath), rule));

    private static string Normalize(string path) => path.Replace('\\', '/').ToUpperInvariant();
}

/// <summary>
/// Performs bounded, deterministic source scans for application decisions that should be ErrorOr or explicitly reviewed.
/// </summary>
public static class SourceArchitectureRules
{
    public const string CATCH_RULE = "application_source_uses_errors_as_values";
    public const string THROW_RULE = "application_source_has_no_throw";
    public const string VALUE_RULE = "result_value_access_is_reviewed";

    /// <summary>
    /// The one-second timeout makes a pathological file throw RegexMatchTimeoutException instead of
    /// stalling. Word boundaries keep "catcher" from matching.
    /// </summary>
    private static readonly Regex CATCH_PATTERN = new(@"\bcatch\b", RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));
    /// <summary>
    /// Only "throw new" is matched; a bare "throw;" or "throw ex;" is not.
    /// </summary>
    private static readonly Regex THROW_PATTERN = new(@"\bthrow\s+new\b", RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));
    /// <summary>
    /// The trailing boundary keeps ".ValueType" from matching. Any ".Value" counts, whatever its
    /// type, including text in comments and strings.
    /// </summary>
    private static readonly Regex VALUE_PATTERN = new(@"\.\s*Value\b", RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

    /// <summary>
    /// Scans files in deterministic path order after ignoring build/cache directories. Catch, throw-new, and direct ErrorOr <c>.Value</c> access are reported for every scanned file; intentionally lexical, so callers add reviewable file-specific exceptions for comments or targeted source sets.
    /// </summary>
    public static ArchitectureRuleResult Evaluate(
        string rootDirectory,
        Action<SourceArchitectureRuleOptions>? configure = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(rootDirectory);
        var root = Path.GetFullPath(rootDirectory);
        if (!Directory.Exists(root)) throw new DirectoryNotFoundException(root);

        var options = new SourceArchitectureRuleOptions();
        configure?.Invoke(options);
        var violations = new List<ArchitectureRuleViolation>();

        // Ordinal sorting keeps the order of violations the same on every file system.
        foreach (var file in Directory.EnumerateFiles(root, "*.cs", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
        {
            var relativePath = Path.GetRelativePath(root, file);
            // Segment names are compared exactly and case-sensitively, so "Bin" or "objects" are
            // still scanned.
            if (relativePath.Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar])
                .Any(segment => segment is "bin" or "obj" or ".git"))
            {
                continue;
            }

            var source = File.ReadAllText(file);
            // This policy catalogs decisions; expected failures belong in ErrorOr. Boundaries/adapters must explicitly allow local catch/throw/value.
            AddViolation(CATCH_RULE, CATCH_PATTERN, "Move catch to an adapter or the single reviewed application boundary.");
            AddViolation(THROW_RULE, THROW_PATTERN, "Return ErrorOr for expected failures; allow programmer-error throws only after review.");
            AddViolation(VALUE_RULE, VALUE_PATTERN, "Prefer Match/TryGetValue; direct Value access needs a reviewed guard and file-specific exception.");

            void AddViolation(string rule, Regex pattern, string message)
            {
                // The allow check runs first, and each rule reports a file at most once however
                // many matches it has.
                if (!options.IsAllowed(relativePath, rule) && pattern.IsMatch(source))
                {
                    violations.Add(new ArchitectureRuleViolation(rule, relativePath, message));
                }
            }
        }

        return new ArchitectureRuleResult(violations.AsReadOnly());
    }

    /// <summary>
    /// Scans likely application sources (paths containing Application, Domain, or Handlers) 
    /// for forbidden catch statements, excluding specified paths. Returns violations; use exclusions for boundaries/adapters.
    /// </summary>
    public static ArchitectureRuleResult CheckForbiddenCatchStatements(
        string rootDirectory, 
        IEnumerable<string>? excludedRelativePaths = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(rootDirectory);
        var root = Path.GetFullPath(rootDirectory);
        if (!Directory.Exists(root)) throw new DirectoryNotFoundException(root);

        // Exclusions must match the relative path exactly as GetRelativePath returns it on the
        // current OS, ignoring case.
        var excludedPaths = new HashSet<string>(excludedRelativePaths ?? [], StringComparer.OrdinalIgnoreCase);
        var violations = new List<ArchitectureRuleViolation>();

        foreach (var file in Directory.EnumerateFiles(root, "*.cs", SearchOption.AllDirectories))
        {
            var relativePath = Path.GetRelativePath(root, file);
            if (excludedPaths.Contains(relativePath) || !IsApplicationSource(relativePath))
            {
                continue;
            }

            var source = File.ReadAllText(file);
            if (CATCH_PATTERN.IsMatch(source))
            {
                violations.Add(new ArchitectureRuleViolation(
                    CATCH_RULE,
                    relativePath,
                    "Expected failures must be returned as ErrorOr values; catch is allowed only at configured boundaries and adapters."));
            }
        }

        return new ArchitectureRuleResult(violations.AsReadOnly());
    }

    private static bool IsApplicationSource(string relativePath)
    {
        // This is a substring test on the whole relative path, so "src/MyDomainTools/x.cs" counts
        // as application source.
        return relativePath.Contains("Application", StringComparison.OrdinalIgnoreCase) ||
               relativePath.Contains("Domain", StringComparison.OrdinalIgnoreCase) ||
               relativePath.Contains("Handlers", StringComparison.OrdinalIgnoreCase);
    }
}
