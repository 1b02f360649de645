/*
 * Loads event logs into SuperLog objects from CSV, XES, gzip or packed binary files, and writes
 * case views back to CSV. LoadData is the main path. It resolves the cache folder through CacheDir
 * and returns a cached log when one exists. Otherwise it parses the source by extension, runs the
 * standard dataset operator notebook to add derived attributes, and stores both stages as packed
 * files written with the caller's key and iv. The cache location and the CSV column flag are
 * static state shared by every caller, so SetWorkingDirectory only matters if it runs before the
 * first CacheDir read.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model.Super;
using valdetor.IO.Binary;
using valdetor.IO.Xes;

namespace valdetor.Engine.ScriptEngine
{
    public class DataIO
    {
        /// <summary>
        /// Base folder for the cache when set; an empty or null value makes CacheDir fall back to
        /// the folder of the executing assembly.
        /// </summary>
        private static string _workingDir;
        /// <summary>
        /// Resolved once and then reused, so later SetWorkingDirectory calls do not move an already
        /// computed cache folder.
        /// </summary>
        private static string _cacheDir;

        public static void WriteLine(string outText)
        {
            Console.WriteLine(outText);
        }

        /// <summary>
        /// Resolves the cache path lazily: the working directory plus "Cache" when a working
        /// directory is set, otherwise the assembly's folder plus "Cache".
        /// </summary>
        public static string CacheDir
        {
            get
            {
                if (_cacheDir == null)
                {
                    if (string.IsNullOrEmpty(_workingDir))
                    {
                        var exeDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                        ArgumentNullException.ThrowIfNull(exeDir, nameof(exeDir));
                        _cacheDir = Path.Combine(exeDir, "Cache");
                    }
                    else
                    {
                        _cacheDir = Path.Combine(_workingDir, "Cache");
                    }
                }

                // This check runs on every read, not only the first, so a cache folder deleted
                // while the program runs is created again on the next access.
                if (!Directory.Exists(_cacheDir))
                {
                    Directory.CreateDirectory(_cacheDir);
                }
                return _cacheDir;
            }
            // Assigning null makes the next read compute the default path again.
            set => _cacheDir = value;
        }
        /// <summary>
        /// Set onto the CSV helper in LoadData, but the allAttributesAreEventColumns argument is
        /// assigned after it and is the value in effect during the CSV load.
        /// </summary>
        public static bool AllAttributesAreEventColumns { get; set; }

        /// <summary>
        /// Reads a packed file directly with the given key and iv, with no cache lookup and no
        /// derived-attribute step.
        /// </summary>
        public static SuperLog LoadBinaryDatafile(string filepath, byte[] key, byte[] iv)
        {
            return BinaryHelper.LoadFromPackedFile(filepath, key, iv);
        }

        public static void SetWorkingDirectory(string workingDir)
        {
            _workingDir = workingDir;
        }

        /// <summary>
        /// Reads the whole file into memory and copies its first maxRows lines, header included. A
        /// maxRows of zero or less writes an empty file, and a file shorter than maxRows is copied
        /// whole.
        /// </summary>
        public static void CreateSmallCsvFile(string filename, string outFilename, int maxRows)
        {
            string[] fileRows = File.ReadAllLines(filename);
            List<string> outRows = new List<string>();
            for (int i = 0; i < maxRows && i < fileRows.Length; i++)
            {
                outRows.Add(fileRows[i]);
            }
            File.WriteAllLines(outFilename, outRows);
        }


        /// <summary>
        /// Uses fixed column names for case id, activity and time, and passes empty strings for the
        /// other columns.
        /// </summary>
        public static SuperLog LoadDefaultCsvFile(string filename)
        {
            return new CsvHelper().LoadCsvFileAsLog(filename, "CaseId", "ActivityName", "ActivityTime", "", "", "", false);
        }

        /// <summary>
        /// Loading order: the derived cache is tried first, then the plain cache, then the source
        /// file by extension. Cache names come from the file name and a hash of its full path, so
        /// two sources with the same name in different folders keep their own cache entries.
        /// </summary>
        public static SuperLog LoadData(string filename,
            bool useBinaryfile = true,
            string caseIdColumnName = null,
            string timestampColumnName = null,
            string activityColumnName = null,
            string resourceColumnName = null,
            string startTimeColumnName = null,
            string expectedOrderColumnName = null,
            bool useDateOnlySorting = true,
            byte[] key = null,
            byte[] iv = null,
            bool allAttributesAreEventColumns = true,
            string processName = null)
        {
            Logging.LogVerbose($"LoadData({filename}, {useBinaryfile}, {caseIdColumnName}, {timestampColumnName}, {activityColumnName}, {resourceColumnName}, {startTimeColumnName}, {expectedOrderColumnName}, {useDateOnlySorting})");

            // The missing-file check runs before any cache lookup, so a cache entry alone cannot
            // stand in for a deleted source file.
            if (!File.Exists(filename))
            {
                throw new ArgumentException("Can't find file: " + filename);
            }
            // Fresh settings used only when the notebook runs after a plain-cache load; the path
            // that parses the source creates its own settings object.
            var settings = new EnrichmentExecutionSettings();

            SuperLog log;
            var stopWatch = Stopwatch.StartNew();
            var usedCache = false;
            var cacheFilename = String.Empty;
            var cacheFilenameDerived = String.Empty;

            try
            {
                var binaryHelper = new BinaryHelper();
                log = null;

                if (useBinaryfile)
                {

                    // The hash input is the full path in UTF-8, and only its first 8 bytes are
                    // kept, giving 16 hex characters. For example, data.csv becomes "data-"
                    // followed by those 16 characters, with ".mz6" or "-derived.mz6" appended
                    // below.
                    var name = Path.GetFileNameWithoutExtension(filename) + "-" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(Path.GetFullPath(filename))), 0, 8);

                    cacheFilename = Path.Combine(CacheDir, name + ".mz6");
                    cacheFilenameDerived = Path.Combine(CacheDir, name + "-derived.mz6");

                    // A derived cache is returned as it is: the notebook does not run again, and
                    // ProcessName is not set on this path.
                    if (File.Exists(cacheFilenameDerived))
                    {
                        usedCache = true;

                        ArgumentNullException.ThrowIfNull(key, nameof(key));
                        ArgumentNullException.ThrowIfNull(iv, nameof(iv));
                        return BinaryHelper.LoadFromPackedFile(cacheFilenameDerived, key, iv);
                    }
                    else if (File.Exists(cacheFilename))
                    {
                        usedCache = true;

                        ArgumentNullException.ThrowIfNull(key, nameof(key));
                        ArgumentNullException.ThrowIfNull(iv, nameof(iv));
                        // If the plain cache loads as null, control falls through to parsing the
                        // source file by its extension.
                        log = BinaryHelper.LoadFromPackedFile(cacheFilename, key, iv);
                        if (log != null)
                        {
                            var watch = Stopwatch.StartNew();
                            // When the factory returns null, the plain-cache log is returned
                            // without derived attributes and no derived cache file is written.
                            var dataset = DatasetOperators.Standards.StandardDatasetOperatorFactory.GetStandardDatasetOperatorNotebook(log);
                            if (dataset != null)
                            {
                                dataset.ProgressEvent += DatasetNotebook_ProgressEvent;
                                dataset.Execute(log, settings);
                                Logging.LogInfo($"Calculated derived attributes: {watch.ElapsedMilliseconds} ms - Loaded cache ({cacheFilename})");

                                var binHelper = new BinaryHelper();
                                // After this save, the next call for the same source takes the
                                // derived-cache branch.
                                BinaryHelper.SaveTopackedFile(log, cacheFilenameDerived, key, iv);
                            };

                            // ProcessName is not assigned on this path either.
                            return log;
                        }
                    }
                }

                // The match is case-sensitive, so ".CSV" matches no case. An unmatched extension
                // leaves log null, and the null check below then throws ArgumentNullException.
                var extension = Path.GetExtension(filename);

                switch (extension)
                {
                    case ".mz6":
                        var packedHelper = new BinaryHelper();
                        ArgumentNullException.ThrowIfNull(key, nameof(key));
                        ArgumentNullException.ThrowIfNull(iv, nameof(iv));
                        log = BinaryHelper.LoadFromPackedFile(filename, key, iv);
                        break;

                    case ".csv":
                        var csvHelper = new CsvHelper();
                        csvHelper.AllAttributesAreEventColumns = AllAttributesAreEventColumns;

                        csvHelper.DetectProgressChanged += CsvHelper_DetectProgressChanged;
                        csvHelper.ConvertProgressChanged += CsvHelper_ConvertProgressChanged;
                        csvHelper.LoadProgressChanged += CsvHelper_LoadProgressChanged;
                        csvHelper.ConvertToLogProgressChanged += CsvHelper_MassageProgressChanged;

                        // This assignment overwrites the one from the static property just above,
                        // so the method argument decides how attributes are treated.
                        csvHelper.AllAttributesAreEventColumns = allAttributesAreEventColumns;

                        var table = csvHelper.LoadCsvToDataTable(filename);

                        // These null checks run only after the whole CSV has been read into the
                        // table, so a missing column name still costs a full parse. Empty strings
                        // pass the checks.
                        ArgumentNullException.ThrowIfNull(caseIdColumnName, nameof(caseIdColumnName));
                        ArgumentNullException.ThrowIfNull(timestampColumnName, nameof(timestampColumnName));
                        ArgumentNullException.ThrowIfNull(activityColumnName, nameof(activityColumnName));
                        ArgumentNullException.ThrowIfNull(resourceColumnName, nameof(resourceColumnName));
                        ArgumentNullException.ThrowIfNull(startTimeColumnName, nameof(startTimeColumnName));
                        ArgumentNullException.ThrowIfNull(expectedOrderColumnName, nameof(expectedOrderColumnName));

                            log = csvHelper.ConvertLogDataToSuperLog(table,
                                                        caseIdColumnName,
                                                        timestampColumnName,
                                                        activityColumnName,
                                                        resourceColumnName,
                                                        startTimeColumnName,
                                                        expectedOrderColumnName,
                                                        useDateOnlySorting);
                        // The case view is built here for CSV and XES input; the gzip branch does
                        // not call GenerateCaseView.
                        log.GenerateCaseView();
                        break;

                    case ".gz":
                        var gzHelper = new valdetor.IO.Xes.XesHelper();
                        gzHelper.LoadFile(filename);
                        gzHelper.AutoDetectColumns();
                        log = gzHelper.ConvertLogDataToSuperLog();
                        break;

                    case ".xes":
                        var helper = new valdetor.IO.Xes.XesHelper();
                        log = helper.LoadAndConvert(filename);
                        ArgumentNullException.ThrowIfNull(log, nameof(log));
                        log.GenerateCaseView();
                        break;
                }

                // Covers an unknown extension as well as a converter that returned null.
                ArgumentNullException.ThrowIfNull(log, nameof(log));
                log.ProcessName = processName;

                // Reaching here with caching on means neither cache file produced a log, so the
                // plain, pre-derivation log is saved before the notebook changes it.
                if ((useBinaryfile) && (!File.Exists(cacheFilename)))
                {
                    ArgumentNullException.ThrowIfNull(key, nameof(key));
                    ArgumentNullException.ThrowIfNull(iv, nameof(iv));
                    BinaryHelper.SaveTopackedFile(log, cacheFilename, key, iv);
                }

                var stopWatch2 = Stopwatch.StartNew();
                // Runs after the plain cache is written, so that file holds only the parsed data
                // while the derived file holds the enriched log.
                var datasetNotebook = DatasetOperators.Standards.StandardDatasetOperatorFactory.GetStandardDatasetOperatorNotebook(log);
                if (datasetNotebook != null)
                {
                    datasetNotebook.ProgressEvent += DatasetNotebook_ProgressEvent;
                    datasetNotebook.Execute(log, new EnrichmentExecutionSettings());
                }
                ;
                // When useBinaryfile is false the cache name is empty, so the message shows empty
                // parentheses.
                Logging.LogInfo($"Calculated derived attributes: {stopWatch2.ElapsedMilliseconds} ms - Loaded cache ({cacheFilename})");

                // Saving the enriched log here lets the next load return it from the derived cache
                // without recomputing.
                if ((useBinaryfile) && (!File.Exists(cacheFilenameDerived)))
                {
                    ArgumentNullException.ThrowIfNull(key, nameof(key));
                    ArgumentNullException.ThrowIfNull(iv, nameof(iv));
                    BinaryHelper.SaveTopackedFile(log, cacheFilenameDerived, key, iv);
                }
                return log;
            }
            finally
            {
                // The finally block logs the elapsed time on every return and also when an
                // exception escapes. usedCache picks which file name appears in the message.
                stopWatch.Stop();
                if (usedCache)
                {
                    Logging.LogInfo($"{stopWatch.ElapsedMilliseconds} ms - Loaded cache ({cacheFilename})");
                }
                else
                {
                    Logging.LogInfo($"{stopWatch.ElapsedMilliseconds} ms - Loaded ({filename})");
                }
            }
        }

        /// <summary>
        /// UserState is printed as given and may be null.
        /// </summary>
        private static void DatasetNotebook_ProgressEvent(ProgressChangedEventArgs e)
        {
            Console.WriteLine($"Derived calculation progress: ({e.UserState}) {e.ProgressPercentage} - {DateTime.Now}");
        }

        private static void CsvHelper_MassageProgressChanged(ProgressChangedEventArgs e)
        {
            Console.WriteLine($"Optimize progress: {e.ProgressPercentage} - {DateTime.Now}");
        }

        private static void CsvHelper_DetectProgressChanged(ProgressChangedEventArgs e)
        {
            Console.WriteLine($"Detect progress: {e.ProgressPercentage} - {DateTime.Now}");
        }

        private static void CsvHelper_LoadProgressChanged(ProgressChangedEventArgs e)
        {
            Console.WriteLine($"Load progress: {e.ProgressPercentage} - {DateTime.Now}");
        }

        private static void CsvHelper_ConvertProgressChanged(ProgressChangedEventArgs e)
        {
            Console.WriteLine($"Convert progress: {e.ProgressPercentage} - {DateTime.Now}");
        }


        public static void WriteToCsv(SuperCaseView caseView, string filename)
        {
            var csvHelper = new CsvHelper();
            csvHelper.WriteToCsvFile(caseView, filename, true, false);
        }

        /// <summary>
        /// The output name keeps the input's extension. For example, input "log.csv" with postfix
        /// "top" gives "log.csv_top.csv" inside outputDir, which is created first if missing.
        /// </summary>
        public static void WriteToCsv(SuperCaseView caseView, string outputDir, string inputFilename, string postfix)
        {
            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }
            var outputFilename = Path.Combine(outputDir, Path.GetFileName(inputFilename) + "_" + postfix + ".csv");
            
            var csvHelper = new CsvHelper();
            csvHelper.WriteToCsvFile(caseView, outputFilename, true, false);
        }


    }
}
