namespace VisionRunner.Models.Commands;

/// <summary>
/// Options of a single vision step run on the vision system.
/// </summary>
public class StepRunningOptions
{
    /// <summary>
    /// Gets or sets the name of the vision model.
    /// </summary>
    public string ModelName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name of the process in the model.
    /// </summary>
    public string ProcName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name of the vision step in the process.
    /// </summary>
    public string VstepName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether the step reuses the last capture instead of taking a new one.
    /// </summary>
    public bool UseLastCapture { get; set; }

    /// <summary>
    /// Gets or sets whether the step uses the fiducial.
    /// </summary>
    public bool UseFiducial { get; set; }

    /// <summary>
    /// Gets or sets whether the step shows its image.
    /// </summary>
    public bool ShowImage { get; set; }

    /// <summary>
    /// Gets or sets the nest the step runs on.
    /// </summary>
    public int Nest { get; set; }
}
