// Stand-in for the maker's IDEA.TestExecutive.DB library, which no registry serves. The test-executive database
// server can't be had, so this replacement reads a folder: each "<table name>.csv" is a table (first line the
// column names, the first column the key column, one row a line, values separated by commas), and the files of
// its "Scripts" sub-folder are the existing scripts, named by file name without extension.
using IDEA.TestExecutive.DB.Interfaces;

namespace IDEA.TestExecutive.DB.Services;

/// <summary>
/// The test-executive database, read from a folder.
/// </summary>
public class TEDatabaseService : ITEDatabaseService
{
    /// <summary>
    /// The name of the table of model parameters.
    /// </summary>
    public const string ModelParameterTableName = "Model Parameters";

    private readonly string _folder;

    /// <summary>
    /// Initializes a new instance on the folder named by the environment variable TE_DATABASE_DIR, else "Database".
    /// </summary>
    public TEDatabaseService()
        : this(Environment.GetEnvironmentVariable("TE_DATABASE_DIR") is { Length: > 0 } folder ? folder : "Database")
    {
    }

    /// <summary>
    /// Initializes a new instance on the given folder.
    /// </summary>
    public TEDatabaseService(string folder)
    {
        _folder = folder;
    }

    /// <inheritdoc/>
    public IEnumerable<DataTable> DataTables =>
        Directory.Exists(_folder) ? Directory.GetFiles(_folder, "*.csv").Select(f => new DataTable(Path.GetFileNameWithoutExtension(f))) : [];

    /// <inheritdoc/>
    public void LoadTable(ref DataTable table)
    {
        table.Columns = [.. ReadLines(table).First().Select(name => new DataColumn(name))];
    }

    /// <inheritdoc/>
    public void LoadColumnData(DataTable table)
    {
        var rows = ReadLines(table).Skip(1).ToList();
        table.Keys = [.. rows.Select(row => new DataKey(row[0]))];
        for (int i = 0; i < table.Columns.Count; i++)
        {
            var column = table.Columns[i];
            column.DataValues = [.. rows.Select((row, n) => new DataValue(table.Keys[n], column.Name, Cell(row, i)))];
        }
    }

    /// <inheritdoc/>
    public void LoadKeysRowValues(DataTable table)
    {
        var rows = ReadLines(table).Skip(1).ToList();
        foreach (var key in table.Keys)
        {
            var row = rows.FirstOrDefault(r => r[0] == key.Value) ?? [];
            key.RowValues = [.. table.Columns.Select((column, i) => new DataValue(key, column.Name, Cell(row, i)))];
        }
    }

    /// <inheritdoc/>
    public DataTable? GetModelParameterTable() => DataTables.FirstOrDefault(t => t.Name == ModelParameterTableName);

    /// <inheritdoc/>
    public IEnumerable<Script> GetExistingScripts()
    {
        var scriptFolder = Path.Combine(_folder, "Scripts");
        return Directory.Exists(scriptFolder) ? Directory.GetFiles(scriptFolder).Select(f => new Script(Path.GetFileNameWithoutExtension(f))) : [];
    }

    private IEnumerable<string[]> ReadLines(DataTable table) =>
        File.ReadAllLines(Path.Combine(_folder, table.Name + ".csv"))
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .Select(line => line.Split(',').Select(cell => cell.Trim()).ToArray());

    private static string Cell(string[] row, int index) => index < row.Length ? row[index] : string.Empty;
}
