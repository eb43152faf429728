using IDEA.CommonModels.Extensions;
using IDEA.Extensions;
using IDEA.TestExecutive.Core.Interfaces;
using IDEA.TestExecutive.DB;
using IDEA.TestExecutive.DB.Interfaces;
using IDEA.TestExecutive.DB.Services;
using VisionRunner.ModelRecognition.Utilities;
using VisionRunner.Models.Commands;
using VisionRunner.Models.Results;
using VisionRunner.Services;

namespace VisionRunner.ModelRecognition.Runner
{
    /// <summary>
    /// Runner that matches a script with the vision settings of a selected table in the database.
    /// </summary>
    public class VisionModelRecognitionRunner
    {
        /// <summary>
        /// Gets the conservative name of the table that stores model capture recognition values (aka: Vision Model Recognition).
        /// </summary>
        public const string ModelRecognitionTableName = "Vision Model Recognition";
        /// <summary>
        /// Stores the conservative name for the "Model Name" column in the "Vision Model Recognition" table.
        /// </summary>
        public const string ModelColumnName = "Model Name";
        /// <summary>
        /// Stores the conservative name for the "Process Name" column in the "Vision Model Recognition" table.
        /// </summary>
        public const string ProcessColumnName = "Process Name";
        /// <summary>
        /// Stores the conservative name for the "Step Name" column in the "Vision Model Recognition" table.
        /// </summary>
        public const string StepColumnName = "Step Name";
        /// <summary>
        /// Stores the conservative name for the "Position" column in the "Vision Model Recognition" table.
        /// </summary>
        public const string PositionColumnName = "Position";
        /// <summary>
        /// Stores the conservative name for the "Skip on Unique Model" column in the "Vision Model Recognition" table.
        /// </summary>
        public const string SkipOnUniqueModelColumnName = "Skip on Unique Model";
        /// <summary>
        /// Stores the conservative name for the "Use Fiducial" column in the "Vision Model Recognition" table.
        /// </summary>
        public const string UseFiducialColumnName = "Use Fiducial";
        /// <summary>
        /// Stores the conservative name for the "Show Image" column in the "Vision Model Recognition" table.
        /// </summary>
        public const string ShowImageColumnName = "Show Image";
        /// <summary>
        /// Gets the conservative column name for the "Nest" column in the "Vision Model Recognition" table.
        /// </summary>
        public const string NestColumnName = "Nest";
        /// <summary>
        /// Stores whether to use fiducial, when parsing boolean from runner table fails.
        /// </summary>
        public const bool UseFiducialDefaultValue = false;
        /// <summary>
        /// Stores whether to show image, when parsing boolean from runner table fails.
        /// </summary>
        public const bool ShowImageDefaultValue = false;
        /// <summary>
        /// Stores the nest to use, when parsing integer from runner table fails.
        /// </summary>
        public const int NestDefaultValue = 0;

        /// <summary>
        /// Gets whether this instance is initialized.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Gets the Vision Runner Service.
        /// </summary>
        public IVisionRunnerService VisionRunner { get; private set; }

        /// <summary>
        /// Gets the <see cref="ITEDatabaseService"/> instance.
        /// </summary>
        public ITEDatabaseService Context { get; private set; }

        /// <summary>
        /// Gets the <see cref="IScriptSearcherModel"/> instance.
        /// </summary>
        public IScriptSearcherModel ScriptSearcherModel { get; private set; }

