/*
 * Reads and writes report package metadata rows through the shared EF Core context, and never
 * touches the packaged files themselves. Reads use AsNoTracking, so callers get detached objects.
 * Create, CreateAsync and UpdateAsync save and then detach their entity, so the context holds no
 * tracked copy afterwards. UpdateFileMetadataAsync and DeleteAsync load a tracked row, change or
 * remove it, and save. Every timestamp is set in UTC.
 */
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Repository for managing BI ReportPackage metadata in the database.
/// </summary>
public class ReportPackageRepository
{
    /// <summary>
    /// Every method goes through this one context, so any entity left tracked stays attached for as
    /// long as the context lives.
    /// </summary>
    private readonly ValdetorContext _context;

    public ReportPackageRepository(ValdetorContext context)
    {
        _context = context;
    }

    // ==================== Package CRUD ====================

    /// <summary>
    /// Gets all packages for a project, ordered by upload date (newest first).
    /// </summary>
    public List<TblReportPackage> GetByProjectId(Guid projectId)
    {
        // Matches are sorted newest upload first. A project with no packages yields an empty list,
        // not null. Because the rows are untracked, editing them has no effect on a later
        // SaveChanges.
        return _context.TblReportPackages.AsNoTracking()
            .Where(p => p.ProjectId == projectId)
            .OrderByDescending(p => p.UploadedAt)
            .ToList();
    }

    /// <summary>
    /// Gets all packages for a project, ordered by upload date (newest first) - async version.
    /// </summary>
    public async Task<List<TblReportPackage>> GetByProjectIdAsync(Guid projectId)
    {
        return await _context.TblReportPackages.AsNoTracking()
            .Where(p => p.ProjectId == projectId)
            .OrderByDescending(p => p.UploadedAt)
            .ToListAsync();
    }

    /// <summary>
    /// Gets a package by its ID.
    /// </summary>
    public TblReportPackage? GetById(Guid packageId)
    {
        // Returns null when no row has this id.
        return _context.TblReportPackages.AsNoTracking()
            .FirstOrDefault(p => p.PackageId == packageId);
    }

    /// <summary>
    /// Gets a package by its ID - async version.
    /// </summary>
    public async Task<TblReportPackage?> GetByIdAsync(Guid packageId)
    {
        return await _context.TblReportPackages.AsNoTracking()
            .FirstOrDefaultAsync(p => p.PackageId == packageId);
    }

    /// <summary>
    /// Creates a package.
    /// </summary>
    public TblReportPackage Create(
        Guid packageId,
        Guid projectId,
        string name,
        string? description,
        string entryPoint,
        int fileCount,
        long sizeBytes,
        string originalFilename,
        string uploadedBy)
    {
        // Only name and entryPoint are checked, and each throws on null or empty. The caller
        // supplies packageId, so a duplicate id fails at SaveChanges instead of here.
        ArgumentException.ThrowIfNullOrEmpty(name);
        ArgumentException.ThrowIfNullOrEmpty(entryPoint);

        var package = new TblReportPackage
        {
            PackageId = packageId,
            ProjectId = projectId,
            Name = name,
            Description = description,
            EntryPoint = entryPoint,
            FileCount = fileCount,
            SizeBytes = sizeBytes,
            OriginalFilename = originalFilename,
            UploadedBy = uploadedBy,
            UploadedAt = DateTime.UtcNow
        };

        _context.TblReportPackages.Add(package);
        _context.SaveChanges();

        // Detaching lets a later UpdateAsync or delete on this context load the row fresh without
        // clashing with this instance. The returned object is no longer tracked.
        _context.Entry(package).State = EntityState.Detached;
        return package;
    }

    /// <summary>
    /// Creates a package - async version.
    /// </summary>
    public async Task<TblReportPackage> CreateAsync(
        Guid packageId,
        Guid projectId,
        string name,
        string? description,
        string entryPoint,
        int fileCount,
        long sizeBytes,
        string originalFilename,
        string uploadedBy)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        ArgumentException.ThrowIfNullOrEmpty(entryPoint);

        var package = new TblReportPackage
        {
            PackageId = packageId,
            ProjectId = projectId,
            Name = name,
            Description = description,
            EntryPoint = entryPoint,
            FileCount = fileCount,
            SizeBytes = sizeBytes,
            OriginalFilename = originalFilename,
            UploadedBy = uploadedBy,
            UploadedAt = DateTime.UtcNow
        };

        _context.TblReportPackages.Add(package);
        await _context.SaveChangesAsync();

        _context.Entry(package).State = EntityState.Detached;
        return package;
    }

    /// <summary>
    /// Updates package metadata (name, description, entry point).
    /// </summary>
    public async Task<TblReportPackage?> UpdateAsync(
        Guid packageId,
        string? name,
        string? description,
        string? entryPoint)
    {
        // No AsNoTracking here, because SaveChangesAsync must detect the property changes made
        // below.
        var package = await _context.TblReportPackages
            .FirstOrDefaultAsync(p => p.PackageId == packageId);

        if (package == null)
        {
            return null;
        }

        // A null argument leaves that field as it is, so Description cannot be set back to null
        // through this method. For example, UpdateAsync(id, null, "", null) sets Description to ""
        // and keeps Name and EntryPoint.
        if (name != null)
        {
            package.Name = name;
        }

        if (description != null)
        {
            package.Description = description;
        }

        if (entryPoint != null)
        {
            package.EntryPoint = entryPoint;
        }

        package.DateModified = DateTime.UtcNow;
        // DateModified is stamped even when every argument was null and nothing else changed.
        await _context.SaveChangesAsync();

        _context.Entry(package).State = EntityState.Detached;
        return package;
    }

    /// <summary>
    /// Updates file metadata after file changes.
    /// </summary>
    public async Task UpdateFileMetadataAsync(Guid packageId, int fileCount, long sizeBytes, string entryPoint)
    {
        // The check runs before the lookup, so an empty entryPoint throws even when the package
        // does not exist.
        ArgumentException.ThrowIfNullOrEmpty(entryPoint);

        var package = await _context.TblReportPackages
            .FirstOrDefaultAsync(p => p.PackageId == packageId);

        if (package == null)
        {
            // A missing package is ignored silently, and the caller gets no signal that nothing
            // was written.
            return;
        }

        package.FileCount = fileCount;
        package.SizeBytes = sizeBytes;
        package.EntryPoint = entryPoint;
        package.DateModified = DateTime.UtcNow;

        // Unlike UpdateAsync, the entity stays tracked by the context after this save.
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Deletes a package by ID. Does not delete files from storage.
    /// </summary>
    public async Task<bool> DeleteAsync(Guid packageId)
    {
        var package = await _context.TblReportPackages
            .FirstOrDefaultAsync(p => p.PackageId == packageId);

        if (package == null)
        {
            // False means no row had this id, and nothing was saved.
            return false;
        }

        _context.TblReportPackages.Remove(package);
        await _context.SaveChangesAsync();

        return true;
    }
}
