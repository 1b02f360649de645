/*
 * Pairs an investigation's GUID with the GUID of a dataset.
 */
using valdetor.Shared;
using Serilog;
using System;

namespace valdetor.SolutionIO.Model
{
	public class InvestigationDatasetMap
	{
		public Guid InvestigationId { get; set; }
		public Guid DatasetId { get; set; }
	}
}