        /// <summary>
        /// Gets (previous runs) vision step results.
        /// </summary>
        public IReadOnlyDictionary<string, VisionStepResult>? VisionResultDictionary { get; private set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="VisionModelRecognitionRunner"/> class.
        /// </summary>
        public VisionModelRecognitionRunner()
        {
            // A new instance stays unusable until Initialize has been called.
            IsInitialized = false;
            VisionResultDictionary = null;
        }


        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="runner">The runner instance.</param>
        /// <param name="visionScriptSearcherModel">The vision script searcher model.</param>
        /// <param name="context">The context instance.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Runner cannot be null
        /// or
        /// visionScriptSearcherModel
        /// </exception>
        public void Initialize(IVisionRunnerService runner, IScriptSearcherModel visionScriptSearcherModel, ITEDatabaseService? context = null)
        {
            if (runner is null)
                throw new ArgumentNullException(nameof(runner));

            if (visionScriptSearcherModel is null)
                throw new ArgumentNullException(nameof(visionScriptSearcherModel));

            VisionRunner = runner;

            ScriptSearcherModel = visionScriptSearcherModel;

            // Without an injected context, a new database service is created for this instance.
            Context = context ?? new TEDatabaseService();

            // Initializing again discards results from earlier runs.
            VisionResultDictionary = null;

            IsInitialized = true;
        }

        /// <summary>
        /// Runs the vision script match asynchronously.
        /// </summary>
        /// <returns>Matched script or null.</returns>
        public async Task<Script?> RunVisionScriptMatchingAsync()
        {
            // The guard returns null instead of throwing. A caller cannot tell this case apart
            // from "no match" except through the log.
            if (!IsInitialized)
            {
                Serilog.Log.Error("Model recognition runner is not initialized.");
                return null;
            }

            // reset last vision result
            VisionResultDictionary = null;

            try
            {
                if (!PrepareVisionRunner(VisionRunner))
                {
                    Serilog.Log.Error("Vision Runner not able to run. Cannot get model runner.");
                    return null;
                }

                // Retrieve data from server - or get the locally loaded version
                Serilog.Log.Debug("Loading vision model change data...");
                if (!LoadModelRecognitionTable(Context, out DataTable? vRecognitionTable))
                {
                    Serilog.Log.Error("Could not retrieve vision results.");
                    return null;
                }

                var orderedRunnableVisionSteps = GetOrderedRunnableStepDataCollection(vRecognitionTable!);
                if (orderedRunnableVisionSteps is null)
                {
                    Serilog.Log.Error("Could not parse vision results to valid models.");
                    return null;
                }

                Serilog.Log.Debug("About to run vision steps...");
                Script? matchedScript = null;
                IReadOnlyDictionary<string, VisionStepResult>? visionResultDictionary = null;
                // The step loop runs on a thread-pool thread so the caller's thread is not
                // blocked. The out values are written into the captured locals, which are read
                // only after the await has completed.
                if (await Task.Run(() => !TryGetMatchedScript(VisionRunner, ScriptSearcherModel, Context, orderedRunnableVisionSteps, out matchedScript, out visionResultDictionary)))
                {
                    // The partial results are published even when no script matched, so callers
                    // can inspect what the steps that did run returned.
                    VisionResultDictionary = visionResultDictionary;
                    Serilog.Log.Error("No script matched.");
                    return null;
                }

                VisionResultDictionary = visionResultDictionary;

                return matchedScript;

            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "An error occurred running vision model recognition runner.");
                return null;
            }
        }

        /// <summary>
        /// Runs doing the vision script match. 
        /// </summary>
        /// <returns>Matched script or null.</returns>
        public Script? RunVisionScriptMatching()
        {
            if (!IsInitialized)
            {
                Serilog.Log.Error("Model recognition runner is not initialized.");
                return null;
            }

            // reset last vision result
            VisionResultDictionary = null;

            try
            {
                if (!PrepareVisionRunner(VisionRunner))
                {
                    Serilog.Log.Error("Vision Runner not able to run. Cannot get model runner.");
                    return null;
                }

                // Retrieve data from server - or get the locally loaded version
                Serilog.Log.Debug("Loading vision model change data...");
                if (!LoadModelRecognitionTable(Context, out DataTable? vRecognitionTable))
                {
                    Serilog.Log.Error("Could not retrieve vision results.");
                    return null;
                }

                var orderedRunnableVisionSteps = GetOrderedRunnableStepDataCollection(vRecognitionTable!);
                if (orderedRunnableVisionSteps is null)
                {
                    Serilog.Log.Error("Could not parse vision results to valid models.");
                    return null;
                }

                Serilog.Log.Debug("About to run vision steps...");
                if (!TryGetMatchedScript(VisionRunner, ScriptSearcherModel, Context, orderedRunnableVisionSteps, out Script? matchedScript, out IReadOnlyDictionary<string, VisionStepResult>? visionResultDictionary))
                {
                    VisionResultDictionary = visionResultDictionary;
                    Serilog.Log.Error("No script matched.");
                    return null;
                }

                VisionResultDictionary = visionResultDictionary;

                return matchedScript;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "An error occurred running vision model recognition runner.");
                return null;
            }
        }


