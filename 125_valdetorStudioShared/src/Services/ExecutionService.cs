/*
 * Tracks action executions in the injected database's ActionExecutionQueues collection.
 * QueueExecution adds a row marked Queued and returns its new id. GetExecutionStatus and
 * CancelExecution later find that row by the same id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;

namespace valdetor.Studio.Shared.Services
{
    public class ExecutionService
    {
        private readonly ValdetorDatabase _database;

        public ExecutionService(ValdetorDatabase database)
        {
            _database = database;
        }

        public List<TblActionExecutionQueue> GetExecutionQueue(Guid projectId)
        {
            // Stub implementation
            return new List<TblActionExecutionQueue>();
        }

        public List<TblActionExecutionQueue> GetExecutionHistory(Guid projectId, int page, int pageSize)
        {
            // Stub implementation
            return new List<TblActionExecutionQueue>();
        }

        public TblActionExecutionQueue GetExecutionStatus(Guid executionId)
        {
            // Find can match several rows; FirstOrDefault takes the first and gives null for an
            // unknown id, so callers must check for null.
            return _database.ActionExecutionQueues.Find(aeq => aeq.ActionExecutionId == executionId).FirstOrDefault();
        }

        public bool CancelExecution(Guid executionId)
        {
            var execution = _database.ActionExecutionQueues.Find(aeq => aeq.ActionExecutionId == executionId).FirstOrDefault();
            // An unknown id returns false before any write, so callers can tell a missing
            // execution from a cancelled one.
            if (execution == null)
                return false;

            // The cancel time is taken in UTC, the same as DateCreated when the row is queued.
            _database.ActionExecutionQueues.UpdateStatus(execution.ActionExecutionId, "Cancelled", null, DateTime.UtcNow, null);
            return true;
        }

        public void ClearExecutionHistory(Guid projectId, DateTime? beforeDate = null)
        {
            // Stub implementation
        }

        public Guid QueueExecution(string entityType, Guid entityId, string entityName, Guid projectId, Guid? userId, int priority = 0)
        {
            // Stub implementation
            var executionId = Guid.NewGuid();
            // entityId is stored as ActionId, and the type and name are joined into Notes: type
            // Action and name Deploy give "Action: Deploy".
            var execution = new TblActionExecutionQueue
            {
                ActionExecutionId = executionId,
                ActionId = entityId,
                DateCreated = DateTime.UtcNow,
                Status = "Queued",
                Notes = $"{entityType}: {entityName}"
            };
            _database.ActionExecutionQueues.Add(execution);
            // The id is made here rather than by the database, so it is known before Add and can
            // be returned for later status or cancel calls.
            return executionId;
        }

        public int GetQueuePosition(Guid executionId)
        {
            // Stub implementation
            return 1;
        }

        public int GetRunningExecutionsCount()
        {
            // Stub implementation
            return 0;
        }

        public int GetQueuedExecutionsCount()
        {
            // Stub implementation
            return 0;
        }

        public double? GetAverageExecutionDuration(Guid entityId)
        {
            // Stub implementation
            return null;
        }
    }
}
