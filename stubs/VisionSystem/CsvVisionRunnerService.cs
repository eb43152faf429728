// Stand-in for the vision system, a device that can't be had here: it answers each step with a reading from a CSV
// file with the columns "Model Name,Process Name,Step Name,Process Type,Value,Result". It implements the library's
// own interface, so the example and the tests compile it rather than the stubs project.
using IDEA.Vision.Models;
using VisionRunner.Models.Commands;
using VisionRunner.Models.Results;
using VisionRunner.Services;

namespace VisionRunner.Stubs;

/// <summary>
/// A vision system that reads its readings from a CSV file.
/// </summary>
public class CsvVisionRunnerService(string readingsFile) : IVisionRunnerService
{
    private List<string[]> _readings = [];

    /// <inheritdoc/>
    public bool IsOpen => File.Exists(readingsFile);

    /// <inheritdoc/>
    public void Cleanup()
    {
        _readings = [];
    }

    /// <inheritdoc/>
    public void UpdateContext()
    {
        _readings = [.. File.ReadAllLines(readingsFile).Skip(1)
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .Select(line => line.Split(',').Select(cell => cell.Trim()).ToArray())];
    }

    /// <inheritdoc/>
    public VisionStepResult? RunStep(StepRunningOptions options)
    {
        var reading = _readings.FirstOrDefault(r => r[0] == options.ModelName && r[1] == options.ProcName && r[2] == options.VstepName);
        if (reading is null)
            return null;

        return new VisionStepResult
        {
            DetailedResult = new TransportableVisionStepResult
            {
                ProcessType = Enum.Parse<ProcessType>(reading[3], ignoreCase: true),
                Judgement = new VisionJudgeResult { Value = reading[4], Result = bool.Parse(reading[5]) }
            }
        };
    }
}
