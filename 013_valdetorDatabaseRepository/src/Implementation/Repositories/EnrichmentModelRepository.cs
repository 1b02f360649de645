/*
 * Records a new enrichment model for a block: AddNewModel builds the row from its arguments,
 * stamps it with the UTC time and saves it straight away.
 */
using System;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class EnrichmentModelRepository : Repository<TblNotebookTemplate>
	{
		public EnrichmentModelRepository(ValdetorContext context) : base(context)
		{
		}

		public async Task<TblEnrichmentModel> AddNewModel(Guid enrichmentBlockId, Guid enrichmentModelId, int mlType, string version, Guid? createdBy)
		{
			var tblEnrichmentModel = new TblEnrichmentModel
			{
				CreatedBy = createdBy,
				DateCreated = DateTime.UtcNow,
				EnrichmentBlockId = enrichmentBlockId,
				EnrichmentModelId = enrichmentModelId,
				MlType = mlType,
				Version = version
			};

			await Context.TblEnrichmentModels.AddAsync(tblEnrichmentModel);
			// Because the save happens here, the returned entity already exists in the database
			// when the caller gets it.
			await Context.SaveChangesAsync();

			return tblEnrichmentModel;
		}
	}
}
