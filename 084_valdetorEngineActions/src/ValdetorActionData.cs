/*
 * Carries the execution and action identity plus the notebooks and users an action works on;
 * GetNotebookList gives a new empty list when NotebookList is null, without storing it.
 */
using System;
using System.Collections.Generic;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Blocks;

namespace valdetor.Engine.Actions;

public class ValdetorActionData
{
	public Guid ExecutionId { get; set; }
	public Guid ActionId { get; set; }
	public string ActionName { get; set; }
	public string ActionDescription { get; set; }

	public List<ValdetorNotebook> NotebookList { get; set; }

	public List<UserDto> UserList { get; set; }

	public List<ValdetorNotebook> GetNotebookList()
	{
		if (NotebookList == null)
		{
			return new List<ValdetorNotebook>();
		}

		return NotebookList;
	}
}
