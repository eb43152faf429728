// Stand-in for the maker's IDEA.TestExecutive.DB library, which no registry serves: only the members this project calls.
namespace IDEA.TestExecutive.DB.Interfaces;

/// <summary>
/// The test-executive database.
/// </summary>
public interface ITEDatabaseService
{
    /// <summary>
    /// Gets the tables of the database, named but not loaded.
    /// </summary>
    IEnumerable<DataTable> DataTables { get; }

    /// <summary>
    /// Loads the columns of the table.
    /// </summary>
    void LoadTable(ref DataTable table);

    /// <summary>
    /// Loads the keys and the column values of the table.
    /// </summary>
    void LoadColumnData(DataTable table);

    /// <summary>
    /// Loads the row values of each key of the table.
    /// </summary>
    void LoadKeysRowValues(DataTable table);

    /// <summary>
    /// Gets the "Model Parameters" table, not loaded, or null when there is none.
    /// </summary>
    DataTable? GetModelParameterTable();

    /// <summary>
    /// Gets the existing scripts.
    /// </summary>
    IEnumerable<Script> GetExistingScripts();
}
