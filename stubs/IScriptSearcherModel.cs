// Stand-in for the maker's IDEA.TestExecutive.Core library, which no registry serves: only the members this project calls.
namespace IDEA.TestExecutive.Core.Interfaces;

/// <summary>
/// Describes the unit under test by values of the columns of the "Model Parameters" table.
/// </summary>
public interface IScriptSearcherModel
{
    /// <summary>
    /// Gets the names of the columns to search, in search order.
    /// </summary>
    IEnumerable<string> GetColumnNames();

    /// <summary>
    /// Gets the value to search in the column of the given name.
    /// </summary>
    string GetColumnData(string columnName);
}
