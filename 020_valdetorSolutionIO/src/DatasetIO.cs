/*
 * Maps dataset rows from ValdetorDatabase into Dataset objects and writes a few changes back.
 * Every loader fills the same core fields. Pipeline links come from DatasetPipelines in one of two
 * ways. One is the dataset's own pipeline, looked up when Source is set or, for enriched datasets,
 * every time. The other is LoadRelatedDataset, which finds the pipelines that start from this
 * dataset and the target datasets they produce. Update edits the stored row's name and
 * description, and SaveUserActivityAndUpdateEventLog stores a user activity and then appends it to
 * an in-memory case.
 */
namespace valdetor.SolutionIO
{
    using valdetor.Studio.Datasets;
    using valdetor.DatabaseRepository;
    using valdetor.DatabaseRepository.Implementation;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using valdetor.Actions;

    public class DatasetIO {

        private readonly ValdetorDatabase _database;

        public DatasetIO(ValdetorDatabase database) {
            _database = database;
        }

        /// <summary>
        /// Returns only the project's datasets whose Source is null or empty, each with its related
        /// pipeline targets, while PipelineId, EnrichmentId and Parameters stay unset. Each
        /// included dataset costs a pipeline query plus one dataset query per target in
        /// LoadRelatedDataset. A null repository response gives an empty sequence, not null.
        /// </summary>
        public IEnumerable<Dataset> Load(Guid projectId) {
            var response = _database.Datasets.GetAllDatasets(projectId);
            if (response != null) {
                var answer = new List<Dataset>();
                foreach (var r in response) {
                    if (string.IsNullOrEmpty(r.Source)) {
                        answer.Add(new()
                            {
                                DatasetId = r.DatasetId,
                                Name = r.DatasetName,
                                Description = r.DatasetDescription ?? string.Empty,
                                ProcessName = r.ProcessName ?? string.Empty,
                                RelatedDataset = LoadRelatedDataset(r.DatasetId)
                            }
                        );
                    }
                }
                return answer;
            }

            return Enumerable.Empty<Dataset>();
        }

        /// <summary>
        /// Returns null when no row has this id; unlike Load, it also fills the pipeline ids and
        /// column parameters.
        /// </summary>
        public Dataset LoadByDataset(Guid datasetId)
        {
            var data = _database.Datasets.Get(datasetId);
            if (data != null)
            {
                DatabaseRepository.Models.TblDatasetPipeline pipeline = null;
                // Only datasets with a Source are looked up as pipeline outputs; otherwise, or
                // when no pipeline is found, PipelineId and EnrichmentId fall back to Guid.Empty.
                if (!string.IsNullOrEmpty(data.Source))
                    pipeline = _database.DatasetPipelines.GetPipelineFromDataset(data.DatasetId);
                return new()
                {
                    DatasetId = data.DatasetId,
                    Name = data.DatasetName,
                    Description = data.DatasetDescription ?? string.Empty,
                    ProcessName = data.ProcessName ?? string.Empty,
                    RelatedDataset = LoadRelatedDataset(data.DatasetId),
                    PipelineId = pipeline?.DatasetPipelineId ?? Guid.Empty,
                    EnrichmentId = pipeline?.EnrichmentId ?? Guid.Empty,
                    Parameters = LoadParameters(data)
                };
            }

            return null;
        }

        /// <summary>
        /// Same mapping as LoadByDataset except that the row is found from the block id, so the two
        /// initializers need the same fields.
        /// </summary>
        public Dataset LoadByBlock(Guid blockId) {
            var data = _database.Datasets.GetByBlock(blockId);
            if (data != null)
            {
                DatabaseRepository.Models.TblDatasetPipeline pipeline = null;
                if (!string.IsNullOrEmpty(data.Source))
                    pipeline = _database.DatasetPipelines.GetPipelineFromDataset(data.DatasetId);
                return new()
                {
                    DatasetId = data.DatasetId,
                    Name = data.DatasetName,
                    Description = data.DatasetDescription ?? string.Empty,
                    ProcessName = data.ProcessName ?? string.Empty,
                    RelatedDataset = LoadRelatedDataset(data.DatasetId),
                    PipelineId = pipeline?.DatasetPipelineId ?? Guid.Empty,
                    EnrichmentId = pipeline?.EnrichmentId ?? Guid.Empty,
                    Parameters = LoadParameters(data)
                };
            }
            
            return null;
        }
        /// <summary>
        /// Enriched datasets with no pipeline row are dropped from the result, and RelatedDataset
        /// is not filled here.
        /// </summary>
        public IEnumerable<Dataset> LoadEnriched(Guid projectId) 
        {
            var response = _database.Datasets.GetAllEnrichedDatasetsForProject(projectId);

            if (response != null)
            {
                var answer = new List<Dataset>();
                foreach (var r in response) {

                    var pipeline = _database.DatasetPipelines.GetPipelineFromDataset(r.DatasetId);

                    if (pipeline is not null) {
                        answer.Add(new() {
                            DatasetId = r.DatasetId,
                            Name = r.DatasetName,
                            Description = r.DatasetDescription ?? string.Empty,
                            ProcessName = r.ProcessName ?? string.Empty,
                            PipelineId = pipeline.DatasetPipelineId,
                            EnrichmentId = pipeline.EnrichmentId,
                            Parameters = LoadParameters(r)
                        });
                    }
                }
                return answer;
            }

            return Enumerable.Empty<Dataset>();
        }


