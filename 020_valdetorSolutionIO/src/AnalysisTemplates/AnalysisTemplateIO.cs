/*
 * Builds analysis templates from a template investigation's notebooks. It appends one
 * AnalysisTemplate, holding only its source notebook, for each notebook whose name is not exactly
 * "~~MAIN~~".
 */
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using System.Collections.Generic;


namespace valdetor.SolutionIO.AnalysisTemplates
{
	public class AnalysisTemplateIO
	{
		public AnalysisTemplateIO(ValdetorDatabase db) { this.db = db; }

		private ValdetorDatabase db { get; set; }

		public void LoadTemplatesFromInvestigation(bool includeThumbnails, TblInvestigation templateInvestigation, List<AnalysisTemplate> list)
		{
			TblNotebook[] notebooks;

			// The flag only chooses which repository query loads the notebooks; the filtering
			// below is the same either way.
			if (includeThumbnails)
			{
				notebooks = db.Notebooks.GetAllNotebooksWithThumbnails(templateInvestigation.InvestigationId);
			}
			else
			{
				notebooks = db.Notebooks.GetAllNotebooksWithoutThumbnails(templateInvestigation.InvestigationId);
			}

			foreach (var notebook in notebooks)
			{
				if(notebook.Name != "~~MAIN~~")
				{
					var template = new AnalysisTemplate()
					{
						NotebookTemplateIsBasedOn = notebook,
					};
					// Entries already in the caller's list are kept; templates are appended after
					// them.
					list.Add(template);
				}
			}
		}

	}
}
