using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Repo for accessing information about Packages
	/// </summary>
	public class PackageRepository : RepositoryPermissioned<TblPackage>
	{
		/// <summary>
		/// Constructor that sets the Repository instance and permissions
		/// </summary>
		public PackageRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		/// <summary>
		/// Returns the specified Package from the Database
		/// </summary>
		/// <param name="packageId"> Unique identifier to return the Package</param>
		public TblPackage GetFullPackage(Guid packageId)
			=> Context.TblPackages.Include(p => p.TblPackageItems).FirstOrDefault(p => p.PackageId == packageId);

		/// <summary>
		/// Returns a list of all Packages for the specified process
		/// </summary>
		/// <param name="processName"> Process name</param>
		public List<TblPackage> GetPackagesForProcess(string processName)
			=> Context.TblPackages
				.Include(p => p.TblPackageItems)
				.Where(x => x.ProcessName == processName)
				.ToList();

		/// <summary>
		/// Returns all Packages
		/// </summary>
		public List<TblPackage> GetAllPackages()
			=> Context.TblPackages
				.Include(p => p.TblPackageItems)
				.ToList();

		/// <summary>
		/// Add a Package to the Database
		/// </summary>
		/// <param name="tblPackage">Package to add to the Database</param>
		public void Add(TblPackage tblPackage)
		{
			Context.TblPackages.Add(tblPackage);
			Context.SaveChanges();
		}

		/// <summary>
		/// Update a Package in the Database
		/// </summary>
		/// <param name="tblPackage">Package to update in the Database</param>
		public void Update(TblPackage tblPackage)
		{
			// Update attaches the whole graph. Package items reachable from tblPackage are tracked
			// and written as well.
			Context.TblPackages.Update(tblPackage);
			Context.SaveChanges();
		}

		/// <summary>
		/// Remove a Package from the Database
		/// </summary>
		/// <param name="packageId">Unique identifier to return the Package</param>
		public void Remove(Guid packageId)
		{
			// An unknown package id is a silent no-op.
			var package = Context.TblPackages.Where(package => package.PackageId == packageId)
				.FirstOrDefault();

			if (package != null)
			{
				Context.TblPackages.Remove(package);
				Context.SaveChanges();
			}
		}

		/// <summary>
		/// Add a Package Item to the Database
		/// </summary>
		/// <param name="tblPackageItem">Package Item to add to the Database</param>
		public void AddItem(TblPackageItem tblPackageItem)
		{
			// An item is added on its own, without loading its package. The package link comes
			// only from the item's own fields.
			Context.TblPackageItems.Add(tblPackageItem);
			Context.SaveChanges();
		}

		/// <summary>
		/// Remove a Package Item from the Database
		/// </summary>
		/// <param name="packageItemId">Unique identifier to return the Package Item</param>
		public void RemoveItem(int packageItemId)
		{
			// An unknown item id is a silent no-op, just as in Remove.
			var packageItem = Context.TblPackageItems.Where(packageItem => packageItem.PackageItemId == packageItemId)
				.FirstOrDefault();

			if (packageItem != null)
			{
				Context.TblPackageItems.Remove(packageItem);
				Context.SaveChanges();
			}
		}
	}
}
