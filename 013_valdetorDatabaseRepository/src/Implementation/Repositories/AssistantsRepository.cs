using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Repository for managing Copilot Assistants
    /// </summary>
    public class AssistantsRepository : Repository<TblCopilotAssistant>
    {
        /// <summary>
        /// Initializes a new instance of the AssistantsRepository class
        /// </summary>
        /// <param name="context">Database context</param>
        public AssistantsRepository(ValdetorContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Creates a new assistant
        /// </summary>
        /// <param name="projectId">Project identifier (null for tenant-level assistants)</param>
        /// <param name="assistantName">Name of the assistant</param>
        /// <param name="description">Description of the assistant</param>
        /// <param name="model">AI model to use (e.g., "gpt-4o", "gpt-4o-mini")</param>
        /// <param name="temperature">Temperature parameter (0.0-2.0, optional, defaults to model's default)</param>
        /// <param name="systemMessage">System message to guide assistant behavior</param>
        /// <param name="isGlobal">If true, assistant can access all analyses</param>
        /// <param name="createdBy">User who created the assistant</param>
        /// <returns>Created assistant</returns>
        public TblCopilotAssistant Create(
            Guid? projectId,
            string assistantName,
            string description,
            string model,
            double? temperature,
            string systemMessage,
            bool isGlobal,
            string createdBy)
        {
            // The id is generated here rather than by the database, so the returned entity carries
            // it at once.
            var assistant = new TblCopilotAssistant
            {
                CopilotAssistantId = Guid.NewGuid(),
                ProjectId = projectId,
                AssistantName = assistantName,
                Description = description,
                Model = model,
                Temperature = temperature,
                SystemMessage = systemMessage,
                IsGlobal = isGlobal,
                CreatedBy = createdBy,
                DateCreated = DateTime.UtcNow
            };

            Context.TblCopilotAssistants.Add(assistant);
            Context.SaveChanges();

            return assistant;
        }

        /// <summary>
        /// Edits an existing assistant
        /// </summary>
        /// <param name="copilotAssistantId">Assistant identifier</param>
        /// <param name="assistantName">New name for the assistant</param>
        /// <param name="description">New description</param>
        /// <param name="model">New AI model</param>
        /// <param name="temperature">New temperature (nullable)</param>
        /// <param name="systemMessage">New system message</param>
        /// <param name="isGlobal">Global flag</param>
        /// <returns>Updated assistant</returns>
        public TblCopilotAssistant Edit(
            Guid copilotAssistantId,
            string assistantName,
            string description,
            string model,
            double? temperature,
            string systemMessage,
            bool isGlobal)
        {
            // Lookup is by id alone; ProjectId is neither checked nor changed, so an assistant
            // cannot move between projects through this method.
            var assistant = Context.TblCopilotAssistants
                .FirstOrDefault(a => a.CopilotAssistantId == copilotAssistantId);

            // Null tells the caller the id was not found; no exception is thrown.
            if (assistant == null)
                return null;

            assistant.AssistantName = assistantName;
            assistant.Description = description;
            assistant.Model = model;
            // Temperature is always overwritten, so passing null clears a previously set value.
            assistant.Temperature = temperature;
            assistant.SystemMessage = systemMessage;
            assistant.IsGlobal = isGlobal;
            assistant.DateModified = DateTime.UtcNow;

            // The entity is already tracked from the query above, so Update also marks every
            // column as modified.
            Context.TblCopilotAssistants.Update(assistant);
            Context.SaveChanges();

            return assistant;
        }

        /// <summary>
        /// Deletes an assistant
        /// </summary>
        /// <param name="copilotAssistantId">Assistant identifier</param>
        /// <returns>True if deleted successfully</returns>
        public bool Delete(Guid copilotAssistantId)
        {
            var assistant = Context.TblCopilotAssistants
                .FirstOrDefault(a => a.CopilotAssistantId == copilotAssistantId);

            if (assistant == null)
                return false;

            Context.TblCopilotAssistants.Remove(assistant);
            Context.SaveChanges();

            return true;
        }

        /// <summary>
        /// Gets all assistants
        /// </summary>
        /// <returns>Queryable of all assistants</returns>
        public IQueryable<TblCopilotAssistant> GetAll()
        {
            // Returns the raw DbSet with tracking on; filtering and execution are left to the
            // caller.
            return Context.TblCopilotAssistants;
        }
    }
}
