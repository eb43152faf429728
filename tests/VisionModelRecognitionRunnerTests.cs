/*
 * Tests the model-recognition runner against a temporary folder database and a vision system that
 * answers from a CSV readings file. Each test instance writes a "Model Parameters" table of four
 * scripts, a "Vision Model Recognition" table of three steps and an empty file per script, and
 * deletes the folder in Dispose. Vision rewrites the readings file with the revision, hole count
 * and heatsink verdict a test needs, and Searcher supplies the column filter. The global Serilog
 * logger is swapped for a sink into _logEvents, so the parse test can check which calls logged an
 * error.
 */
using IDEA.TestExecutive.Core.Interfaces;
using IDEA.TestExecutive.DB.Services;
using IDEA.Vision.Models;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using VisionRunner.ModelRecognition.Runner;
using VisionRunner.ModelRecognition.Utilities;
using VisionRunner.Models.Results;
using VisionRunner.Stubs;
using Xunit;
using static VisionRunner.ModelRecognition.Runner.VisionModelRecognitionRunner;

// The tests swap the global Serilog logger, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VisionRunner.ModelRecognition.Tests;

public class VisionModelRecognitionRunnerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder and file changes
    /// such as a deleted script don't reach other tests.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("model-recognition-").FullName;
    private readonly List<LogEvent> _logEvents = [];

    public VisionModelRecognitionRunnerTests()
    {
        // Replaced in every constructor, so _logEvents holds only the events of the current test.
        Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(new ListSink(_logEvents)).CreateLogger();

        // Script is the key column; Family=Controller keeps the first three rows, which then
        // differ only by Revision, Holes and Heatsink.
        File.WriteAllLines(Path.Combine(_folder, "Model Parameters.csv"),
        [
            "Script,Family,Revision,Holes,Heatsink",
            "CTRL-R2-4H,Controller,2,4,false",
            "CTRL-R2-6H,Controller,2,6,true",
            "CTRL-R3-6H,Controller,3,6,true",
            "PSU-R2-4H,Power,2,4,true",
        ]);
        // Only the Heatsink row sets Skip on Unique Model; blank option cells are left to fall
        // back to their defaults.
        File.WriteAllLines(Path.Combine(_folder, "Vision Model Recognition.csv"),
        [
            "Parameter,Model Name,Process Name,Step Name,Position,Skip on Unique Model,Use Fiducial,Show Image,Nest",
            "Heatsink,Board,Inspect,Find Heatsink,3,true,,,",
            "Holes,Board,Inspect,Count Holes,2,,true,,1",
            "Revision,Board,Inspect,Read Revision,1,,,,",
        ]);
        // A script exists only if a file of its name is here, whatever the extension.
        Directory.CreateDirectory(Path.Combine(_folder, "Scripts"));
        foreach (var script in new[] { "CTRL-R2-4H", "CTRL-R2-6H", "CTRL-R3-6H", "PSU-R2-4H" })
            File.WriteAllText(Path.Combine(_folder, "Scripts", script + ".seq"), string.Empty);
    }

    /// <summary>
    /// The recursive delete also removes the readings file and the script files.
    /// </summary>
    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void Initialize_RequiresRunnerAndSearcher_AndDefaultsToDatabaseService()
    {
        var runner = new VisionModelRecognitionRunner();
        var vision = Vision("2", "6", "true");
        var searcher = new Searcher(("Family", "Controller"));

        // Before Initialize, a run gives null rather than throwing.
        Assert.Null(runner.RunVisionScriptMatching());
        Assert.Throws<ArgumentNullException>(() => runner.Initialize(null!, searcher));
        Assert.Throws<ArgumentNullException>(() => runner.Initialize(vision, null!));

        runner.Initialize(vision, searcher);

        Assert.True(runner.IsInitialized);
        // Without a database argument, the runner builds a TEDatabaseService, which reads
        // TE_DATABASE_DIR or else "Database".
        Assert.IsType<TEDatabaseService>(runner.Context);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task RunVisionScriptMatching_NarrowsToOneScript_AndStoresReadings(bool runAsync)
    {
        var runner = new VisionModelRecognitionRunner();
        runner.Initialize(Vision("2", "6", "true"), new Searcher(("Family", "Controller")), new TEDatabaseService(_folder));

        var script = runAsync ? await runner.RunVisionScriptMatchingAsync() : runner.RunVisionScriptMatching();

        // Revision 2 leaves CTRL-R2-4H and CTRL-R2-6H, 6 holes leave CTRL-R2-6H, and the flagged heatsink step is skipped.
        Assert.Equal("CTRL-R2-6H", script?.Name);
        // The skipped heatsink step leaves no entry; Order makes the check independent of
        // dictionary order.
        Assert.Equal(["Holes", "Revision"], runner.VisionResultDictionary!.Keys.Order());
        // Holes comes from an ImageMetrology step, so the text "6" is returned as the int 6.
        Assert.Equal(6, VisionScriptParseUtilities.GetDataFromVisionStep(runner.VisionResultDictionary["Holes"], "Holes"));
    }

    [Fact]
    public void TryGetMatchedScript_SkipsOnlyTheFlaggedStep_OnceOneCandidateIsLeft()
    {
        List<VisionRecognitionInputData> steps =
        [
            new("Holes", "Board", "Inspect", "Count Holes", 1, false, false, false, 0),
            new("Heatsink", "Board", "Inspect", "Find Heatsink", 2, true, false, false, 0),
            new("Revision", "Board", "Inspect", "Read Revision", 3, false, false, false, 0),
        ];
        var vision = Vision("3", "4", "true");
        vision.UpdateContext();

        // 4 holes leave CTRL-R2-4H alone; the heatsink step is passed over, but revision 3 still rejects it.
        Assert.False(TryGetMatchedScript(vision, new Searcher(("Family", "Controller")), new TEDatabaseService(_folder), steps, out var script, out var readings));
        Assert.Null(script);
        // Readings are returned even when no script matched, so both values read are still there.
        Assert.Equal(["Holes", "Revision"], readings!.Keys.Order());
    }

    [Fact]
    public void TryGetMatchedScript_FailsUnlessExactlyOneExistingScriptIsLeft()
    {
        var vision = Vision("2", "6", "true");
        var context = new TEDatabaseService(_folder);

        // Controller leaves three scripts and no steps to narrow them, Sensor leaves none, and
        // Voltage is not a column of the table.
        Assert.False(TryGetMatchedScript(vision, new Searcher(("Family", "Controller")), context, [], out _, out _));
        Assert.False(TryGetMatchedScript(vision, new Searcher(("Family", "Sensor")), context, [], out _, out _));
        Assert.False(TryGetMatchedScript(vision, new Searcher(("Voltage", "5")), context, [], out _, out _));

        // " power " still finds "Power", so the search value is trimmed and compared without
        // regard to case.
        Assert.True(TryGetMatchedScript(vision, new Searcher(("Family", " power ")), context, [], out var script, out _));
        Assert.Equal("PSU-R2-4H", script?.Name);

        File.Delete(Path.Combine(_folder, "Scripts", "PSU-R2-4H.seq"));
        // Once its script file is gone, the one remaining row no longer counts as a match.
        Assert.False(TryGetMatchedScript(vision, new Searcher(("Family", "Power")), context, [], out script, out _));
        Assert.Null(script);
    }

    [Fact]
    public void GetParsedValue_GivesTheDefault_AndLogsOnlyUnparseableText()
    {
        Dictionary<string, string> row = new() { ["Nest"] = "3", ["Show Image"] = "True", ["Use Fiducial"] = "yes", ["Position"] = "" };

        Assert.Equal(3, GetParsedValue(row, "Nest", 0));
        Assert.True(GetParsedValue(row, "Show Image", false));
        Assert.Equal(7, GetParsedValue(row, "Missing", 7));
        // Empty text gives the default without logging, unlike "yes" below.
        Assert.Equal(5, GetParsedValue(row, "Position", 5));
        Assert.DoesNotContain(_logEvents, e => e.Level >= LogEventLevel.Error);

        // "yes" doesn't parse as a bool, so the default true comes back and an error is logged.
        Assert.True(GetParsedValue(row, "Use Fiducial", true));
        Assert.Contains(_logEvents, e => e.Level == LogEventLevel.Error);
    }

    [Fact]
    public void GetDataFromVisionStep_ReadsTheValueOrVerdictByProcessType()
    {
        static VisionStepResult Result(ProcessType type, object value) =>
            new() { DetailedResult = new() { ProcessType = type, Judgement = new() { Value = value, Result = true } } };

        Assert.Equal(42, VisionScriptParseUtilities.GetDataFromVisionStep(Result(ProcessType.ImageMetrology, "42"), "Holes"));
        // 12.5 from an OCR step isn't a whole number, so -1; a PassFail step gives its verdict,
        // whatever its value.
        Assert.Equal(-1, VisionScriptParseUtilities.GetDataFromVisionStep(Result(ProcessType.OCR, 12.5), "Revision"));
        Assert.Equal(true, VisionScriptParseUtilities.GetDataFromVisionStep(Result(ProcessType.PassFail, "12"), "Heatsink"));
        // A detailed result without a judgement gives -1, while no detailed result at all gives an
        // empty string.
        Assert.Equal(-1, VisionScriptParseUtilities.GetDataFromVisionStep(new() { DetailedResult = new() }, "Holes"));
        Assert.Equal(string.Empty, VisionScriptParseUtilities.GetDataFromVisionStep(new(), "Holes"));
    }

    private CsvVisionRunnerService Vision(string revision, string holes, string heatsink)
    {
        var readingsFile = Path.Combine(_folder, "readings.txt");
        // The header line is skipped on UpdateContext; each step is found by model, process and
        // step name, so a run needs UpdateContext first.
        File.WriteAllLines(readingsFile,
        [
            "Model Name,Process Name,Step Name,Process Type,Value,Result",
            $"Board,Inspect,Read Revision,OCR,{revision},true",
            $"Board,Inspect,Count Holes,ImageMetrology,{holes},true",
            $"Board,Inspect,Find Heatsink,PassFail,0,{heatsink}",
        ]);
        return new CsvVisionRunnerService(readingsFile);
    }

    private sealed class Searcher(params (string Column, string Value)[] columns) : IScriptSearcherModel
    {
        public IEnumerable<string> GetColumnNames() => columns.Select(c => c.Column);

        /// <summary>
        /// First throws for a column not given to the constructor.
        /// </summary>
        public string GetColumnData(string columnName) => columns.First(c => c.Column == columnName).Value;
    }

    private sealed class ListSink(List<LogEvent> events) : ILogEventSink
    {
        public void Emit(LogEvent logEvent) => events.Add(logEvent);
    }
}