        /// <summary>
        /// Prepares the vision service to be used for model recognition runner.
        /// </summary>
        /// <param name="visionRunner">The vision runner instance.</param>
        /// <returns>
        ///   <c>true</c> if the vision runner is ready; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">visionRunner</exception>
        private static bool PrepareVisionRunner(IVisionRunnerService visionRunner)
        {
            if (visionRunner is null)
                throw new ArgumentNullException(nameof(visionRunner));

            // A runner that is not open is reported as not ready rather than opened here.
            if (!visionRunner.IsOpen)
            {
                Serilog.Log.Error("Vision runner is not properly open.");
                return false;
            }

            try
            {
                // The runner is cleaned up before its context is refreshed, so each run starts
                // from a reset state. Any exception here means "not ready", never a throw.
                visionRunner.Cleanup();
                visionRunner.UpdateContext();

                return true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Could not prepare vision runner for model recognition.");
                return false;
            }
        }

        /// <summary>
        /// Tries to load columns and data from the Model Recognition DataTable and (in case of success) some verification checks.
        /// </summary>
        /// <param name="context">The context instance.</param>
        /// <param name="vRecognitionTable">The DataTable reference to be loaded.</param>
        /// <returns>
        ///   <c>true</c> if successful; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">context</exception>
        private static bool LoadModelRecognitionTable(ITEDatabaseService context, out DataTable? vRecognitionTable)
        {
            if (context is null)
                throw new ArgumentNullException(nameof(context));

            vRecognitionTable = null;

            // The table is found by exact, case-sensitive name comparison. A differently cased
            // name counts as missing.
            var vRecognitionTableRef = context.DataTables.FirstOrDefault(dt => dt.Name.Equals(ModelRecognitionTableName));

            if (vRecognitionTableRef is null)
            {
                Serilog.Log.Error("Model recognition table not found. Model change omitted.");
                return false;
            }

            // The table is loaded before its column data and key rows. The column check below
            // relies on the loaded columns.
            context.LoadTable(ref vRecognitionTableRef);
            context.LoadColumnData(vRecognitionTableRef);
            context.LoadKeysRowValues(vRecognitionTableRef);

            // verify columns
            HashSet<string> visionTableColumns = vRecognitionTableRef.Columns.Select(c => c.Name).ToHashSet();

            // Only the model, process and step columns are mandatory. All other columns are
            // optional and parsed with defaults.
            if (!visionTableColumns.Contains(ModelColumnName) || !visionTableColumns.Contains(ProcessColumnName) || !visionTableColumns.Contains(StepColumnName))
            {
                Serilog.Log.Error("Model recognition table does not have all needed columns. Model change omitted.");
                return false;
            }

            vRecognitionTable = vRecognitionTableRef;

            return true;
        }

