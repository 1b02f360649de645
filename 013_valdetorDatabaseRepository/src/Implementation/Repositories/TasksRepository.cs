/*
 * Manages task rows in the shared database context: it adds a task with the next per-project task
 * number, updates and deletes tasks, and reads tasks by project or id. Each method logs any
 * exception through Serilog with the class and method name, then rethrows it so callers still see
 * the failure. Writes are saved at once, so each call is its own unit of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

public class TasksRepository : RepositoryPermissioned<TblNotification>
{
    public TasksRepository(ValdetorContext context, PermissionProfile permissions)
        : base(context, permissions)
    {
    }

    public TblTask AddAndAsignTaskNumber(TblTask tblTask)
    {
        try
        {
            // Locking the context serializes callers that share this context object, so reading
            // the highest number and inserting the task that uses it cannot interleave between
            // them.
            lock (Context)
            {
                var nextTaskNumber = GetNextTaskNumber(tblTask);
                tblTask.TaskNumber = nextTaskNumber;

                Context.TblTasks.Add(tblTask);
                Context.SaveChanges();

                return tblTask;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            throw;
        }
    }

    private int GetNextTaskNumber(TblTask tblTask)
    {
        // Takes the task with the highest number in the same project. For tasks numbered 1, 2 and
        // 5 this yields 5, so the next number is 6, and a project with no tasks gets 1.
        var tblProjectTask = Context.TblTasks.Where(p => p.ProjectId == tblTask.ProjectId).OrderBy(p => p.TaskNumber)
            .LastOrDefault();

        var nextTaskNumber = 1;
        if (tblProjectTask != null)
        {
            nextTaskNumber = tblProjectTask.TaskNumber + 1;
        }

        return nextTaskNumber;
    }

    public TblTask Update(TblTask tblTask)
    {
        try
        {
            // The modified timestamp uses local time, not UTC.
            tblTask.DateModified = DateTime.Now;

            Context.TblTasks.Update(tblTask);
            Context.SaveChanges();
            return tblTask;
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            throw;
        }
    }

    public void Delete(Guid taskId)
    {
        try
        {
            // An id with no matching row is ignored rather than raising an error.
            var item = Context.TblTasks.Find(taskId);
            if (item != null)
            {
                Context.TblTasks.Remove(item);
                Context.SaveChanges();
            }
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            throw;
        }
    }

    public IEnumerable<TblTask> GetProjectTasks(Guid projectId)
    {
        try
        {
            // The query is deferred and runs when the caller enumerates it, after this try block
            // has already exited.
            return Context.TblTasks.Where(p => p.ProjectId == projectId);
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            throw;
        }
    }
    public int GetNewProjectTasksCount(Guid projectId)
    {
        try
        {
            // Counts only the tasks in the given project whose status id is 1.
            return Context.TblTasks.Where(p => p.ProjectId == projectId && p.TaskStatusId == 1).Count();
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            throw;
        }
    }

    public TblTask Find(Guid taskId)
    {
        try
        {
            return Context.TblTasks.Where(p => p.TaskId == taskId).FirstOrDefault();
        }
        catch (Exception e)
        {
            Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            throw;
        }
    }
}
