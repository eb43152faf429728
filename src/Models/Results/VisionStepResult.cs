using IDEA.Vision.Models;

namespace VisionRunner.Models.Results;

/// <summary>
/// Result of a single vision step run on the vision system.
/// </summary>
public class VisionStepResult
{
    /// <summary>
    /// Gets or sets the detailed result of the step, or null when the vision system gave none.
    /// </summary>
    public TransportableVisionStepResult? DetailedResult { get; set; }
}
