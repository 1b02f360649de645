/*
 * Builds a SQLite-backed ValdetorContext and adds the fixed roles, the built-in block types, the
 * desktop tenant with its settings, the desktop user and the user-to-tenant link, then writes
 * everything with one SaveChanges. Every step first checks whether its row already exists and adds
 * only what is missing, so running it against a seeded database adds nothing. The tenant step runs
 * before the link step because it returns the tenant id the link needs, whether that tenant was
 * just created or already present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository
{
    /// <summary>
    /// Seeds roles, built-in block types, the valdetor-desktop tenant, and a default desktop user.
    /// The tenant settings list must be supplied by the caller.
    ///
    /// Idempotent: re-running against an existing DB is a no-op.
    /// </summary>
    public static class SqliteDatabaseSeeder
    {
        // The desktop user identifiers come from the shared DesktopSeedIdentity constants.
        // The fixed GUIDs are deterministic so the desktop user can be detected by Guid.
        private static readonly Guid DesktopUserId = DesktopSeedIdentity.UserId;
        /// <summary>
        /// Taken from DesktopSeedIdentity so the seeded user matches the ids other code compares
        /// against.
        /// </summary>
        private static readonly Guid DesktopUserAdb2cKey = DesktopSeedIdentity.UserAdb2cKey;
        /// <summary>
        /// Stored in the user's Emails column.
        /// </summary>
        private const string DefaultDesktopEmail = DesktopSeedIdentity.UserEmail;

        /// <summary>
        /// Seeds with no tenant settings of the Desktop tenant's own: each of its settings then
        /// reads the server's value or the default.
        /// </summary>
        public static void SeedData(string connectionString)
        {
            // The factory yields an empty array, so AddRange adds no setting rows.
            SeedData(connectionString, _ => Array.Empty<TblTenantSetting>());
        }

        /// <summary>
        /// The factory gets the id of a newly created tenant and is invoked only in that case; when
        /// the tenant already exists it is never called.
        /// </summary>
        public static void SeedData(
            string connectionString,
            Func<Guid, IEnumerable<TblTenantSetting>> newTenantSettings)
        {
            // Checked up front, so a null factory fails even on a database where it would not be
            // called.
            ArgumentNullException.ThrowIfNull(newTenantSettings);

            // The connection string goes straight to the SQLite provider; no other options are
            // set.
            var optionsBuilder = new DbContextOptionsBuilder<ValdetorContext>();
            optionsBuilder.UseSqlite(connectionString);

            // The using declaration disposes the context when the method returns, after
            // SaveChanges.
            using var context = new ValdetorContext(optionsBuilder.Options);

            SeedRoles(context);
            SeedBlockTypes(context);
            var tenantId = SeedDesktopTenant(context, newTenantSettings);
            SeedDesktopUser(context);
            SeedUserTenantRelationship(context, tenantId);

            // Nothing is written before this call; the existence checks above query the database,
            // not rows added earlier in the same run.
            context.SaveChanges();
        }

        private static void SeedRoles(ValdetorContext context)
        {
            // Ids 0 to 5 are fixed; DateTime.UtcNow is read separately for each element.
            var roles = new[]
            {
                new TblRole { RoleId = 0, Name = "NoRole",              Description = "User with no role. User is part of ADB2C but does not exist in valdetorDB",                  DateCreated = DateTime.UtcNow, NormalizedName = "NOROLE" },
                new TblRole { RoleId = 1, Name = "User",                Description = "Simple user that can consume dashboards",                                                  DateCreated = DateTime.UtcNow, NormalizedName = "USER" },
                new TblRole { RoleId = 2, Name = "Executive",           Description = "Executive user who can priorities items and consume dashboards",                          DateCreated = DateTime.UtcNow, NormalizedName = "EXECUTIVE" },
                new TblRole { RoleId = 3, Name = "Analyst",             Description = "User who can design dashboards and run analysis",                                          DateCreated = DateTime.UtcNow, NormalizedName = "ANALYST" },
                new TblRole { RoleId = 4, Name = "Administrator",       Description = "Tenant administrator",                                                                     DateCreated = DateTime.UtcNow, NormalizedName = "ADMINISTRATOR" },
                new TblRole { RoleId = 5, Name = "valdetor-Administrator", Description = "valdetor super administrator - can see all",                                              DateCreated = DateTime.UtcNow, NormalizedName = "VALDETOR-ADMINISTRATOR" },
            };

            foreach (var role in roles)
            {
                // Matches on RoleId alone, so an existing row with that id keeps its current name
                // and description.
                if (!context.TblRoles.Any(r => r.RoleId == role.RoleId))
                {
                    context.TblRoles.Add(role);
                }
            }
        }

        private static void SeedBlockTypes(ValdetorContext context)
        {
            var blockTypes = new[]
            {
                new TblBlocktype { BlocktypeId = 1, BlocktypeName = "FilterBlock",      BlocktypeDescription = "" },
                new TblBlocktype { BlocktypeId = 2, BlocktypeName = "CalculatorBlock",  BlocktypeDescription = "" },
                new TblBlocktype { BlocktypeId = 3, BlocktypeName = "DashboardBlock",   BlocktypeDescription = "" },
                new TblBlocktype { BlocktypeId = 4, BlocktypeName = "OpportunityBlock", BlocktypeDescription = "" },
                new TblBlocktype { BlocktypeId = 5, BlocktypeName = "DataInsightBlock", BlocktypeDescription = "" },
                new TblBlocktype { BlocktypeId = 6, BlocktypeName = "BufferBlock",      BlocktypeDescription = "" },
                new TblBlocktype { BlocktypeId = 7, BlocktypeName = "AlertBlock",       BlocktypeDescription = "" },
            };

            foreach (var blockType in blockTypes)
            {
                // Matches on BlocktypeId alone; an existing row is left unchanged.
                if (!context.TblBlocktypes.Any(bt => bt.BlocktypeId == blockType.BlocktypeId))
                {
                    context.TblBlocktypes.Add(blockType);
                }
            }
        }

        private static Guid SeedDesktopTenant(
            ValdetorContext context,
            Func<Guid, IEnumerable<TblTenantSetting>> newTenantSettings)
        {
            // Matched by name because the tenant id is random for each database; an existing
            // tenant is returned without adding settings.
            var existing = context.TblTenants.FirstOrDefault(t => t.Name == DesktopSeedIdentity.TenantName);
            if (existing != null)
            {
                return existing.TenantId;
            }

            var tenantId = Guid.NewGuid();
            // The 32-byte key and 16-byte IV are the sizes for an AES-256 key and an AES block;
            // DatasetReadHelper later passes both to BinaryHelper to decrypt legacy datasets.
            var tenant = new TblTenant
            {
                TenantId = tenantId,
                Name = DesktopSeedIdentity.TenantName,
                DisplayName = "Desktop",
                Description = "Default Desktop tenant",
                DateCreated = DateTime.UtcNow,
                AesEncryptionKey = GenerateRandomBytes(32),
                AesEncryptionIv = GenerateRandomBytes(16),
                Autoload = true,
                TemplateTenant = false,
                TenantDisabled = false,
                IsAcademic = false,
                LastAccessTime = DateTime.UtcNow,
                LastAccessByCustomerTime = DateTime.UtcNow,
                AllowMultiRegion = false,
                PreRelease = false,
                MaxAnalystCount = 0,
                MaxUserCount = 0,
                AuthenticationMethod = "Desktop",
            };

            context.TblTenants.Add(tenant);
            // Settings are added to the same pending batch as the tenant, keyed by its new id.
            context.TblTenantSettings.AddRange(newTenantSettings(tenantId));
            return tenantId;
        }

        private static void SeedDesktopUser(ValdetorContext context)
        {
            // Detected by the fixed UserId; an existing user is not updated.
            if (context.TblUsers.Any(u => u.UserId == DesktopUserId))
            {
                return;
            }

            // RoleId 4 is the Administrator role seeded by SeedRoles.
            var user = new TblUser
            {
                UserId = DesktopUserId,
                UserAdb2cKey = DesktopUserAdb2cKey,
                RoleId = 4,
                DisplayName = "Desktop User",
                Emails = DefaultDesktopEmail,
                DateCreated = DateTime.UtcNow,
                Disabled = false,
                AcceptTerms = true,
                LastLogin = DateTime.UtcNow,
                IsServiceAccount = false,
            };

            context.TblUsers.Add(user);
        }

        private static void SeedUserTenantRelationship(ValdetorContext context, Guid tenantId)
        {
            // The pair of user and tenant ids decides existence, so a link to another tenant does
            // not block this one.
            if (context.TblUserTenants.Any(ut => ut.UserId == DesktopUserId && ut.TenantId == tenantId))
            {
                return;
            }

            var relationship = new TblUserTenant
            {
                UserId = DesktopUserId,
                TenantId = tenantId,
                CreatedDate = DateTime.UtcNow,
            };

            context.TblUserTenants.Add(relationship);
        }

        private static byte[] GenerateRandomBytes(int length)
        {
            var bytes = new byte[length];
            // A cryptographic random number generator fills the buffer; it is disposed when the
            // method returns.
            using var rng = System.Security.Cryptography.RandomNumberGenerator.Create();
            rng.GetBytes(bytes);
            return bytes;
        }
    }
}