        /// <summary>
        /// Gets a the data of the ordered valid vision steps.
        /// </summary>
        /// <param name="runnableDataTable">The runnable data table instance.</param>
        /// <returns>The valid vision steps or null.</returns>
        private static IEnumerable<VisionRecognitionInputData>? GetOrderedRunnableStepDataCollection(DataTable runnableDataTable)
        {
            if (runnableDataTable is null)
                throw new ArgumentNullException(nameof(runnableDataTable));

            List<VisionRecognitionInputData> visionRecognitionDataShell = [];

            var visionRowDataKeys = runnableDataTable.GetDataKeys();
            if (!visionRowDataKeys.Any())
            {
                Serilog.Log.Error("Data table '{Table}' has no keys.", ModelRecognitionTableName);
                // The method returns an empty list rather than null, so the caller goes on. With
                // no steps, only the Model Parameters filter narrows the candidates.
                return visionRecognitionDataShell;
            }

            if (visionRowDataKeys.Any(d => string.IsNullOrEmpty(d.Value)))
            {
                Serilog.Log.Error("Omitting empty keys for table '{Table}'.", ModelRecognitionTableName);
            }
            // Rows whose key is null or empty are dropped. Every step therefore has a usable key
            // to name its parameter column.
            visionRowDataKeys = visionRowDataKeys.Where(k => !string.IsNullOrEmpty(k.Value));

            foreach (var visionRowDataKey in visionRowDataKeys)
            {
                string visionKeyValue = visionRowDataKey.Value;

                // ToDictionary throws if a row has two values with the same column name. The
                // exception reaches the catch of the calling run method.
                var rowDictionary = visionRowDataKey.RowValues.ToDictionary(k => k.ColumnName, v => v.Value);

                // A row lacking any of the three required columns is skipped entirely, not filled
                // with defaults.
                if (TryGetRowValue(rowDictionary, ModelColumnName, out string? _modelName) &&
                    TryGetRowValue(rowDictionary, ProcessColumnName, out string? _processName) &&
                    TryGetRowValue(rowDictionary, StepColumnName, out string? _stepName))
                {
                    // The optional columns fall back to fixed defaults (position 0, false, nest 0)
                    // when they are absent or cannot be parsed.
                    var _position = GetParsedValue(rowDictionary, PositionColumnName, defaultValue: 0);

                    var _skipOnUniqueModel = GetParsedValue(rowDictionary, SkipOnUniqueModelColumnName, defaultValue: false);

                    var _useFiducial = GetParsedValue(rowDictionary, UseFiducialColumnName, defaultValue: UseFiducialDefaultValue);

                    var _showImage = GetParsedValue(rowDictionary, ShowImageColumnName, defaultValue: ShowImageDefaultValue);

                    var _nest = GetParsedValue(rowDictionary, NestColumnName, defaultValue: NestDefaultValue);

                    VisionRecognitionInputData visionRecognitionData = new(visionKeyValue, _modelName, _processName, _stepName, _position, _skipOnUniqueModel, _useFiducial, _showImage, _nest)
                    {
                        UseLastCapture = true
                    };

                    visionRecognitionDataShell.Add(visionRecognitionData);
                }
            }

            // Sorting by Position decides which step captures the image. Enumerable.OrderBy is
            // stable, so rows with equal positions keep the key order of the table. A row without
            // a Position value counts as 0 and sorts ahead of rows with positive positions.
            visionRecognitionDataShell = [.. visionRecognitionDataShell.OrderBy(r => r.Position)];

            // Every step was built with UseLastCapture = true. Only the first step after sorting
            // takes a new capture, and all later steps reuse that image. With an empty list there
            // is no step, so nothing is captured.
            if (visionRecognitionDataShell.Any())
                visionRecognitionDataShell[0].UseLastCapture = false;

            return visionRecognitionDataShell;
        }

