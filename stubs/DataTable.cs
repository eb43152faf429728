// Stand-in for the maker's IDEA.TestExecutive.DB library, which no registry serves: only the members this project calls.
namespace IDEA.TestExecutive.DB;

/// <summary>
/// A table of the test-executive database. Its first column is the key column.
/// </summary>
public class DataTable(string name)
{
    /// <summary>
    /// Gets the name of the table.
    /// </summary>
    public string Name { get; } = name;

    /// <summary>
    /// Gets or sets the columns, the key column first. Empty until the table is loaded.
    /// </summary>
    public List<DataColumn> Columns { get; set; } = [];

    /// <summary>
    /// Gets or sets the keys, one a row. Empty until the column data is loaded.
    /// </summary>
    public List<DataKey> Keys { get; set; } = [];

    /// <summary>
    /// Gets the key column.
    /// </summary>
    public DataColumn KeyColumn => Columns[0];

    /// <summary>
    /// Gets the column of the given name, or null.
    /// </summary>
    public DataColumn? GetColumn(string name) => Columns.FirstOrDefault(c => c.Name == name);

    /// <summary>
    /// Gets the keys of the table.
    /// </summary>
    public IEnumerable<DataKey> GetDataKeys() => Keys;
}

/// <summary>
/// A column of a <see cref="DataTable"/>.
/// </summary>
public class DataColumn(string name)
{
    /// <summary>
    /// Gets the name of the column.
    /// </summary>
    public string Name { get; } = name;

    /// <summary>
    /// Gets or sets the values of the column, one a row.
    /// </summary>
    public List<DataValue> DataValues { get; set; } = [];

    /// <summary>
    /// Gets the values of the column that equal the text.
    /// </summary>
    public IEnumerable<DataValue> SearchDataValues(string text, bool ignoreCase) =>
        DataValues.Where(v => string.Equals(v.Value, text, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
}

/// <summary>
/// The key of a row of a <see cref="DataTable"/>.
/// </summary>
public class DataKey(string value)
{
    /// <summary>
    /// Gets the key value.
    /// </summary>
    public string Value { get; } = value;

    /// <summary>
    /// Gets or sets the values of the row, one a column.
    /// </summary>
    public List<DataValue> RowValues { get; set; } = [];
}

/// <summary>
/// A cell of a <see cref="DataTable"/>.
/// </summary>
public class DataValue(DataKey key, string columnName, string value)
{
    /// <summary>
    /// Gets the key of the cell's row.
    /// </summary>
    public DataKey Key { get; } = key;

    /// <summary>
    /// Gets the name of the cell's column.
    /// </summary>
    public string ColumnName { get; } = columnName;

    /// <summary>
    /// Gets the text of the cell.
    /// </summary>
    public string Value { get; } = value;
}

/// <summary>
/// A test script of the test-executive database.
/// </summary>
public class Script(string name)
{
    /// <summary>
    /// Gets the name of the script.
    /// </summary>
    public string Name { get; } = name;
}

/// <summary>
/// Extensions of script collections.
/// </summary>
public static class ScriptCollectionExtensions
{
    /// <summary>
    /// Gets the script of the given name, or null.
    /// </summary>
    public static Script? GetElement(this IEnumerable<Script> scripts, string name) => scripts.FirstOrDefault(s => s.Name == name);
}
