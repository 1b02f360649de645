/*
 * Saves screen visits through the shared context, which the constructor requires to be non-null;
 * AddAsync rejects a null visit, then adds and saves it in the same call.
 */
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

public class PiScreenVisitRepository
{
	protected readonly ValdetorContext Context;

	public PiScreenVisitRepository(ValdetorContext context)
	{
		Context = context ?? throw new ArgumentNullException(nameof(context));
	}

	public async Task AddAsync(TblPiScreenVisit visit, CancellationToken cancellationToken = default)
	{
		if (visit == null)
		{
			throw new ArgumentNullException(nameof(visit));
		}

		Context.TblPiScreenVisits.Add(visit);
		// SaveChangesAsync also writes any other pending changes this context is tracking, not
		// only the new visit.
		await Context.SaveChangesAsync(cancellationToken);
	}
}

/// <summary>
/// A screen visit together with the name of the project it belongs to.
/// </summary>
public sealed record PiScreenVisitRow(TblPiScreenVisit Visit, string ProjectName);
