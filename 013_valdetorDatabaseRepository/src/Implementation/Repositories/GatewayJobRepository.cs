using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Repository specifically for gateway job management operations
    /// </summary>
    public class GatewayJobRepository : RepositoryPermissioned<TblGatewayJob>
    {
        public GatewayJobRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {
        }

        /// <summary>
        /// Finds a job by data source name and job name for a specific tenant
        /// </summary>
        /// <param name="tenantId">The tenant ID</param>
        /// <param name="dataSourceName">The data source name</param>
        /// <param name="jobName">The job name</param>
        /// <returns>The job if found, null otherwise</returns>
        public TblGatewayJob? FindJob(Guid tenantId, string dataSourceName, string jobName)
        {
            // FirstOrDefault without an ordering returns one arbitrary row if several jobs share
            // this data source and job name.
            return Context.TblGatewayJobs.Where(p => p.Datasource.TenantId == tenantId && p.Datasource.DatasourceName == dataSourceName && p.JobName == jobName).FirstOrDefault();
        }


        /// <summary>
        /// Finds a job by ID for a specific tenant
        /// </summary>
        /// <param name="tenantId">The tenant ID</param>
        /// <param name="jobId">The job ID</param>
        /// <returns>The job if found, null otherwise</returns>
        public TblGatewayJob? FindJob(Guid tenantId, Guid jobId)
        {
            return Context.TblGatewayJobs.Where(p => p.Datasource.TenantId == tenantId && p.JobId == jobId).FirstOrDefault();
        }

        /// <summary>
        /// Finds a job by ID, including its data source
        /// </summary>
        /// <param name="jobId">The job ID</param>
        /// <returns>The job if found, null otherwise</returns>
        public TblGatewayJob? FindJob( Guid jobId)
        {
            return Context.TblGatewayJobs.Include(p => p.Datasource).Where(p => p.JobId == jobId).FirstOrDefault();
        }


        /// <summary>
        /// Adds a new job to the database
        /// </summary>
        /// <param name="job">The job to add</param>
        public void Add(TblGatewayJob job)
        {
            Context.TblGatewayJobs.Add(job);
            Context.SaveChanges();
        }

        /// <summary>
        /// Updates an existing job
        /// </summary>
        /// <param name="job">The job to update</param>
        public void Update(TblGatewayJob job)
        {
            Context.TblGatewayJobs.Update(job);
            Context.SaveChanges();
        }

        /// <summary>
        /// Updates an existing job asynchronously
        /// </summary>
        /// <param name="job">The job to update</param>
        public async Task UpdateAsync(TblGatewayJob job)
        {
            Context.TblGatewayJobs.Update(job);
            await Context.SaveChangesAsync();
        }


        public TblGatewayJob[] GetJobs(Guid tenantId, string dataSourceName)
        {
            return Context.TblGatewayJobs.Where(p => p.Datasource.TenantId == tenantId && p.Datasource.DatasourceName == dataSourceName).ToArray();
        }

        public TblGatewayJob[] GetJobsNotRun(Guid tenantId, string dataSourceName, DateTime curTime, int maxJobs)
        {
            // Only jobs whose NextRuntime is strictly earlier than curTime are due. They are
            // ordered by job name, descending, and at most maxJobs are returned. For example, with
            // five due jobs and maxJobs = 2, only the two highest names are returned.
            return Context.TblGatewayJobs.Where(p => p.Datasource.TenantId == tenantId && p.Datasource.DatasourceName == dataSourceName && p.NextRuntime < curTime).OrderByDescending(p=>p.JobName).Take(maxJobs).ToArray();
        }


        public TblGatewayJob[] GetLogJobsNotRun(Guid tenantId, string dataSourceName, DateTime curTime)
        {
            // Log-collection jobs are matched only by the exact name "getlogs". Unlike
            // GetJobsNotRun, this list has no cap and no ordering.
            return Context.TblGatewayJobs.Where(p => p.Datasource.TenantId == tenantId && p.Datasource.DatasourceName == dataSourceName && p.NextRuntime < curTime && p.JobName == "getlogs").ToArray();
        }

        public TblGatewayJob[] GetJobs(Guid tenantId)
        {
            // Jobs come back most recent LastRuntime first, with Datasource loaded so callers can
            // read its name.
            return Context.TblGatewayJobs
                .Include(p => p.Datasource)
                .Where(p => p.Datasource.TenantId == tenantId)
                .OrderByDescending(p => p.LastRuntime)
                .ToArray();
        }

        /// <summary>
        /// Gets jobs created on or after a specific date
        /// </summary>
        /// <param name="inputDate">The date to filter by</param>
        /// <returns>Array of jobs created on or after the specified date</returns>
        public TblGatewayJob[] GetJobsCreatedAfterDate(DateTime inputDate)
        {
            return Context.TblGatewayJobs
                .Include(p => p.Datasource)
                .Where(p => p.DateCreated >= inputDate)
                .OrderBy(p => p.JobName)
                .OrderBy(p => p.Datasource.DatasourceName)
                .ToArray();
        }

        public async Task<List<TblGatewayJob>> GetJobsWithJobSettingsAsync()
        {
            // Jobs with no JobSettings are left out. Datasource is loaded for each returned job.
            return await Context.TblGatewayJobs.Include(j => j.Datasource)
                .Where(j => j.JobSettings != null).ToListAsync();
        }

        public async Task DeleteJobAsync(Guid jobId)
        {
            // An unknown id is a no-op rather than an error.
            var job = await Context.TblGatewayJobs.FirstOrDefaultAsync(j => j.JobId == jobId);
            if (job != null)
            {
                Context.TblGatewayJobs.Remove(job);
                await Context.SaveChangesAsync();
            }
        }

        public void DeleteJob(Guid jobId)
        {
            var d = Context.TblGatewayJobs.FirstOrDefault(j => j.JobId == jobId);
            if (d != null)
            {
                Context.TblGatewayJobs.Remove(d);
                Context.SaveChanges();
            }
        }

        public void RunNow(Guid jobId)
        {
            var d = Context.TblGatewayJobs.FirstOrDefault(j => j.JobId == jobId);
            if (d != null)
            {
                // Setting NextRuntime to the current UTC time makes the job due. Because the due
                // queries use a strict "<", a poll only picks it up when its curTime is later than
                // this stamp.
                d.NextRuntime = DateTime.UtcNow;
                Context.TblGatewayJobs.Update(d);
                Context.SaveChanges();
            }
        }

        public void ClearLastExecutionResult(Guid jobId)
        {
            var d = Context.TblGatewayJobs.FirstOrDefault(j => j.JobId == jobId);
            if (d != null)
            {
                // The literal "Cleared" is stored rather than null, so a cleared result stays
                // distinguishable from a job that has never reported one.
                d.LastExecutionResult = "Cleared";
                Context.TblGatewayJobs.Update(d);
                Context.SaveChanges();
            }
        }

        public void DeleteJobs(Guid[] jobGuids)
        {
            if (jobGuids != null)
            {
                foreach (Guid jobId in jobGuids)
                {
                    var p = Context.TblGatewayJobs.FirstOrDefault(j => j.JobId == jobId);
                    if (p != null)
                    {
                        Context.TblGatewayJobs.Remove(p);
                    }
                }
                // One SaveChanges commits all the removals together. Ids with no matching job are
                // skipped. A null array changes nothing.
                Context.SaveChanges();
            }
        }
        public void UpdateLastExecutionResult(Guid jobId, string lastExecutionResult)
        {
            var job = Context.TblGatewayJobs.Where(p => p.JobId == jobId).FirstOrDefault();
            if (job != null)
            {
                job.LastExecutionResult = lastExecutionResult;
                // No Update call is needed here. The entity was just loaded by this context, so
                // change tracking already records the new result.
                Context.SaveChanges();
            }
        }

        public TblGatewayJob[] GetJobsFromGroup(Guid groupId)
        {
            return Context.TblGatewayJobs.Where(p => p.GroupId == groupId).ToArray();
        }
    }
}
