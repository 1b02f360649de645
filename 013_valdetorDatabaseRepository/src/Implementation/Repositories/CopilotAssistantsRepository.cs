/*
 * Creates, edits, deletes and reads copilot assistant rows through the Context inherited from
 * Repository, with blocking methods that mirror the async ones. Each write method builds or loads
 * a TblCopilotAssistant, changes it and saves straight away, so each call is its own save and
 * nothing is batched across calls. Edit and delete find rows by CopilotAssistantId and report a
 * missing row as null or false instead of throwing. The read methods either load all rows into a
 * list or return the set as a query the caller can build on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class CopilotAssistantsRepository : Repository<TblCopilotAssistant>
	{
		public CopilotAssistantsRepository(ValdetorContext context) : base(context)
		{
		}

		/// <summary>
		/// Stores a new assistant under the caller's id and stamps DateCreated in UTC; DateModified
		/// is left unset. The object returned is the same instance added to the context and stays
		/// tracked after the save.
		/// </summary>
		public async Task<TblCopilotAssistant> CreateAsync(Guid copilotAssistantId, Guid? projectId, string assistantName, string description,
			string model, double? temperature, string systemMessage, bool isGlobal, string createdBy,
			bool valdetorControlled = false, string assistantTypename = "", Guid? parentId = null)
		{
			var assistant = new TblCopilotAssistant
			{
				CopilotAssistantId = copilotAssistantId,
				ProjectId = projectId,
				AssistantName = assistantName,
				Description = description,
				Model = model,
				Temperature = temperature,
				SystemMessage = systemMessage,
				IsGlobal = isGlobal,
				CreatedBy = createdBy,
				DateCreated = DateTime.UtcNow,
				ValdetorControlled = valdetorControlled,
				AssistantTypename = assistantTypename,
				ParentId = parentId
			};

			Context.TblCopilotAssistants.Add(assistant);
			await Context.SaveChangesAsync();

			return assistant;
		}

		public async Task<TblCopilotAssistant> CreateAsync(Guid? projectId, string assistantName, string description,
			string model, double? temperature, string systemMessage, bool isGlobal, string createdBy,
			bool valdetorControlled = false, string assistantTypename = "", Guid? parentId = null)
		{
			// Generates a fresh Guid and delegates to the overload above, so both paths share one
			// construction and save.
			return await CreateAsync(Guid.NewGuid(), projectId, assistantName, description, model, temperature,
				systemMessage, isGlobal, createdBy, valdetorControlled, assistantTypename, parentId);
		}

		public async Task<TblCopilotAssistant> EditAsync(Guid copilotAssistantId, string assistantName, string description,
			string model, double? temperature, string systemMessage, bool isGlobal,
			bool valdetorControlled = false, string assistantTypename = "", Guid? parentId = null)
		{
			// Returns null without saving when no row has this id.
			var assistant = await Context.TblCopilotAssistants.FirstOrDefaultAsync(a => a.CopilotAssistantId == copilotAssistantId);
			if (assistant == null)
				return null;

			// Every field below is written unconditionally. A caller that omits the optional
			// arguments resets ValdetorControlled to false, AssistantTypename to an empty string
			// and ParentId to null. ProjectId, CreatedBy and DateCreated are not changed here.
			assistant.AssistantName = assistantName;
			assistant.Description = description;
			assistant.Model = model;
			assistant.Temperature = temperature;
			assistant.SystemMessage = systemMessage;
			assistant.IsGlobal = isGlobal;
			assistant.ValdetorControlled = valdetorControlled;
			assistant.AssistantTypename = assistantTypename;
			assistant.ParentId = parentId;
			assistant.DateModified = DateTime.UtcNow;

			// The loaded entity is already tracked. Update marks every property as modified, so
			// the save writes the whole row rather than only the changed columns.
			Context.TblCopilotAssistants.Update(assistant);
			await Context.SaveChangesAsync();

			return assistant;
		}

		public async Task<bool> DeleteAsync(Guid copilotAssistantId)
		{
			// Returns false when the id is not found, and true only after the removal has been
			// saved.
			var entity = await Context.TblCopilotAssistants.FirstOrDefaultAsync(a => a.CopilotAssistantId == copilotAssistantId);
			if (entity == null)
				return false;

			Context.TblCopilotAssistants.Remove(entity);
			await Context.SaveChangesAsync();

			return true;
		}

		/// <summary>
		/// Returns all assistants as a list
		/// </summary>
		public async Task<List<TblCopilotAssistant>> GetAllAsync()
		{
			// Loads the whole table into memory with no filter or ordering.
			return await Context.TblCopilotAssistants.ToListAsync();
		}

		/// <summary>
		/// Finds assistant by context type for valdetor-controlled assistants
		/// </summary>
		/// <param name="contextType">The context type to search for</param>
		/// <returns>The assistant matching the context type, or null if not found</returns>
		public async Task<TblCopilotAssistant> GetByContextTypeAsync(string contextType)
		{
			// Only rows with ValdetorControlled set are matched. With several matches, which one
			// comes back is not fixed, as there is no ordering.
			return await Context.TblCopilotAssistants
				.FirstOrDefaultAsync(a => a.ContextType == contextType && a.ValdetorControlled == true);
		}

		public async Task<TblCopilotAssistant> FindByIdAsync(Guid assistantId)
		{
			// Uses the same id lookup as the edit and delete methods and returns null when nothing
			// matches.
			return await Context.TblCopilotAssistants.FirstOrDefaultAsync(a => a.CopilotAssistantId == assistantId);
		}

		public TblCopilotAssistant Create(Guid? projectId, string assistantName, string description,
			string model, double? temperature, string systemMessage, bool isGlobal, string createdBy,
			bool valdetorControlled = false, string assistantTypename = "", Guid? parentId = null)
		{
			// Builds the entity itself with a new Guid rather than delegating to another method,
			// so any change to the field mapping must be made here as well as in CreateAsync.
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
				DateCreated = DateTime.UtcNow,
				ValdetorControlled = valdetorControlled,
				AssistantTypename = assistantTypename,
				ParentId = parentId
			};

			Context.TblCopilotAssistants.Add(assistant);
			Context.SaveChanges();

			return assistant;
		}

		public TblCopilotAssistant Edit(Guid copilotAssistantId, string assistantName, string description,
			string model, double? temperature, string systemMessage, bool isGlobal,
			bool valdetorControlled = false, string assistantTypename = "", Guid? parentId = null)
		{
			// Follows EditAsync: it returns null on a missing id, and omitted optional arguments
			// reset the same fields.
			var assistant = Context.TblCopilotAssistants.FirstOrDefault(a => a.CopilotAssistantId == copilotAssistantId);
			if (assistant == null)
				return null;

			assistant.AssistantName = assistantName;
			assistant.Description = description;
			assistant.Model = model;
			assistant.Temperature = temperature;
			assistant.SystemMessage = systemMessage;
			assistant.IsGlobal = isGlobal;
			assistant.ValdetorControlled = valdetorControlled;
			assistant.AssistantTypename = assistantTypename;
			assistant.ParentId = parentId;
			assistant.DateModified = DateTime.UtcNow;

			Context.TblCopilotAssistants.Update(assistant);
			Context.SaveChanges();

			return assistant;
		}

		public bool Delete(Guid copilotAssistantId)
		{
			// Returns false on a missing id and true after the removal is saved.
			var entity = Context.TblCopilotAssistants.FirstOrDefault(a => a.CopilotAssistantId == copilotAssistantId);
			if (entity == null)
				return false;

			Context.TblCopilotAssistants.Remove(entity);
			Context.SaveChanges();

			return true;
		}

		/// <summary>
		/// Returns all assistants as IQueryable
		/// </summary>
		public IQueryable<TblCopilotAssistant> GetAll()
		{
			// Returns the set itself, not a list. No query runs until the caller enumerates it,
			// and that must happen while this Context is still usable.
			return Context.TblCopilotAssistants;
		}
	}
}
