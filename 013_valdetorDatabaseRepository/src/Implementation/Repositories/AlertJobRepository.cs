/*
 * Wraps the context's TblAlertJobs set to read, insert, update and delete alert job rows. Lookups
 * go by job id, group, tenant, or tenant plus frequency. The setters and the bulk deletes are
 * built on these lookups. Every write method commits at once with SaveChanges or SaveChangesAsync.
 * The permission profile is only handed on to the base class; no method here reads it.
 */
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class AlertJobRepository : RepositoryPermissioned<TblAlertJob>
    {
        public AlertJobRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {
        }

        public TblAlertJob[] GetAll()
        {
            return Context.TblAlertJobs.ToArray();
        }

        public TblAlertJob[] GetAllNotDisabled()
        {
            // Only jobs whose DisableAlertJob flag is false are returned.
            return Context.TblAlertJobs.Where(p => p.DisableAlertJob == false).ToArray();
        }

        public TblAlertJob GetJob(Guid jobId)
        {
            // FirstOrDefault yields null for an unknown id, and both SetNextRunTime methods test
            // for that null.
            return Context.TblAlertJobs.Where(p => p.AlertJobId == jobId).FirstOrDefault();
        }

        public IEnumerable<TblAlertJob> GetJobsByGroup(Guid? groupId)
        {
            // A null groupId returns null rather than an empty list, so callers must check for
            // null. A real id with no matching rows returns an empty list.
            if (groupId != null)
            {
                var group = Context.TblAlertJobs.Where(p => p.GroupId == groupId);
                if (group == null)
                    return null;

                return group.ToList();
            }
            return null;
        }


        public TblAlertJob FindJob(Guid tenantId, string frequency)
        {
            // When several jobs share the tenant and frequency, the query has no ordering, so
            // which row comes back is up to the database.
            return Context.TblAlertJobs.Where(p => p.TenantId == tenantId && p.Frequency == frequency).FirstOrDefault();
        }

        public async Task SaveAsync(TblAlertJob tblJob)
        {
            // Update attaches the entity if it is not tracked and marks every column modified, so
            // the whole row is written.
            this.Context.TblAlertJobs.Update(tblJob);
            await this.Context.SaveChangesAsync();
        }

        public void Save(TblAlertJob tblJob)
        {
            this.Context.TblAlertJobs.Update(tblJob);
            this.Context.SaveChanges();
        }

        public void SetNextRunTime(Guid alertJobId, DateTime value)
        {
            // Throws ArgumentException for an unknown id; otherwise the new time is written
            // through Save as a full-row update.
            var job = this.GetJob(alertJobId);
            if (job == null)
                throw new ArgumentException($"Job with id {alertJobId} couldn't be found");

            job.NextRunTime = value;
            this.Save(job);
        }

        public async Task SetNextRunTimeAsync(Guid alertJobId, DateTime value)
        {
            var job = this.GetJob(alertJobId);
            if (job == null)
                throw new ArgumentException($"Job with id {alertJobId} couldn't be found");

            job.NextRunTime = value;
            await this.SaveAsync(job);
        }

        public async Task AddAsync(TblAlertJob newJob)
        {
            await this.Context.TblAlertJobs.AddAsync(newJob);
            // The insert is committed by the synchronous SaveChanges before the returned task
            // completes.
            this.Context.SaveChanges();
        }

        public void Delete(TblAlertJob job)
        {
            this.Context.TblAlertJobs.Remove(job);
            this.Context.SaveChanges();
        }

        public void DeleteByGroupId(Guid groupId)
        {
            var jobs = this.GetJobsByGroup(groupId);
            // Any non-null Guid reaches this point with a list. An empty list makes RemoveRange a
            // no-op, but SaveChanges still runs.
            if (jobs != null)
            {
                this.Context.TblAlertJobs.RemoveRange(jobs);
                this.Context.SaveChanges();
            }
        }

        public List<TblAlertJob> GetAllTenantJobs(Guid tenantId)
        {
            return Context.TblAlertJobs.Where(p => p.TenantId == tenantId).ToList();
        }

        public async Task DeleteTenantJobs(Guid tenantId)
        {
            var tenantJobs = this.GetAllTenantJobs(tenantId);
            // Skips the save round trip when the tenant has no jobs.
            if (tenantJobs.Any())
            {
                this.Context.TblAlertJobs.RemoveRange(tenantJobs);
                await this.Context.SaveChangesAsync();
            }
        }
    }
}
