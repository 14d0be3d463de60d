// Stand-in for System.Management (WMI): the members 002 calls. A searcher runs one WQL query,
// "SELECT <properties or *> FROM <class> [WHERE <property> LIKE '<pattern>']", against the classes of root\CIMV2 that
// Cimv2.cs answers from this machine; any other class throws ManagementException "Invalid class" as WMI does.
using System.Collections;
using System.Text.RegularExpressions;

namespace System.Management;

public class ManagementException(string message) : SystemException(message);

public class ManagementScope(string path)
{
    public string Path { get; } = path;

    /// <summary>Both namespaces 002 opens (root\CIMV2, root\wmi) exist on every Windows machine: nothing to connect.</summary>
    public void Connect() { }
}

public class ObjectQuery(string queryString)
{
    public string QueryString { get; } = queryString;
}

public class ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : IDisposable
{
    private static readonly Regex Wql = new(
        @"^\s*SELECT\s+(?<select>\*|\w+(\s*,\s*\w+)*)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<where>\w+)\s+LIKE\s+'(?<like>[^']*)')?\s*$",
        RegexOptions.IgnoreCase);

    public ManagementObjectCollection Get()
    {
        var wql = Wql.Match(query.QueryString);
        if (!wql.Success) throw new ManagementException("Invalid query");
        var instances = scope.Path.Equals(@"root\CIMV2", StringComparison.OrdinalIgnoreCase)
            ? Cimv2.Instances(wql.Groups["class"].Value)
            : null;
        if (instances == null) throw new ManagementException("Invalid class");

        if (wql.Groups["where"].Success)
        {
            var like = new Regex("^" + Regex.Escape(wql.Groups["like"].Value).Replace("%", ".*").Replace("_", ".") + "$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            instances = instances.Where(i => i.TryGetValue(wql.Groups["where"].Value, out var v) && like.IsMatch(v?.ToString() ?? "")).ToList();
        }
        var select = wql.Groups["select"].Value.Split(',', StringSplitOptions.TrimEntries);
        return new ManagementObjectCollection(instances.Select(i => new ManagementObject(select[0] == "*"
            ? i
            : select.ToDictionary(p => p, p => i.TryGetValue(p, out var v) ? v : throw new ManagementException("Invalid query"),
                StringComparer.OrdinalIgnoreCase))).ToList());
    }

    public void Dispose() { }
}

public class ManagementObjectCollection(IReadOnlyList<ManagementObject> objects) : IEnumerable<ManagementObject>, IDisposable
{
    public IEnumerator<ManagementObject> GetEnumerator() => objects.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose() { }
}

public class ManagementObject(IReadOnlyDictionary<string, object?> properties) : IDisposable
{
    /// <summary>A property the object does not have throws "Not found", as WMI does.</summary>
    public object? this[string propertyName] =>
        properties.TryGetValue(propertyName, out var value) ? value : throw new ManagementException("Not found");

    public IEnumerable<PropertyData> Properties => properties.Select(p => new PropertyData(p.Key, p.Value));

    public void Dispose() { }
}

public class PropertyData(string name, object? value)
{
    public string Name { get; } = name;
    public object? Value { get; } = value;
}
