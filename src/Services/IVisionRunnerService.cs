using VisionRunner.Models.Commands;
using VisionRunner.Models.Results;

namespace VisionRunner.Services;

/// <summary>
/// The vision system that runs vision steps. The caller of the library hands it in.
/// </summary>
public interface IVisionRunnerService
{
    /// <summary>
    /// Gets whether the vision system is open and can run steps.
    /// </summary>
    bool IsOpen { get; }

    /// <summary>
    /// Resets the vision system before a run.
    /// </summary>
    void Cleanup();

    /// <summary>
    /// Refreshes the context (models, processes and steps) of the vision system.
    /// </summary>
    void UpdateContext();

    /// <summary>
    /// Runs a vision step.
    /// </summary>
    /// <param name="options">The options naming the step and how to run it.</param>
    /// <returns>The step result, or null when the step gave none.</returns>
    VisionStepResult? RunStep(StepRunningOptions options);
}
