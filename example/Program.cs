using IDEA.TestExecutive.Core.Interfaces;
using Serilog;
using VisionRunner.ModelRecognition.Runner;
using VisionRunner.ModelRecognition.Utilities;
using VisionRunner.Models.Results;
using VisionRunner.Stubs;

// Plays the caller of the library: the readings file stands for the vision system, the Column=Value
// arguments describe the unit, and the database comes from TE_DATABASE_DIR.
if (args.Length == 0)
{
    Console.Error.WriteLine("Usage: dotnet run --project example -- <readings.csv> [Column=Value ...]");
    return 2;
}

Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();

var runner = new VisionModelRecognitionRunner();
runner.Initialize(new CsvVisionRunnerService(args[0]), new ArgumentsSearcherModel(args[1..]));

var script = await runner.RunVisionScriptMatchingAsync();
Console.WriteLine(script is null ? "No script matched." : $"Matched script: {script.Name}");

foreach (var (column, result) in runner.VisionResultDictionary ?? new Dictionary<string, VisionStepResult>())
    Console.WriteLine($"{column}: {VisionScriptParseUtilities.GetDataFromVisionStep(result, column)}");

Log.CloseAndFlush();
return script is null ? 1 : 0;

/// <summary>
/// Searcher model built from Column=Value arguments, its columns in the order given.
/// </summary>
internal sealed class ArgumentsSearcherModel(string[] arguments) : IScriptSearcherModel
{
    private readonly List<(string Column, string Value)> _columns =
        [.. arguments.Select(a => a.Split('=', 2)).Select(p => (p[0], p.Length > 1 ? p[1] : string.Empty))];

    /// <inheritdoc/>
    public IEnumerable<string> GetColumnNames() => _columns.Select(c => c.Column);

    /// <inheritdoc/>
    public string GetColumnData(string columnName) => _columns.First(c => c.Column == columnName).Value;
}
