/*
 * Stores and queries pipeline queue rows through the EF Core context held by the base repository;
 * each row is one requested run of a dataset pipeline. Rows are created by AddPipelineToQueue,
 * either for one pipeline or for each pipeline whose selector targets a given dataset, and start
 * with no run result, which is what GetNewItems looks for. A worker claims a row with
 * GrabQueueItem, which sets it to Processing in one conditional update, and SetRunResult later
 * stores the outcome. The remaining queries join rows to pipelines and tenants to find recent
 * runs, and Remove deletes a pipeline's rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class DatasetPipelineQueueRepository : RepositoryPermissioned<TblDatasetPipelineQueue>
    {
        public DatasetPipelineQueueRepository(ValdetorContext context, PermissionProfile permissions) : base(context,
            permissions)
        {
        }

        public TblDatasetPipelineQueue Get(int datasetPipelineQueueId)
        {
            // Returns null when no row has the id; SetRunResult relies on that null to raise its
            // error.
            return Context.TblDatasetPipelineQueues.FirstOrDefault(p => p.DatasetPipelineQueueId == datasetPipelineQueueId);
        }

        public TblDatasetPipelineQueue GetLastestByPipeline(Guid datasetPipelineId)
        {
            // Sorting by queue id descending makes the first match the pipeline's row with the
            // highest id; null when the pipeline has never been queued.
            return Context.TblDatasetPipelineQueues.OrderByDescending(p => p.DatasetPipelineQueueId)
                .FirstOrDefault(p => p.DatasetPipelineId == datasetPipelineId);
        }

        public TblDatasetPipelineQueue[] GetNewItems()
        {
            // Rows keep a null RunResult until GrabQueueItem marks them Processing, so claimed
            // rows drop out of this list; the oldest CreatedDate comes first.
            return Context.TblDatasetPipelineQueues.Where(p => p.RunResult == null)
                .OrderBy(p => p.CreatedDate).ToArray();
        }

        public TblDatasetPipelineQueue[] GetTenantPipelineQueue(Guid[] datasetPipelineIds)
        {
            // Contains over the array becomes an IN filter in the query, so an empty array returns
            // no rows; the result has no defined order.
            return Context.TblDatasetPipelineQueues.Where(p => datasetPipelineIds.Contains(p.DatasetPipelineId))
                .ToArray();
        }

        public TblDatasetPipelineQueue AddPipelineToQueue(Guid pipelinId, Guid? createdById, string machineName)
        {
            var item = new TblDatasetPipelineQueue();
            item.DatasetPipelineId = pipelinId;
            item.CreatedBy = createdById;
            item.MachineName = machineName;
            // A fresh ExecutionId per call means queuing the same pipeline twice gives two
            // separate rows, and RunResult stays null so the row shows up in GetNewItems.
            item.ExecutionId = Guid.NewGuid();
            Context.TblDatasetPipelineQueues.Add(item);
            // Saving here makes each call its own write, so AddPipelinesToQueueIfTheyUseDataset
            // saves once per pipeline rather than once overall.
            Context.SaveChanges();

            return item;
        }

        public void SetRunResult(int queueId, string result, int runSeconds, string errorText, string outputText)
        {
            var item = this.Get(queueId);
            if (item == null)
            {
                throw new ArgumentException($"Queue item couldn't be found: {queueId}");
            }

            // All four fields are overwritten, replacing the Processing mark from GrabQueueItem;
            // passing a null result would make the row count as new again.
            item.RunResult = result;
            item.RunSeconds = runSeconds;
            item.ErrorText = errorText;
            item.OutputText = outputText;
            Context.TblDatasetPipelineQueues.Update(item);
            Context.SaveChanges();
        }

        public TblDatasetPipeline[] FindPipelinesThatUseDataset(Guid datasetId)
        {
            // Selectors are matched to pipelines on SelectorId and kept only when the selector's
            // DatasetId equals the argument, so the result lists every pipeline that reads the
            // dataset.
            var selectors = Context.TblDatasetSelectors.Join(
                    Context.TblDatasetPipelines,
                    selector => selector.DatasetSelectorId,
                    pipeline => pipeline.SelectorId,
                    (selector, pipeline) => new { selector, pipeline })
                .Where(h => h.selector.DatasetId == datasetId)
                .Select(h => h.pipeline)
                .ToArray();

            return selectors;
        }

        public int AddPipelinesToQueueIfTheyUseDataset(Guid datasetId, Guid? createdById, string machineName)
        {
            var pipelines = this.FindPipelinesThatUseDataset(datasetId);
            // The count equals the number of rows queued, and is 0 when no pipeline uses the
            // dataset.
            int queueCount = 0;

            if (pipelines.Any())
            {
                foreach (var pipeline in pipelines)
                {
                    AddPipelineToQueue(pipeline.DatasetPipelineId, createdById, machineName);
                    queueCount++;
                }
            }

            return queueCount;
        }

        /// <summary>
        /// Get pipeline queue entries for the specific dataset that is the target of the pipeline.
        /// </summary>
        public List<TblDatasetPipelineQueue> GetPipelineForDataset(Guid datasetId)
        {
            return Context.TblDatasetPipelineQueues.Join(
                    Context.TblDatasetPipelines,
                    pq => pq.DatasetPipelineId,
                    p => p.DatasetPipelineId,
                    (pq, p) => new { pq, p })
                .Where(h => h.p.TargetDatasetId == datasetId)
                .Select(h => h.pq).ToList();
        }

        /// <summary>
        /// Get the latest pipeline / pipeline queue item for a target dataset.
        /// </summary>
        public TblDatasetPipelineQueue GetLatestPipelineForDataset(Guid datasetId)
        {
            // Unlike GetLastestByPipeline this orders by CreatedDate, and it returns null when no
            // queued pipeline targets the dataset.
            return Context.TblDatasetPipelineQueues.Join(
                    Context.TblDatasetPipelines,
                    pq => pq.DatasetPipelineId,
                    p => p.DatasetPipelineId,
                    (pq, p) => new { pq, p })
                .Where(h => h.p.TargetDatasetId == datasetId)
                .OrderByDescending(h => h.pq.CreatedDate)
                .Select(h => h.pq)
                .FirstOrDefault();
        }

        /// <summary>
        /// Get the latest successful pipeline (latest queue entry) for a dataset.
        /// </summary>
        public TblDatasetPipelineQueue GetLatestSuccessfulPipelineForDataset(Guid datasetId)
        {
            return Context.TblDatasetPipelineQueues.Join(
                    Context.TblDatasetPipelines,
                    pq => pq.DatasetPipelineId,
                    p => p.DatasetPipelineId,
                    (pq, p) => new { pq, p })
                .Where(h => h.p.TargetDatasetId == datasetId)
                .Where(h => h.pq.RunResult == "Success")
                .OrderByDescending(h => h.pq.CreatedDate)
                .Select(h => h.pq)
                .FirstOrDefault();
        }

        /// <summary>
        /// The newest queue items of the tenant's pipelines (by tenant name), newest first (the later queue id first on the same time), at most count.
        /// </summary>
        public TblDatasetPipelineQueue[] GetLatestQueueItems(string tenantName, int count)
        {
            // Both sides are lowercased so the tenant name matches regardless of case; the queue
            // id tie-break keeps the order fixed when two rows share a CreatedDate, so Take picks
            // the same rows each time.
            return (from pq in Context.TblDatasetPipelineQueues
                    join p in Context.TblDatasetPipelines on pq.DatasetPipelineId equals p.DatasetPipelineId
                    join t in Context.TblTenants on p.TenantId equals t.TenantId
                    where t.Name.ToLower() == tenantName.ToLowerInvariant()
                    orderby pq.CreatedDate descending, pq.DatasetPipelineQueueId descending
                    select pq)
                .Take(count)
                .ToArray();
        }

        /// <summary>
        /// The computer the pipeline is supposed to be run on.
        /// </summary>
        public static string PipelineMachineName { get; set; } = Environment.MachineName;

        public void Remove(Guid pipelineId)
        {
            var result = Context.TblDatasetPipelineQueues
                .Where(pipelineQueue => pipelineQueue.DatasetPipelineId == pipelineId);

            if (result != null)
            {
                // Matching rows are loaded first so each can be removed through the change
                // tracker, and one SaveChanges deletes them together.
                foreach (var item in result.ToList())
                {
                    Context.TblDatasetPipelineQueues.Remove(item);
                }

                Context.SaveChanges();
            }
        }

        /// <summary>
        /// Hands a new queue item to this run: marks it Processing on this machine, but only while
        /// it has no run result yet, so two runs never take the same item. Null when the item is
        /// missing or already taken.
        /// </summary>
        public TblDatasetPipelineQueue GrabQueueItem(int queueId)
        {
            // ExecuteUpdate sends a single UPDATE with the null-result condition straight to the
            // database and returns the affected row count, so of two concurrent callers only one
            // gets 1.
            var taken = Context.TblDatasetPipelineQueues
                .Where(p => p.DatasetPipelineQueueId == queueId && p.RunResult == null)
                .ExecuteUpdate(s => s.SetProperty(p => p.RunResult, "Processing").SetProperty(p => p.MachineName, PipelineMachineName));
            if (taken == 0)
                return null;

            // ExecuteUpdate bypasses the change tracker, so a tracked copy of this row would still
            // hold old values; AsNoTracking reads the updated row from the database.
            return Context.TblDatasetPipelineQueues.AsNoTracking().FirstOrDefault(p => p.DatasetPipelineQueueId == queueId);
        }
    }
}
