namespace VisionRunner.ModelRecognition.Utilities;

using IDEA.Extensions;
using IDEA.Vision.Models;
using Serilog;

using VisionRunner.Models.Results;

/// <summary>
/// Provides utility methods for parsing vision script results and extracting specific data from vision steps.
/// </summary>
public static class VisionScriptParseUtilities
{
    /// <summary>
    /// Extracts data from a vision step result based on the specified column name.
    /// </summary>
    /// <param name="stepResult">The vision step result containing the detailed information and judgment data.</param>
    /// <param name="columnName">The name of the column or result to extract (used in logging and error messages).</param>
    /// <returns>
    /// An object representing the extracted data. For image metrology results and OCR results, returns an integer value from the judgment data.
    /// For other process types, returns the pass/fail result from the judgment.
    /// Returns an empty string if the detailed result is missing, or -1 if the judgment data is missing or cannot be converted to an integer.
    /// </returns>
    public static object GetDataFromVisionStep(VisionStepResult stepResult, string columnName)
    {
        // The return type is object, so callers get a string, an int or the judgment's Result
        // value depending on which check fails or which process type applies; they must type-check
        // it.
        TransportableVisionStepResult? detailedResult = stepResult.DetailedResult;

        // A missing detailed result gives an empty string rather than -1, unlike the
        // missing-judgment case below.
        if (detailedResult is null)
        {
            Log.Error("Detailed result for vision step with key '{KeyName}' is empty.", columnName);
            return string.Empty;
        }

        VisionJudgeResult? judgementData = detailedResult.Judgement;
        if (judgementData is null)
        {
            Log.Error("Judgment data is empty for result with key '{KeyName}'.", columnName);
            return -1;
        }

        // Attempt to parse the result based on the process type.
        switch (detailedResult.ProcessType)
        {
            case ProcessType.ImageMetrology:
            case ProcessType.OCR:
                // Value is turned to text and parsed as an int, so a fractional or non-numeric
                // reading fails here and gives -1.
                if (!judgementData.Value.ToString().TryParse(out int valueAsInt))
                {
                    Log.Error(
                        "Judgment value is not a valid integer for result with key '{KeyName}'.",
                        columnName);

                    // -1 also marks a missing judgment, so callers cannot tell that case from an
                    // unparseable value.
                    return -1;
                }

                return valueAsInt;

            // Every process type other than metrology and OCR, including ones added later, falls
            // through to the pass/fail verdict.
            default:
                Log.Debug(
                    "Pass/fail result will be used for column name '{KeyName}' with process '{ProcessType}'.",
                    columnName,
                    detailedResult.ProcessType);

                return judgementData.Result;
        }
    }
}