        /// <summary>
        /// Copies the row's column settings; the row's TimeColumnName becomes
        /// ActivityTimeColumnName.
        /// </summary>
        private DatasetParameters LoadParameters(DatabaseRepository.Models.TblDataset data) => new DatasetParameters() {
            ActivityColumnName = data.ActivityColumnName,
            ActivityTimeColumnName = data.TimeColumnName,
            BeginTimeColumnName = data.BeginTimeColumnName,
            CaseIdColumnName = data.CaseIdColumnName,
            IsLocalTime = data.IsLocalTime,
            ResourceColumnName = data.ResourceColumnName,
            UseDateOnlySorting = data.UseDateOnlySorting,
            UseOnlyEventColumns = data.UseOnlyEventColumns
        };

        /// <summary>
        /// Follows each pipeline starting from parentDatasetId to its target dataset, with one Get
        /// per pipeline, and skips targets that are no longer stored. Entries carry pipeline and
        /// enrichment ids but no parameters or nested related datasets, so the walk goes one level
        /// deep. Returns an empty list, never null, when the repository returns null.
        /// </summary>
        private ICollection<Dataset> LoadRelatedDataset(Guid parentDatasetId) {
            var response = _database.DatasetPipelines.GetAllPipelinesForOriginalDataset(parentDatasetId);
            if (response != null) {
                var answer = new List<Dataset>();
                foreach (var r in response) {
                    var targetDataset = _database.Datasets.Get(r.TargetDatasetId );
                    if (targetDataset != null) {
                        answer.Add(new() {
                            DatasetId = targetDataset.DatasetId,
                            Name = targetDataset.DatasetName,
                            Description = targetDataset.DatasetDescription ?? string.Empty,
                            ProcessName = targetDataset.ProcessName ?? string.Empty,
                            PipelineId = r.DatasetPipelineId,
                            EnrichmentId = r.EnrichmentId
                         }
                        );
                    }
                }
                return answer;
            }
            return new List<Dataset>();
        }

        /// <summary>
        /// Throws ArgumentNullException when no stored dataset has updated.DatasetId. Only the
        /// name, the description and ModifiedBy change: a null name is stored as an empty string,
        /// but a null description is stored as null.
        /// </summary>
        public async Task Update(Dataset updated, Guid userId) {
            var dataset = _database.Datasets.Get(updated.DatasetId);
            ArgumentNullException.ThrowIfNull(dataset, nameof(dataset));
            dataset.DatasetName = updated.Name ?? string.Empty;
            dataset.DatasetDescription = updated.Description;
            dataset.ModifiedBy = userId;
            await _database.Datasets.UpdateAsync(dataset);
        }

        /// <summary>
        /// The activity is written to the database first, with the notes stored under attibuteName
        /// as its single attribute pair. An event with the same name and time is then appended to
        /// the end of caseRow. The notes go onto that event only if caseView's log has a column of
        /// that name; otherwise they exist only in the stored activity.
        /// </summary>
        public void SaveUserActivityAndUpdateEventLog(Guid projectId, Guid datasetId, string userDisplayName, string caseId, string attibuteName, string notes, string activityName, DateTime activityTime, valdetor.Engine.Model.Super.SuperCaseRow caseRow, valdetor.Engine.Model.Super.SuperCaseView caseView)
        {

            var attributePairs = new List<DatabaseRepository.Implementation.Repositories.AttributePair>() { new DatabaseRepository.Implementation.Repositories.AttributePair(attibuteName, notes) };
            _database.DatasetUserActivities.AddActivity(projectId, datasetId, caseId, activityName, activityTime, attributePairs);

            var caseLog = caseView.Log;
            var userTimelineEventRow = caseRow.AddNewEventRowToEnd(activityName, activityTime, null);


            if (caseLog.HasColumn(attibuteName))
            {
                userTimelineEventRow.SetValue(attibuteName, notes);
            }

        }
    }
}