        /// <summary>
        /// Tries run a vision step.
        /// </summary>
        /// <param name="visionRunner">The vision runner instance.</param>
        /// <param name="inputData">The vision recognition input data.</param>
        /// <param name="visionColumnName">Name of the vision column.</param>
        /// <param name="visionStepResult">The vision step result.</param>
        /// <returns>
        ///   <c>true</c> if successful; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">visionRunner</exception>
        private static bool TryRunVisionStep(IVisionRunnerService visionRunner, VisionRecognitionInputData inputData, string visionColumnName, out VisionStepResult? visionStepResult)
        {
            if (visionRunner is null)
                throw new ArgumentNullException(nameof(visionRunner));

            StepRunningOptions visionStepOptions = new()
            {
                ModelName = inputData.ModelName,
                ProcName = inputData.ProcessName,
                VstepName = inputData.StepName,
                UseLastCapture = inputData.UseLastCapture,
                UseFiducial = inputData.UseFiducial,
                ShowImage = inputData.ShowImage,
                Nest = inputData.Nest
            };

            visionStepResult = visionRunner.RunStep(visionStepOptions);
            // A null step result counts as a failed step and leaves the out value null.
            if (visionStepResult is null)
            {
                Serilog.Log.Error("Result for key {TableKey} is empty.", visionColumnName);
                return false;
            }

            return true;
        }


        private static bool TryGetRowValue(Dictionary<string, string> rowDictionary, string columnName, out string dataValue)
        {
            // The out value is the empty string, never null, when the column is missing.
            dataValue = string.Empty;
            if (!rowDictionary.TryGetValue(columnName, out string? _dataValue))
            {
                Serilog.Log.Error("Could not find data content for column with name '{ColumnName}'.", columnName);
                return false;
            }

            dataValue = _dataValue;

            return true;
        }


        /// <summary>
        /// Gets the parsed value for a given row. If it fails, returns the defaults. Empty values does not log error.
        /// </summary>
        /// <typeparam name="T">Value type (bool or int).</typeparam>
        /// <param name="rowDictionary">Row dictionary to extract values from columns with given keys.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="defaultValue">The defaults value.</param>
        /// <returns>
        /// T.
        /// </returns>
        public static T GetParsedValue<T>(Dictionary<string, string> rowDictionary, string columnName, T defaultValue = default) where T : struct
        {
            // A missing column, a null or an empty value gives the default silently. Only text that
            // fails to parse is logged.
            if (!rowDictionary.TryGetValue(columnName, out string? dataValue) || string.IsNullOrEmpty(dataValue))
            {
                return defaultValue;
            }

            if (!dataValue.TryParse(out T parsedValue))
            {
                Serilog.Log.Error("Could not parse data content for column with name '{ColumnName}'. Content: '{Value}'", columnName, dataValue);
                return defaultValue;
            }

            return parsedValue;
        }

