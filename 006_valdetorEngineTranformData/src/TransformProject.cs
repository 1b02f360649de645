/*
 * Loads, saves and builds samples of a transform project's JSON settings: data source type,
 * connection string, file data sources, text replacements and target datasets. LoadProject reads
 * the file with Newtonsoft and fills ProjectName from the file's parent folder, since that
 * property is ignored by Newtonsoft. GetProjectDirectory needs that name to be set.
 * HasFileDataSource and GetFileDataSourceName match a script path against FileDataSources by a
 * case-insensitive suffix test, and the first matching entry wins.
 */
using valdetor.Engine.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace valdetor.Engine.TranformData
{
    public class TransformProject
    {
        public List<TargetDataset> TargetDatasets { get; set; } = new List<TargetDataset>();

        public string DataSourceName { get; set; } = null;

        public FileDataSource[] FileDataSources { get; set; } = Array.Empty<FileDataSource>();

        public string PythonImage { get; set; } = null;

        public ReplaceTextPair[] ReplacementTextPairs { get; set; } = Array.Empty<ReplaceTextPair>();

        /// <summary>
        /// Not taken from JSON. LoadProject sets it from the project folder's name.
        /// </summary>
        [JsonIgnore]
        public string? ProjectName { get; set; }

        /// <summary>
        /// The list of types that can be used
        /// </summary>
        public string DataSourceType { get; set; } = null;

        public string ConnectionString { get; set; } = null;

        /// <summary>
        /// For /data/tenant1/Sales/project.json, GetDirectoryName gives /data/tenant1/Sales, and
        /// GetFileName of that gives the ProjectName "Sales". A path with no parent, such as a
        /// root, yields null and throws.
        /// </summary>
        public static TransformProject LoadProject(string filename)
        {
            var projectDirectory = Path.GetDirectoryName(filename);

            if (projectDirectory == null)
            {
                throw new ArgumentException("Filename must be a full path: " + filename);
            }

            var directoryName = Path.GetFileName(projectDirectory);

            if (directoryName == null)
            {
                throw new ArgumentException("Filename must be a full path: " + filename);
            }

            
            // File.ReadAllText throws if the file is missing. A file containing the JSON literal
            // null deserializes to null and is rejected below.
            var output = JsonConvert.DeserializeObject<TransformProject>(File.ReadAllText(filename));

            if (output == null)
            {
                throw new ArgumentException("Invalid project file: " + filename);
            }

            output.ProjectName = Path.GetFileName(projectDirectory);

            return output;
        }

        /// <summary>
        /// Replaces any existing file at filename with this object's JSON.
        /// </summary>
        public void SaveProject(string filename)
        {
            var jsonText = ValdetorJson.SerializeObject(this);
            File.WriteAllText(filename, jsonText);
        }

        /// <summary>
        /// This gets the Dataset Project directory
        /// </summary>
        /// <param name="tenantDirectory">This is the tenant directory that the datasets are all stored in</param>
        /// <returns></returns>
        public string GetProjectDirectory(string tenantDirectory)
        {
            // Throws ArgumentNullException when ProjectName is unset, for example on a project
            // built in code without a name. LoadProject sets it.
            ArgumentNullException.ThrowIfNull(ProjectName);
            return Path.Combine(tenantDirectory, ProjectName);
        }

        /// <summary>
        /// Fills placeholder values and empty GUIDs. DataSourceType here holds several connector
        /// names in one comma-separated string.
        /// </summary>
        public static TransformProject CreateSample()
        {
            return new TransformProject()
            {
                ProjectName = "ProjectName",
                DataSourceType = "SQLITE,SQLSERVER,ODBC",
                TargetDatasets = new List<TargetDataset>()
                {
                    new TargetDataset
                    {
                        DatasetName = "DatasetName",
                        DatasetId = Guid.Empty,
                        BaseUrl = "datadesigner.studio.example",
                        ApiKey = "ApiKey",
                        TenantId = Guid.Empty,
                        ProjectId = Guid.Empty
                    }
                }
            };
        }

        public static string CreateSampleJson()
        {
            var project = CreateSample();
            return ValdetorJson.SerializeObject(project);
        }

        /// <summary>
        /// Writes the sample JSON, replacing any existing file at fullName.
        /// </summary>
        public static void CreateSampleJsonFile(string fullName)
        {
            var json = CreateSampleJson();
            File.WriteAllText(fullName, json);
        }

        /// <summary>
        /// Both paths are lower-cased and compared by suffix. For example, C:\Work\Scripts\Load.SQL
        /// matches an entry whose FilePath is scripts\load.sql. Entries with a null FilePath are
        /// skipped.
        /// </summary>
        public bool HasFileDataSource(string scriptFullFilepath)
        {
            if (FileDataSources.Length == 0)
            {
                return false;
            }

            foreach (var item in FileDataSources)
            {
                var lower = scriptFullFilepath.ToLower();
                var lower2 = item.FilePath?.ToLower();  

                if (lower2 != null && lower.EndsWith(lower2))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same suffix match as HasFileDataSource and returns the first matching entry's
        /// DataSourceName. A null result means either no entry matched or the matching entry has no
        /// name.
        /// </summary>
        public string? GetFileDataSourceName(string scriptFullFilepath)
        {
            if (FileDataSources.Length == 0)
            {
                return null;
            }

            foreach (var item in FileDataSources)
            {
                var lower = scriptFullFilepath.ToLower();
                var lower2 = item.FilePath?.ToLower();

                if (lower2 != null && lower.EndsWith(lower2))
                {
                    return item.DataSourceName;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects DataSourceName from each entry in order, skipping nulls and keeping duplicates.
        /// </summary>
        public string[] GetFileDatasourceNames()
        {
            var output = new List<String>();

            foreach (var item in FileDataSources)
            {
                if (item.DataSourceName != null)
                {
                    output.Add(item.DataSourceName);
                }
            }

            return output.ToArray();
        }
    }
}
