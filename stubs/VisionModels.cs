// Stand-in for the maker's IDEA.Vision library, which no registry serves: only the members this project calls.
namespace IDEA.Vision.Models;

/// <summary>
/// Kind of a vision process.
/// </summary>
public enum ProcessType
{
    /// <summary>Measures the image: the judgement value is the reading.</summary>
    ImageMetrology,
    /// <summary>Reads characters: the judgement value is the reading.</summary>
    OCR,
    /// <summary>Only judges the image: the verdict is the reading.</summary>
    PassFail
}

/// <summary>
/// Judgement of a vision step.
/// </summary>
public class VisionJudgeResult
{
    /// <summary>
    /// Gets or sets the value read by the step, which may be fractional or non-numeric.
    /// </summary>
    public object Value { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the pass/fail verdict.
    /// </summary>
    public bool Result { get; set; }
}

/// <summary>
/// Detailed result of a vision step.
/// </summary>
public class TransportableVisionStepResult
{
    /// <summary>
    /// Gets or sets the kind of the process that ran the step.
    /// </summary>
    public ProcessType ProcessType { get; set; }

    /// <summary>
    /// Gets or sets the judgement of the step, or null when there is none.
    /// </summary>
    public VisionJudgeResult? Judgement { get; set; }
}