        /// <summary>
        /// Tries the run vision script matching. 
        /// </summary>
        /// <param name="visionRunner">The vision runner instance.</param>
        /// <param name="scriptSearcherModel">The script searcher model instance.</param>
        /// <param name="context">The context instance.</param>
        /// <param name="orderedRunnableVisionStepData">The runnable step data.</param>
        /// <param name="matchedScript">The matched script (see return value).</param>
        /// <param name="visionResultDictionary">The vision result dictionary.</param>
        /// <returns>
        ///   <c>true</c> if a single script matched; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// visionRunner
        /// or
        /// scriptSearcherModel
        /// or
        /// context
        /// </exception>
        public static bool TryGetMatchedScript(IVisionRunnerService visionRunner, IScriptSearcherModel scriptSearcherModel, ITEDatabaseService context, IEnumerable<VisionRecognitionInputData> orderedRunnableVisionStepData, out Script? matchedScript, out IReadOnlyDictionary<string, VisionStepResult>? visionResultDictionary)
        {
            if (visionRunner is null)
                throw new ArgumentNullException(nameof(visionRunner));

            if (scriptSearcherModel is null)
                throw new ArgumentNullException(nameof(scriptSearcherModel));

            if (context is null)
                throw new ArgumentNullException(nameof(context));

            if (orderedRunnableVisionStepData is null)
                throw new ArgumentNullException(nameof(orderedRunnableVisionStepData));

            // Both out values are set before any early return. The result dictionary is the live
            // instance that gets filled below, so callers see partial results after a failure.
            matchedScript = null;

            Dictionary<string, VisionStepResult> _visionResultDictionary = [];
            visionResultDictionary = _visionResultDictionary;

            var modelParameterTable = LoadModelParametersTable(context);
            if (modelParameterTable is null)
            {
                Serilog.Log.Error("Table '{TableName}' not found in database. Cannot search matching script.", "Model Parameters");
                return false;
            }

            // The initial candidates are all key values of the Model Parameters table, and each
            // filter below narrows them.
            var keysToFilter = modelParameterTable.KeyColumn.DataValues.Select(k => k.Value).ToList();
            if (!keysToFilter.Any())
            {
                Serilog.Log.Error("No keys to filter.");
                return false;
            }

            // --- filter by model definition (Model Parameters table)
            foreach (var columnName in scriptSearcherModel.GetColumnNames())
            {
                if (string.IsNullOrWhiteSpace(columnName))
                {
                    Serilog.Log.Error("At least one column name is empty.");
                    return false;
                }

                if (columnName.Contains(columnName))
                {
                    var column = modelParameterTable.GetColumn(columnName);
                    if (column is null)
                    {
                        Serilog.Log.Error("Column '{ColumnName}' not found in Table '{TableName}'.", columnName, modelParameterTable.Name);
                        return false;
                    }

                    var columnDataValue = scriptSearcherModel.GetColumnData(columnName).Trim();
                    if (columnDataValue is null)
                    {
                        Serilog.Log.Error("Value to search for column with name '{Column}' is null.", columnName);
                        return false;
                    }

                    var dataFilteredByModel = column.SearchDataValues(columnDataValue, true).Select(s => s.Key.Value.Trim()).ToList();

                    // Intersect keeps the order of the current candidate list and drops
                    // duplicates. Each filter can only shrink the set and never brings a key back.
                    // Example: candidates {A, B, C} and a column match {B, C, D} leave {B, C}.
                    keysToFilter = keysToFilter.Intersect(dataFilteredByModel).ToList();

                    if (!keysToFilter.Any())
                    {
                        Serilog.Log.Error("Could not find any element that matches the element with the current data.");
                        return false;
                    }
                }
            }

            if (!keysToFilter.Any())
            {
                Serilog.Log.Error("Could not find any element that matches the element with the current data.");
                return false;
            }

            // --- filter by vision data
            foreach (var inputData in orderedRunnableVisionStepData)
            {
                // A flagged step is skipped once a single candidate is left. Later steps still run,
                // so a later unflagged step can still reject that candidate.
                if (inputData.SkipOnUniqueModel && keysToFilter.Count == 1)
                {
                    continue;
                }

                // The step key names the parameter column to filter on. Surrounding whitespace in
                // the key is ignored.
                var visionColumnName = inputData.Key.Trim();
                if (string.IsNullOrWhiteSpace(visionColumnName))
                {
                    Serilog.Log.Error("At least one column name is empty.");
                    return false;
                }

                // The column is checked before the step runs, so an unknown column aborts without
                // using the camera.
                var visionColumn = modelParameterTable.GetColumn(visionColumnName);
                if (visionColumn is null)
                {
                    Serilog.Log.Error("Column '{ColumnName}' not found in Table '{TableName}'.", visionColumnName, modelParameterTable.Name);
                    return false;
                }

                // When the step yields no result, the step is passed over. The candidates stay as
                // they are, the loop goes on with the next step and nothing is stored for this
                // column.
                if (TryRunVisionStep(visionRunner, inputData, visionColumnName, out VisionStepResult? visionStepResult))
                {
                    if (visionStepResult is null)
                    {
                        Serilog.Log.Error("Vision step result for column '{ColumnName}' is null.", visionColumnName);
                        return false;
                    }

                    // store all vision results (successful runs)
                    _visionResultDictionary.AddOrReplace(visionColumnName, visionStepResult);

                    // The value read from the step result becomes the search text for this column.
                    // A null value ends matching with no script.
                    var visionStepDataValue = VisionScriptParseUtilities.GetDataFromVisionStep(visionStepResult, visionColumnName)?.ToString();
                    if (visionStepDataValue is null)
                    {
                        Serilog.Log.Error("Value to search for column with name '{Column}' is null.", visionColumnName);
                        return false;
                    }

                    var dataFilteredByVisionRecognition = visionColumn.SearchDataValues(visionStepDataValue, true);
                    // A vision value that matches no row ends the search at once. It is not
                    // treated as "no constraint".
                    if (!dataFilteredByVisionRecognition.Any())
                    {
                        Serilog.Log.Error("Could not find any element with the value '{Value}' for the column '{Column}'.", visionStepDataValue, visionColumnName);
                        return false;
                    }

                    var dataFilteredByVision = dataFilteredByVisionRecognition.Select(s => s.Key.Value.Trim()).ToList();

                    // Same narrowing as the model filter. Example: {B, C} and a vision match {C}
                    // leave {C}, so a following step flagged SkipOnUniqueModel is skipped.
                    keysToFilter = keysToFilter.Intersect(dataFilteredByVision).ToList();

                    if (!keysToFilter.Any())
                    {
                        Serilog.Log.Error("Could not find any element that matches the element with the current data.");
                        return false;
                    }
                }
            }

            if (!keysToFilter.Any())
            {
                Serilog.Log.Error("Could not find any element that matches the element with the current data.");
                return false;
            }

            // Matching succeeds only if exactly one key is left. Two or more candidates are a
            // failure, and only the first two are named in the log.
            if (keysToFilter.Count > 1)
            {
                Serilog.Log.Error("Searching data matched more than one script ({MatchedCount}). Cannot return a single model.", keysToFilter.Count);
                if (keysToFilter.Count > 2)
                    Serilog.Log.Error("First two scripts matched: '{ScriptNameOne}', '{ScriptNameTwo}'.", keysToFilter[0], keysToFilter[1]);
                else
                    Serilog.Log.Error("Matched scripts: '{ScriptNameOne}', '{ScriptNameTwo}'.", keysToFilter[0], keysToFilter[1]);

                return false;
            }

            // The remaining key is used as a script name and looked up among the existing scripts.
            // A parameter row without a script of that name fails here even though filtering
            // succeeded.
            var matchedScriptName = keysToFilter.First();

            matchedScript = context.GetExistingScripts().GetElement(matchedScriptName);
            if (matchedScript is null)
            {
                Serilog.Log.Error("Could not find the matched model named '{MatchedScriptName}'.", matchedScriptName);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Loads columns and data of the Model Parameters DataTable.
        /// </summary>
        /// <param name="context">The context instance.</param>
        /// <returns>The loaded Model Parameters Table or null.</returns>
        private static DataTable? LoadModelParametersTable(ITEDatabaseService context)
        {
            // A missing parameter table gives null, which the caller reports as a failure.
            var modelParameterTable = context.GetModelParameterTable();
            if (modelParameterTable is null)
            {
                return null;
            }

            // The same loading order as the recognition table is used: table, then column data,
            // then key rows.
            context.LoadTable(ref modelParameterTable);
            context.LoadColumnData(modelParameterTable);
            context.LoadKeysRowValues(modelParameterTable);

            return modelParameterTable;
        }


        /// <summary>
        /// Input data of a vision step used for model recognition.
        /// </summary>
        public record VisionRecognitionInputData(string Key, string ModelName, string ProcessName, string StepName, int Position, bool SkipOnUniqueModel, bool UseFiducial, bool ShowImage, int Nest)
        {
            /// <summary>
            /// Gets or sets whether the step uses the last capture.
            /// </summary>
            public bool UseLastCapture { get; set; }
        }
    }
}
