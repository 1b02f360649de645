/*
 * Stores and queries gateway job execution rows through the EF Core context inherited from
 * RepositoryPermissioned, and every write saves at once. Reads filter by job id or execution id
 * and order by creation or start time. Other reads pick rows by their Result, StitchResult and
 * TransformResult strings to find executions ready for the stitch step and then the transform
 * step. Each clear method loads one row by execution id, nulls a group of fields and saves, and
 * throws when no row matches.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository.Implementation.Repositories;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class GatewayJobExecutionRepository : RepositoryPermissioned<TblGatewayJobExecution>
    {
        public GatewayJobExecutionRepository(
            ValdetorContext context,
            PermissionProfile permissions)
            : base(context, permissions)
        {
        }

        /// <summary>
        /// Stamps DateCreated in UTC, overwriting any value the caller set, then saves at once. The
        /// orderings in GetLatest(Guid), GetLatestExecutions and Find rely on this stamp.
        /// </summary>
        public void Add(TblGatewayJobExecution tblExecution)
        {
            tblExecution.DateCreated = DateTime.UtcNow;
            Context.TblGatewayJobExecutions.Add(tblExecution);
            Context.SaveChanges();
        }

        /// <summary>
        /// Returns every execution of the job, and an empty array for a job that has none.
        /// </summary>
        public TblGatewayJobExecution[] GetAll(Guid jobId)
        {
            return Context.TblGatewayJobExecutions.Where(p => p.JobId == jobId).ToArray();
        }

        /// <summary>
        /// Sorts newest DateStarted first before Take, so maxRows 5 returns the five most recently
        /// started executions across all jobs. includeJobInfo also loads the Job navigation.
        /// </summary>
        public TblGatewayJobExecution[] GetLatest(int maxRows, bool includeJobInfo = false)
        {
            if (includeJobInfo)
            {
                return Context.TblGatewayJobExecutions.OrderByDescending(p => p.DateStarted).Include(p => p.Job).Take(maxRows).ToArray();
            }
            return Context.TblGatewayJobExecutions.OrderByDescending(p => p.DateStarted).Take(maxRows).ToArray();
        }

        /// <summary>
        /// Orders ascending by DateCreated and takes the last row, so the most recently created
        /// execution for the job comes back, or null when the job has none.
        /// </summary>
        public TblGatewayJobExecution GetLatest(Guid jobId)
        {
            var execution = Context.TblGatewayJobExecutions
                .Where(p => p.JobId == jobId)
                .OrderBy(p => p.DateCreated)
                .LastOrDefault();

            return execution;
        }


        /// <summary>
        /// Sorts newest first by DateCreated and caps the result at maxExecutions, so 3 gives the
        /// three latest executions of the job.
        /// </summary>
        public TblGatewayJobExecution[] GetLatestExecutions(Guid jobId, int maxExecutions)
        {
            var executions = Context.TblGatewayJobExecutions.Where(p => p.JobId == jobId)
                .OrderByDescending(p => p.DateCreated).Take(maxExecutions);
            return executions.ToArray();
        }

        /// <summary>
        /// Loads the Job navigation together with the row. If several rows shared the id, the most
        /// recently created would be returned, and null comes back when none matches.
        /// </summary>
        public TblGatewayJobExecution Find(Guid jobExecutionId)
        {
            var execution = Context.TblGatewayJobExecutions.Include(p => p.Job)
                .Where(p => p.ExecutionId == jobExecutionId)
                .OrderBy(p => p.DateCreated)
                .LastOrDefault();

            return execution;
        }

        /// <summary>
        /// Writes the given state string onto the execution with this ExecutionId and throws when
        /// no row has that id.
        /// </summary>
        public async Task AddJobExecutionStateAsync(Guid jobExecutionId, string executionState)
        {
            var jobExecution = await Context.TblGatewayJobExecutions.FirstOrDefaultAsync(e => e.ExecutionId == jobExecutionId);
            if (jobExecution == null)
            {
                throw new Exception("Job Execution not found!");
            }
            jobExecution.ExecutionState = executionState;

            Context.TblGatewayJobExecutions.Update(jobExecution);
            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// Marks the whole passed entity as modified and saves, so every column is written from
        /// that object.
        /// </summary>
        public void Update(TblGatewayJobExecution jobExecution)
        {
            Context.TblGatewayJobExecutions.Update(jobExecution);
            Context.SaveChanges();
        }

        /// <summary>
        /// Sets ExecutionState back to null, undoing AddJobExecutionStateAsync, and throws the same
        /// way when the id is unknown.
        /// </summary>
        public async Task ClearJobExecutionStateAsync(Guid jobExecutionId)
        {
            var jobExecution = await Context.TblGatewayJobExecutions.FirstOrDefaultAsync(e => e.ExecutionId == jobExecutionId);
            if (jobExecution == null)
            {
                throw new Exception("Job Execution not found!");
            }
            jobExecution.ExecutionState = null;

            Context.TblGatewayJobExecutions.Update(jobExecution);
            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// Resets the four transform fields. While StitchResult is still "Success", the row then
        /// matches GetExecutionsThatNeedsToBeTransformed again.
        /// </summary>
        public async Task ClearJobExecutionTransformerState(Guid jobExecutionId)
        {
            var jobExecution = await Context.TblGatewayJobExecutions.FirstOrDefaultAsync(e => e.ExecutionId == jobExecutionId);
            if (jobExecution == null)
            {
                throw new Exception("Job Execution not found!");
            }
            jobExecution.TransformResult = null;
            jobExecution.TransformNotes = null;
            jobExecution.TransformStarted = null;
            jobExecution.TransformEnded = null;

            Context.TblGatewayJobExecutions.Update(jobExecution);
            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// Resets the four stitch fields. While Result is "Success", the row then matches
        /// GetExecutionsThatNeedsToBeStiched again.
        /// </summary>
        public async Task ClearJobExecutionStitchState(Guid jobExecutionId)
        {
            var jobExecution = await Context.TblGatewayJobExecutions.FirstOrDefaultAsync(e => e.ExecutionId == jobExecutionId);
            if (jobExecution == null)
            {
                throw new Exception("Job Execution not found!");
            }
            jobExecution.StitchResult = null;
            jobExecution.StitchStarted = null;
            jobExecution.StitchEnded = null;
            jobExecution.StitchNotes = null;

            Context.TblGatewayJobExecutions.Update(jobExecution);
            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// Picks successful executions whose StitchResult is null, empty or whitespace.
        /// </summary>
        public TblGatewayJobExecution[] GetExecutionsThatNeedsToBeStiched()
        {
            return Context.TblGatewayJobExecutions
                .Where(p => string.IsNullOrWhiteSpace(p.StitchResult) && p.Result == "Success")
                .ToArray();
        }

        /// <summary>
        /// Joins each execution to its job and keeps successful executions whose job has a
        /// PackageId and whose StitchResult is null. An empty StitchResult is not matched here,
        /// unlike the whitespace test in GetExecutionsThatNeedsToBeStiched.
        /// </summary>
        public TblGatewayJobExecution[] GetExecutionsWithPackagesThatNeedsToBeStiched()
        {
            var info = from exe in Context.TblGatewayJobExecutions
                       join job in Context.TblGatewayJobs on exe.JobId equals job.JobId
                       where exe.Result == "Success" && job.PackageId != null && exe.StitchResult == null
                       select exe;

            return info.ToArray();
        }

        /// <summary>
        /// Uses the same join with a null PackageId, so this method and the one above split the
        /// stitch candidates by whether the job has a package.
        /// </summary>
        public TblGatewayJobExecution[] GetExecutionsWithoutPackagesThatNeedsToBeStiched()
        {
            var info = from exe in Context.TblGatewayJobExecutions
                       join job in Context.TblGatewayJobs on exe.JobId equals job.JobId
                       where exe.Result == "Success" && job.PackageId == null && exe.StitchResult == null
                       select exe;

            return info.ToArray();
        }

        /// <summary>
        /// An execution is ready to transform only once stitching has recorded "Success" and while
        /// TransformResult is still blank.
        /// </summary>
        public TblGatewayJobExecution[] GetExecutionsThatNeedsToBeTransformed()
        {
            return Context.TblGatewayJobExecutions
                .Where(jobExecution => jobExecution.StitchResult == "Success" && string.IsNullOrWhiteSpace(jobExecution.TransformResult))
                .ToArray();
        }
    }
}
