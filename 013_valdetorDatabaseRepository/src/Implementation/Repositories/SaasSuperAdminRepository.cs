/*
 * Maintains the set of platform superadmin emails. Each email argument is trimmed and lowercased
 * first, so one person maps to one row whatever the case or surrounding spaces. Adds and removes
 * return a bool instead of throwing when the row already exists or is missing. Each write saves at
 * once.
 */
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Repository for the platform-level SaaS superAdmin set. Emails are trimmed and lowercased
/// before they are stored or looked up.
/// </summary>
public class SaasSuperAdminRepository
{
    protected readonly ValdetorContext Context;

    public SaasSuperAdminRepository(ValdetorContext context)
    {
        Context = context;
    }

    public async Task<List<TblSaasSuperAdmin>> ListAsync()
    {
        // Sorting by the stored Email orders rows written by AddAsync without regard to case,
        // since those emails are already lowercased.
        return await Context.TblSaasSuperAdmins
            .OrderBy(tbl_saas_super_admin => tbl_saas_super_admin.Email)
            .ToListAsync();
    }

    public async Task<List<string>> ListEmailsAsync()
    {
        return await Context.TblSaasSuperAdmins
            .OrderBy(tbl_saas_super_admin => tbl_saas_super_admin.Email)
            .Select(tbl_saas_super_admin => tbl_saas_super_admin.Email)
            .ToListAsync();
    }

    public async Task<bool> IsSuperAdminAsync(string email)
    {
        // Throws for null, empty or whitespace-only input before any query runs.
        ArgumentException.ThrowIfNullOrWhiteSpace(email);
        var normalized = Normalize(email);
        return await Context.TblSaasSuperAdmins.AnyAsync(
            tbl_saas_super_admin => tbl_saas_super_admin.Email == normalized);
    }

    public async Task<int> CountAsync()
    {
        return await Context.TblSaasSuperAdmins.CountAsync();
    }

    /// <summary>Returns true if a row was added; false if the email was already present.</summary>
    public async Task<bool> AddAsync(string email, string addedBy)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(email);
        var normalized = Normalize(email);
        // When the normalized email is already present, this returns false without a write. The
        // addedBy argument is stored as given, unchecked.
        if (await Context.TblSaasSuperAdmins.AnyAsync(
                tbl_saas_super_admin => tbl_saas_super_admin.Email == normalized))
        {
            return false;
        }

        Context.TblSaasSuperAdmins.Add(new TblSaasSuperAdmin
        {
            SuperAdminId = Guid.NewGuid(),
            Email = normalized,
            AddedBy = addedBy,
            DateAdded = DateTime.UtcNow
        });
        await Context.SaveChangesAsync();
        return true;
    }

    /// <summary>Returns true if a row was removed; false if not found.</summary>
    public async Task<bool> RemoveAsync(string email)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(email);
        var normalized = Normalize(email);
        // Uses the same normalization, so an email that differs from the stored one only in case
        // or outer spaces still finds its row.
        var row = await Context.TblSaasSuperAdmins.FirstOrDefaultAsync(
            tbl_saas_super_admin => tbl_saas_super_admin.Email == normalized);
        if (row is null)
        {
            return false;
        }

        Context.TblSaasSuperAdmins.Remove(row);
        await Context.SaveChangesAsync();
        return true;
    }

    private static string Normalize(string email)
    {
        // ToLowerInvariant gives the same result on every machine, whatever its current culture.
        return email.Trim().ToLowerInvariant();
    }
}
