/*
 * Adds, updates and looks up block types by name, saving each change at once.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

public class BlockTypeRepository : RepositoryPermissioned<TblBlocktype>
{
	public BlockTypeRepository(ValdetorContext context, PermissionProfile permissions) 
		: base(context, permissions)
	{
	}

	public TblBlocktype Add(TblBlocktype tblBlockType)
	{
		Context.TblBlocktypes.Add(tblBlockType);
		Context.SaveChanges();
		return tblBlockType;
	}

	public void Update(TblBlocktype blockType)
	{
		Context.TblBlocktypes.Update(blockType);
		Context.SaveChanges();
	}

	public TblBlocktype Find(string typeName)
	{
		// Returns the first type whose name matches exactly, or null if none does.
		return Context.TblBlocktypes.Where(p => p.BlocktypeName == typeName).FirstOrDefault();
	}
}
