/*
 * Manages user accounts and their tenant memberships for API endpoints: paged listing, lookups by
 * id or email, creation, updates, tenant assignment and removal, and tenant capacity checks. Reads
 * and user-row updates go through the repositories on ValdetorDbService.Database. Assignment rows
 * are written through a fresh ValdetorContext built from the same connection string.
 * AssignUserToTenant and CreateUserInTenant call ValidateUserLimits before inserting a membership
 * row. Every public method except the constructor and InitializeFullPermissions catches exceptions
 * and returns a Failure result with an "Internal error:" message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.SuperLogging;
using valdetor.Studio.Api.Dto.User;

namespace valdetor.Studio.Shared.Services;

/// <summary>
/// Service for managing users
/// Provides user management operations for API endpoints
/// </summary>
public class UserService
{
    /// <summary>
    /// Set once by the constructor; the source of every repository call and of the connection
    /// string used for the direct context writes.
    /// </summary>
    private ValdetorDbService DbService { get; set; }
    /// <summary>
    /// Used for information and warning messages only; caught exceptions are written through the
    /// static Log.Error instead.
    /// </summary>
    private ILogger<UserService> Logger { get; set; }

    /// <summary>
    /// Both dependencies are stored as-is; each method reads them on every call rather than caching
    /// repository results.
    /// </summary>
    public UserService(ILogger<UserService> logger, ValdetorDbService dbService)
    {
        Logger = logger;
        DbService = dbService;
    }

    /// <summary>
    /// Grant full permissions during initial setup
    /// </summary>
    public void InitializeFullPermissions()
    {
        // Unlike the other methods there is no try/catch here, so any exception from
        // InitFullPermissions reaches the caller.
        DbService.InitFullPermissions(null);
    }

    /// <summary>
    /// Get paginated list of users with optional filtering
    /// </summary>
    public async Task<UserListResult> GetUsers(
        Guid? tenantId,
        bool includeDisabled,
        int page,
        int pageSize,
        string? role,
        string? search)
    {
        // Any exception inside becomes UserListResult.Failure carrying the exception message, so
        // callers check the result rather than catching.
        try
        {
            // Validate pagination
            if (page < 1)
                return UserListResult.Failure("Page number must be 1 or greater");

            // The bound is inclusive on both ends: 1 and 1000 pass, 0 and 1001 fail before any
            // database work.
            if (pageSize < 1 || pageSize > 1000)
                return UserListResult.Failure("Page size must be between 1 and 1000");

            // Both are assigned in each branch below and then packed into the response.
            List<UserListItemDto> users;
            int totalCount;

            // The tenant-scoped branch loads full user entities and builds tenant data from the
            // one requested tenant; the cross-tenant branch loads projected rows that already
            // carry TenantCount and TenantNames.
            if (tenantId.HasValue)
            {
                // Get users for specific tenant
                var allTenantUsers = DbService.Database.Users.GetAllUsersWithTenant(tenantId.Value, includeDisabled);

                // Apply role filter
                if (!string.IsNullOrWhiteSpace(role))
                {
                    // In this branch the role filter matches the role's NormalizedName
                    // case-insensitively, and users whose Role or NormalizedName is null are
                    // dropped.
                    allTenantUsers = allTenantUsers
                        .Where(u => u.Role?.NormalizedName?.Equals(role, StringComparison.OrdinalIgnoreCase) == true)
                        .ToArray();
                }

                // Apply search filter
                if (!string.IsNullOrWhiteSpace(search))
                {
                    // The term is lowered once and matched as a substring of the lowered email or
                    // display name, so "ann" matches "Joanne"; a null email or name simply fails
                    // that side of the test.
                    var searchLower = search.ToLowerInvariant();
                    allTenantUsers = allTenantUsers
                        .Where(u =>
                            (u.Emails?.ToLowerInvariant().Contains(searchLower) == true) ||
                            (u.DisplayName?.ToLowerInvariant().Contains(searchLower) == true))
                        .ToArray();
                }

                // The count is taken after filtering and before paging, so a client can derive the
                // page count: 45 matches at pageSize 20 is 3 pages. Paging skips (page - 1) *
                // pageSize rows, so page 3 at size 20 returns items 41 to 60; a page past the end
                // returns an empty list with Success.
                totalCount = allTenantUsers.Length;

                // Apply pagination
                users = allTenantUsers
                    .Skip((page - 1) * pageSize)
                    .Take(pageSize)
                    .ToList()
                    .Select(u => new UserListItemDto
                    {
                        UserId = u.UserId,
                        Email = u.Emails ?? string.Empty,
                        DisplayName = u.DisplayName ?? string.Empty,
                        RoleName = u.Role?.Name ?? "Unknown",
                        Disabled = u.Disabled,
                        IsServiceAccount = u.IsServiceAccount,
                        HomeTenantId = u.HomeTenantId,
                        LastLogin = u.LastLogin != DateTime.MinValue ? (DateTime?)u.LastLogin : null,
                        TenantCount = 1, // User is assigned to at least this tenant
                        TenantNames = DbService.Database.Tenants.AdminGetTenantById(tenantId.Value)?.DisplayName ?? "Unknown",
                        Tenants = new List<TenantAssignmentDto>
                        {
                            new TenantAssignmentDto
                            {
                                // Each of these rows reports TenantCount 1 and lists only the
                                // requested tenant, and the tenant is fetched by id separately for
                                // TenantNames, TenantName and TenantDisplayName. AssignedDate here
                                // is the user's DateCreated, not the membership row's CreatedDate.
                                TenantId = tenantId.Value,
                                TenantName = DbService.Database.Tenants.AdminGetTenantById(tenantId.Value)?.Name ?? "unknown",
                                TenantDisplayName = DbService.Database.Tenants.AdminGetTenantById(tenantId.Value)?.DisplayName ?? "Unknown",
                                AssignedDate = u.DateCreated
                            }
                        }
                    })
                    .ToList();
            }
            else
            {
                // Get all users across tenants
                var userData = DbService.Database.Users.GetAllUsersAcrossTenantsData(includeDisabled).ToList();

                // Apply role filter
                if (!string.IsNullOrWhiteSpace(role))
                {
                    // This branch filters on RoleName, the display role name, not on
                    // NormalizedName as the tenant branch does.
                    userData = userData
                        .Where(u => u.RoleName?.Equals(role, StringComparison.OrdinalIgnoreCase) == true)
                        .ToList();
                }

                // Apply search filter
                if (!string.IsNullOrWhiteSpace(search))
                {
                    // Same lowered substring match as the tenant branch, applied to the projected
                    // Email and DisplayName.
                    var searchLower = search.ToLowerInvariant();
                    userData = userData
                        .Where(u =>
                            u.Email.ToLowerInvariant().Contains(searchLower) ||
                            u.DisplayName.ToLowerInvariant().Contains(searchLower))
                        .ToList();
                }

                // Counted after both filters and before paging, matching the tenant branch.
                totalCount = userData.Count;

                // Apply pagination
                var paginatedData = userData
                    .Skip((page - 1) * pageSize)
                    .Take(pageSize)
                    .ToList();

                // Build UserListItemDto with ALL assigned tenants per user
                users = paginatedData
                    .Select(u =>
                    {
                        // One GetAssignedTenants call per user on the page, so a page of 50 makes
                        // 50 lookups. Tenants holds the full membership list, while TenantCount
                        // and TenantNames come straight from the projected row.
                        var assignedTenants = DbService.Database.Users.GetAssignedTenants(u.UserId);
                        return new UserListItemDto
                        {
                            UserId = u.UserId,
                            Email = u.Email,
                            DisplayName = u.DisplayName,
                            RoleName = u.RoleName,
                            Disabled = u.Disabled,
                            IsServiceAccount = u.IsServiceAccount,
                            HomeTenantId = u.HomeTenantId,
                            LastLogin = u.LastLogin,
                            TenantCount = u.TenantCount,
                            TenantNames = u.TenantNames,
                            Tenants = assignedTenants.Select(ut => new TenantAssignmentDto
                            {
                                TenantId = ut.TenantId,
                                TenantName = ut.Tenant?.Name ?? "unknown",
                                TenantDisplayName = ut.Tenant?.DisplayName ?? "Unknown",
                                AssignedDate = ut.CreatedDate
                            }).ToList()
                        };
                    })
                    .ToList();
            }

            // Page and PageSize echo the validated inputs so the caller can line up TotalCount
            // with the slice returned.
            return UserListResult.Success(new UserListResponseDto
            {
                Users = users,
                TotalCount = totalCount,
                Page = page,
                PageSize = pageSize
            });
        }
        catch (Exception ex)
        {
            // Only the error is logged here; the caller receives the message text through the
            // Failure result.
            Log.Error(ex, "Failed to get users");
            return UserListResult.Failure($"Internal error: {ex.Message}");
        }
    }

    /// <summary>
    /// Get user details by ID
    /// </summary>
    public UserDetailsResult GetUserById(Guid userId, Guid? tenantId)
    {
        // Returns UserDetailsResult in every case, using error codes USER_NOT_FOUND and
        // USER_NOT_IN_TENANT for the expected misses.
        try
        {
            // A missing user is reported before any tenant check, so an unknown id always yields
            // USER_NOT_FOUND even when tenantId is given.
            var user = DbService.Database.Users.GetUserById(userId);
            if (user == null)
                return UserDetailsResult.Failure($"User with ID '{userId}' not found", "USER_NOT_FOUND");

            // If tenantId provided, verify user is assigned to that tenant
            if (tenantId.HasValue && !DbService.Database.Users.GetAssignedTenants(userId).Any(ut => ut.TenantId == tenantId.Value))
                return UserDetailsResult.Failure($"User '{userId}' is not assigned to tenant '{tenantId.Value}'", "USER_NOT_IN_TENANT");

            // Get all tenant assignments
            var assignedTenants = DbService.Database.Users.GetAssignedTenants(userId);

            // The membership list is fetched again here after the tenant check. TenantNames joins
            // at most the first three display names, so a user in 5 tenants gets "A, B, C" with
            // TenantCount 5. A LastLogin of DateTime.MinValue is turned into null. DateCreated is
            // filled here but not in the list view.
            var detailsUser = new UserListItemDto
            {
                UserId = user.UserId,
                Email = user.Emails ?? string.Empty,
                DisplayName = user.DisplayName ?? string.Empty,
                RoleName = user.Role?.Name ?? "Unknown",
                Disabled = user.Disabled,
                IsServiceAccount = user.IsServiceAccount,
                HomeTenantId = user.HomeTenantId,
                LastLogin = user.LastLogin != DateTime.MinValue ? (DateTime?)user.LastLogin : null,
                TenantCount = assignedTenants.Count(),
                TenantNames = string.Join(", ", assignedTenants.Take(3).Select(ut => ut.Tenant?.DisplayName ?? "Unknown")),
                Tenants = assignedTenants.Select(ut => new TenantAssignmentDto
                {
                    TenantId = ut.TenantId,
                    TenantName = ut.Tenant?.Name ?? "unknown",
                    TenantDisplayName = ut.Tenant?.DisplayName ?? "Unknown",
                    AssignedDate = ut.CreatedDate
                }).ToList(),
                DateCreated = user.DateCreated
            };

            // The tenant filter only gates access; Tenants still lists every membership of the
            // user.
            return UserDetailsResult.Success(detailsUser);
        }
        catch (Exception ex)
        {
            // The user id is included in the logged message to identify the failing lookup.
            Log.Error(ex, $"Failed to get user '{userId}'");
            return UserDetailsResult.Failure($"Internal error: {ex.Message}");
        }
    }

    /// <summary>
    /// Create a new user
    /// </summary>
    public async Task<UserCreationResult> CreateUser(string email, string displayName, string firstName, string lastName, string roleName)
    {
        // Checks run in order email, display name, role name, then duplicate email, then role
        // existence; the first failure returns and nothing is written.
        try
        {
            if (string.IsNullOrWhiteSpace(email))
                return UserCreationResult.Failure("Email is required");

            if (string.IsNullOrWhiteSpace(displayName))
                return UserCreationResult.Failure("Display name is required");

            if (string.IsNullOrWhiteSpace(roleName))
                return UserCreationResult.Failure("Role name is required");

            // Check if user already exists
            var existingUser = DbService.Database.Users.FindUserByEmail(email);
            // An email match rejects the call with DUPLICATE_EMAIL before the role is looked up.
            if (existingUser != null)
                return UserCreationResult.Failure($"A user with email '{email}' already exists", "DUPLICATE_EMAIL");

            // Verify role exists
            var role = DbService.Database.Roles.Get(roleName);
            // The role must exist before AddUser is called, so an unknown role leaves no partial
            // user behind.
            if (role == null)
                return UserCreationResult.Failure($"Role '{roleName}' does not exist", "INVALID_ROLE");

            // Create user (AddUser takes displayName, email as separate parameters)
            var newUser = DbService.Database.Users.AddUser(displayName, email, roleName, false);

            // Logged only after AddUser returns, using the id it generated.
            Logger.LogInformation($"Successfully created user {newUser.UserId} ({email})");

            // This path never touches tenant membership, so AssignedToTenant is false; the
            // returned email and name are the inputs, not values re-read from the stored user.
            return UserCreationResult.Success(new UserCreatedDto
            {
                UserId = newUser.UserId,
                Email = email,
                DisplayName = displayName,
                Message = "User created successfully",
                AssignedToTenant = false,
                WelcomeEmailSent = false
            });
        }
        catch (Exception ex)
        {
            // The email, not a user id, identifies the failure because no user may have been
            // created.
            Log.Error(ex, $"Failed to create user '{email}'");
            return UserCreationResult.Failure($"Internal error: {ex.Message}");
        }
    }

    /// <summary>
    /// Update an existing user
    /// </summary>
    public async Task<UserUpdateResult> UpdateUser(
        Guid userId,
        string? displayName,
        string? roleName,
        bool? disabled,
        bool? isServiceAccount,
        Guid? homeTenantId,
        string? firstName = null,
        string? lastName = null)
    {
        // Changes are made on the loaded entity and saved by a single UpdateUser call; any
        // validation Failure returns before that call, so nothing from this request is persisted.
        try
        {
            var user = DbService.Database.Users.GetUserById(userId);
            if (user == null)
                return UserUpdateResult.Failure($"User with ID '{userId}' not found", "USER_NOT_FOUND");

            // Only set when a value actually differs, so a request that repeats current values
            // skips the save.
            var hasChanges = false;

            // Update display name
            if (!string.IsNullOrWhiteSpace(displayName) && user.DisplayName != displayName)
            {
                // A null or blank display name means "leave unchanged"; this method cannot clear
                // the name.
                user.DisplayName = displayName;
                hasChanges = true;
            }

            // Update role
            if (!string.IsNullOrWhiteSpace(roleName))
            {
                // An unknown role fails the whole request even if other fields were already
                // changed in memory, since the save comes later.
                var role = DbService.Database.Roles.Get(roleName);
                if (role == null)
                    return UserUpdateResult.Failure($"Role '{roleName}' does not exist", "INVALID_ROLE");

                if (user.RoleId != role.RoleId)
                {
                    // RoleId and the Role navigation are set together so later checks in this
                    // method see the new role.
                    user.RoleId = role.RoleId;
                    user.Role = role;
                    hasChanges = true;
                }
            }

            // Update disabled status
            if (disabled.HasValue && user.Disabled != disabled.Value)
            {
                // Only applied when the flag is supplied and differs from the stored value.
                user.Disabled = disabled.Value;
                hasChanges = true;
            }

            // Update service account flag
            if (isServiceAccount.HasValue && user.IsServiceAccount != isServiceAccount.Value)
            {
                // Only Administrator and TenantAdmin roles can be service accounts
                if (isServiceAccount.Value && user.RoleId != 5 && user.RoleId != 10)
                    return UserUpdateResult.Failure("Only Administrator and TenantAdmin roles can be service accounts", "INVALID_ROLE_FOR_SERVICE_ACCOUNT");

                // Only RoleId 5 or 10 may be promoted. The check reads user.RoleId after any role
                // change above, so changing the role and promoting in the same request is judged
                // against the new role.
                user.IsServiceAccount = isServiceAccount.Value;
                hasChanges = true;

                // If promoting to service account, require homeTenantId
                if (isServiceAccount.Value && !homeTenantId.HasValue)
                {
                    // Returned before the save, so the flag set just above is discarded when no
                    // home tenant is supplied.
                    return UserUpdateResult.Failure("Home tenant ID is required when promoting to service account", "HOME_TENANT_REQUIRED");
                }

                // If demoting from service account, clear homeTenantId
                if (!isServiceAccount.Value)
                {
                    // Demotion always clears the home tenant. If a homeTenantId is also sent with
                    // a demotion, the block below sees a mismatch on a non-service account and
                    // fails with NOT_A_SERVICE_ACCOUNT.
                    user.HomeTenantId = null;
                    hasChanges = true;
                }
            }

            // Update home tenant (for service accounts)
            if (homeTenantId.HasValue && user.HomeTenantId != homeTenantId.Value)
            {
                // Verify tenant exists
                var tenant = DbService.Database.Tenants.AdminGetTenantById(homeTenantId.Value);
                // Tenant existence is checked before the service-account rule, so an unknown
                // tenant is reported as TENANT_NOT_FOUND either way.
                if (tenant == null)
                    return UserUpdateResult.Failure($"Tenant '{homeTenantId.Value}' not found", "TENANT_NOT_FOUND");

                // Only service accounts can have home tenant
                if (!user.IsServiceAccount)
                    return UserUpdateResult.Failure("Home tenant can only be set for service accounts", "NOT_A_SERVICE_ACCOUNT");

                // On promotion IsServiceAccount is already true from the block above, so the
                // supplied home tenant is accepted here.
                user.HomeTenantId = homeTenantId.Value;
                hasChanges = true;
            }

            // The single save point for all user-row changes made above.
            if (hasChanges)
            {
                DbService.Database.Users.UpdateUser(user);
                Logger.LogInformation($"Successfully updated user {userId}");
            }

            // Update Identity names if provided
            if (firstName != null || lastName != null)
            {
                // Runs whenever either name is non-null, after and independent of the user-row
                // save. If it throws, the caller gets Failure even though the user-row changes
                // were already saved.
                var identityUpdated = await DbService.Database.Users.UpdateIdentityUserNamesAsync(
                    userId,
                    firstName,
                    lastName
                );

                // A false result only logs a warning; the overall result is still Success.
                if (!identityUpdated)
                {
                    Logger.LogWarning($"User {userId} not found in AspNetUsers table - Identity names not updated");
                    // Don't fail the entire update if Identity user doesn't exist yet
                }
                else
                {
                    Logger.LogInformation($"Successfully updated Identity names for user {userId}");
                }
            }

            // Success is returned even when nothing changed.
            return UserUpdateResult.Success("User updated successfully");
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Failed to update user '{userId}'");
            return UserUpdateResult.Failure($"Internal error: {ex.Message}");
        }
    }

    /// <summary>
    /// Assign an existing user to a tenant
    /// </summary>
    public async Task<UserAssignmentResult> AssignUserToTenant(Guid userId, Guid tenantId, string? roleName)
    {
        // Order: user exists, tenant exists, capacity, then duplicate membership, and finally the
        // insert.
        try
        {
            var user = DbService.Database.Users.GetUserById(userId);
            if (user == null)
                return UserAssignmentResult.Failure($"User with ID '{userId}' not found", "USER_NOT_FOUND");

            var tenant = DbService.Database.Tenants.AdminGetTenantById(tenantId);
            if (tenant == null)
                return UserAssignmentResult.Failure($"Tenant with ID '{tenantId}' not found", "TENANT_NOT_FOUND");

            // Use provided roleName or fall back to user's current role
            var effectiveRoleName = roleName ?? user.Role?.NormalizedName ?? string.Empty;

            // Validate tenant capacity limits before assignment
            var limitValidation = ValidateUserLimits(tenantId, effectiveRoleName);
            // effectiveRoleName falls back to the user's current NormalizedName and then to an
            // empty string; an empty string is not "User", so ValidateUserLimits checks the
            // analyst limit. The role name is used only for this check and is not stored on the
            // membership row.
            if (!limitValidation.IsSuccess)
                return limitValidation;

            // Get database connection string and create context with retry policy
            var connectionString = DbService.Database.GetConnectionString();
            // A separate context is built per call on the repository's connection string;
            // EnableRetryOnFailure(10) lets EF Core retry transient SQL Server failures up to 10
            // times. The using declaration disposes it when the method returns.
            var optionsBuilder = new DbContextOptionsBuilder<ValdetorContext>();
            optionsBuilder.UseSqlServer(connectionString, x => x.EnableRetryOnFailure(10));

            // Create user-tenant assignment directly in TblUserTenant table
            using var context = new ValdetorContext(optionsBuilder.Options);

            // Check if assignment already exists
            var existingAssignment = await context.TblUserTenants
                .FirstOrDefaultAsync(ut => ut.UserId == userId && ut.TenantId == tenantId);

            // The duplicate check reads before the insert, returning ALREADY_ASSIGNED when a row
            // for this user and tenant exists.
            if (existingAssignment != null)
                return UserAssignmentResult.Failure($"User '{user.DisplayName}' is already assigned to tenant '{tenant.DisplayName}'", "ALREADY_ASSIGNED");

            // Create new assignment
            var tenantUser = new TblUserTenant
            {
                UserId = userId,
                TenantId = tenantId,
                CreatedDate = DateTime.UtcNow
            };
            // CreatedDate is stored in UTC and is what the read methods report as AssignedDate.
            context.TblUserTenants.Add(tenantUser);
            await context.SaveChangesAsync();

            Logger.LogInformation($"Successfully assigned user {userId} to tenant {tenantId}");

            // The message uses display names from the lookups above, not ids.
            return UserAssignmentResult.Success($"User '{user.DisplayName}' assigned to tenant '{tenant.DisplayName}'");
        }
        catch (Exception ex)
        {
            // Both ids are logged so the failing pair can be identified.
            Log.Error(ex, $"Failed to assign user '{userId}' to tenant '{tenantId}'");
            return UserAssignmentResult.Failure($"Internal error: {ex.Message}");
        }
    }

    /// <summary>
    /// Remove user from tenant
    /// </summary>
    public async Task<UserAssignmentResult> RemoveUserFromTenant(Guid userId, Guid tenantId)
    {
        // Removal checks only that the user, tenant and membership row exist; no capacity or role
        // rule applies.
        try
        {
            var user = DbService.Database.Users.GetUserById(userId);
            if (user == null)
                return UserAssignmentResult.Failure($"User with ID '{userId}' not found", "USER_NOT_FOUND");

            var tenant = DbService.Database.Tenants.AdminGetTenantById(tenantId);
            if (tenant == null)
                return UserAssignmentResult.Failure($"Tenant with ID '{tenantId}' not found", "TENANT_NOT_FOUND");

            // Get database connection string and create context with retry policy
            var connectionString = DbService.Database.GetConnectionString();
            var optionsBuilder = new DbContextOptionsBuilder<ValdetorContext>();
            optionsBuilder.UseSqlServer(connectionString, x => x.EnableRetryOnFailure(10));

            // Find and remove the user-tenant assignment
            using var context = new ValdetorContext(optionsBuilder.Options);
            // Reads the single membership row for this user and tenant pair in the new context.
            var assignment = await context.TblUserTenants
                .FirstOrDefaultAsync(ut => ut.UserId == userId && ut.TenantId == tenantId);

            // A missing row is reported as NOT_ASSIGNED rather than treated as success.
            if (assignment == null)
                return UserAssignmentResult.Failure($"User '{user.DisplayName}' is not assigned to tenant '{tenant.DisplayName}'", "NOT_ASSIGNED");

            // Remove marks the row and SaveChangesAsync deletes it; the user record itself is
            // untouched.
            context.TblUserTenants.Remove(assignment);
            await context.SaveChangesAsync();

            Logger.LogInformation($"Successfully removed user {userId} from tenant {tenantId}");

            // Returned only after the delete has been saved.
            return UserAssignmentResult.Success($"User '{user.DisplayName}' removed from tenant '{tenant.DisplayName}'");
        }
        catch (Exception ex)
        {
            // Errors are logged with both ids before the Failure is returned.
            Log.Error(ex, $"Failed to remove user '{userId}' from tenant '{tenantId}'");
            return UserAssignmentResult.Failure($"Internal error: {ex.Message}");
        }
    }

    /// <summary>
    /// Create a user and assign them to a tenant atomically
    /// If user already exists, assigns them to the tenant instead of creating duplicate
    /// </summary>
    public async Task<UserCreationResult> CreateUserInTenant(
        Guid tenantId,
        string email,
        string displayName,
        string firstName,
        string lastName,
        string roleName)
    {
        // Declared outside the try and assigned in both branches below, whether the user is found
        // or created.
        Guid userId;

        // Order: tenant, role, email lookup, optional user creation, capacity, duplicate
        // membership, insert. The role is validated even when the user already exists.
        try
        {
            // Verify tenant exists
            var tenant = DbService.Database.Tenants.AdminGetTenantById(tenantId);
            // An unknown tenant stops the call before any user is created.
            if (tenant == null)
                return UserCreationResult.Failure($"Tenant with ID '{tenantId}' not found", "TENANT_NOT_FOUND");

            // Verify role exists
            var role = DbService.Database.Roles.Get(roleName);
            if (role == null)
                return UserCreationResult.Failure($"Role '{roleName}' does not exist", "INVALID_ROLE");

            // Check if user already exists
            var existingUser = DbService.Database.Users.FindUserByEmail(email);
            // Tracks whether this call created the user; it decides between Success and Failure on
            // the later exits.
            bool userCreated = false;

            // For an existing user the supplied display name and role are not applied to the user
            // record.
            if (existingUser != null)
            {
                // User exists - use their ID to assign to tenant
                userId = existingUser.UserId;
            }
            else
            {
                // User doesn't exist - create new user
                // Validate input parameters
                if (string.IsNullOrWhiteSpace(email))
                    return UserCreationResult.Failure("Email is required");

                // Email and display name are only required when no user matched; a blank email
                // reaching this branch fails here.
                if (string.IsNullOrWhiteSpace(displayName))
                    return UserCreationResult.Failure("Display name is required");

                // Create user (AddUser takes displayName, email as separate parameters)
                var newUser = DbService.Database.Users.AddUser(displayName, email, roleName, false);

                // From here on the new user exists, so later failures cannot undo its creation.
                userId = newUser.UserId;
                userCreated = true;

                // Logged as soon as the user exists, before the capacity check.
                Logger.LogInformation($"Created new user {userId} ({email})");
            }

            // Validate tenant capacity limits BEFORE assignment
            var limitValidation = ValidateUserLimits(tenantId, roleName);
            // The capacity check runs after creation, so a new user can exist without a
            // membership; that case returns Success with AssignedToTenant false and the limit
            // message embedded. The limit is checked against the requested roleName even for an
            // existing user.
            if (!limitValidation.IsSuccess)
            {
                if (userCreated)
                {
                    return UserCreationResult.Success(new UserCreatedDto
                    {
                        UserId = userId,
                        Email = email,
                        DisplayName = displayName,
                        Message = $"User created but could not be assigned to tenant: {limitValidation.ErrorMessage}",
                        AssignedToTenant = false,
                        WelcomeEmailSent = false
                    });
                }

                // For an existing user a capacity failure is a real Failure, keeping the limit's
                // error code.
                return UserCreationResult.Failure(limitValidation.ErrorMessage ?? "Capacity limit reached", limitValidation.ErrorCode);
            }

            // Get database connection string and create context with retry policy
            var connectionString = DbService.Database.GetConnectionString();
            // Same retrying context setup as AssignUserToTenant.
            var optionsBuilder = new DbContextOptionsBuilder<ValdetorContext>();
            optionsBuilder.UseSqlServer(connectionString, x => x.EnableRetryOnFailure(10));

            // Create user-tenant assignment directly in TblUserTenant table
            using var context = new ValdetorContext(optionsBuilder.Options);

            // Check if assignment already exists
            var existingAssignment = await context.TblUserTenants
                .FirstOrDefaultAsync(ut => ut.UserId == userId && ut.TenantId == tenantId);

            // If a membership row already exists, a newly created user is reported as Success with
            // AssignedToTenant true.
            if (existingAssignment != null)
            {
                if (userCreated)
                {
                    return UserCreationResult.Success(new UserCreatedDto
                    {
                        UserId = userId,
                        Email = email,
                        DisplayName = displayName,
                        Message = "User created and was already assigned to tenant",
                        AssignedToTenant = true,
                        TenantId = tenantId,
                        WelcomeEmailSent = false
                    });
                }
                else
                {
                    // An existing user who is already a member is rejected with ALREADY_ASSIGNED,
                    // naming the user by email.
                    return UserCreationResult.Failure($"User '{email}' is already assigned to tenant '{tenant.DisplayName}'", "ALREADY_ASSIGNED");
                }
            }

            // Create new assignment
            var tenantUser = new TblUserTenant
            {
                UserId = userId,
                TenantId = tenantId,
                CreatedDate = DateTime.UtcNow
            };
            // Added and saved in this context only; the user-row write done earlier by AddUser is
            // separate and not rolled back if this save fails.
            context.TblUserTenants.Add(tenantUser);
            await context.SaveChangesAsync();

            Logger.LogInformation($"Assigned user {userId} to tenant {tenantId}");

            // For an existing user the stored display name is returned, falling back to the
            // supplied one when the stored value is null.
            return UserCreationResult.Success(new UserCreatedDto
            {
                UserId = userId,
                Email = email,
                DisplayName = userCreated ? displayName : (existingUser?.DisplayName ?? displayName),
                Message = userCreated ? "User created and assigned to tenant successfully" : "Existing user assigned to tenant successfully",
                AssignedToTenant = true,
                TenantId = tenantId,
                WelcomeEmailSent = false
            });
        }
        catch (Exception ex)
        {
            // Any exception after AddUser still yields a Failure even though the user may already
            // have been created.
            Log.Error(ex, $"Failed to create user '{email}' in tenant '{tenantId}'");
            return UserCreationResult.Failure($"Internal error: {ex.Message}");
        }
    }

    /// <summary>
    /// Update a user within tenant context (ensures user belongs to tenant)
    /// </summary>
    public async Task<UserUpdateResult> UpdateUserInTenant(
        Guid userId,
        Guid tenantId,
        string? displayName,
        string? roleName)
    {
        // Only display name and role can change here. The role is on the user row, so changing it
        // in one tenant's context changes it everywhere.
        try
        {
            var user = DbService.Database.Users.GetUserById(userId);
            if (user == null)
                return UserUpdateResult.Failure($"User with ID '{userId}' not found", "USER_NOT_FOUND");

            // Verify tenant exists
            var tenant = DbService.Database.Tenants.AdminGetTenantById(tenantId);
            if (tenant == null)
                return UserUpdateResult.Failure($"Tenant with ID '{tenantId}' not found", "TENANT_NOT_FOUND");

            // Verify user is assigned to this tenant
            var assignedTenants = DbService.Database.Users.GetAssignedTenants(userId);
            // Membership is required; a user outside this tenant gets USER_NOT_IN_TENANT even
            // though both exist.
            if (!assignedTenants.Any(ut => ut.TenantId == tenantId))
                return UserUpdateResult.Failure($"User '{userId}' is not assigned to tenant '{tenantId}'", "USER_NOT_IN_TENANT");

            // Only set when a value actually differs, so an unchanged request skips the save.
            var hasChanges = false;

            // Update display name
            if (!string.IsNullOrWhiteSpace(displayName) && user.DisplayName != displayName)
            {
                // Blank input leaves the name unchanged, as in UpdateUser.
                user.DisplayName = displayName;
                hasChanges = true;
            }

            // Update role
            if (!string.IsNullOrWhiteSpace(roleName))
            {
                // The role must exist, as in UpdateUser.
                var role = DbService.Database.Roles.Get(roleName);
                // Returned before the save, so a display-name change made above is discarded.
                if (role == null)
                    return UserUpdateResult.Failure($"Role '{roleName}' does not exist", "INVALID_ROLE");

                if (user.RoleId != role.RoleId)
                {
                    user.RoleId = role.RoleId;
                    user.Role = role;
                    hasChanges = true;
                }
            }

            // Service-account and home-tenant fields are never touched on this path.
            if (hasChanges)
            {
                DbService.Database.Users.UpdateUser(user);
                Logger.LogInformation($"Updated user {userId} in tenant context {tenantId}");
            }

            // Returns Success even when nothing changed.
            return UserUpdateResult.Success("User updated successfully");
        }
        catch (Exception ex)
        {
            // Both ids are logged to identify the failing request.
            Log.Error(ex, $"Failed to update user '{userId}' in tenant '{tenantId}'");
            return UserUpdateResult.Failure($"Internal error: {ex.Message}");
        }
    }

    /// <summary>
    /// Get user by email address, optionally filtered by tenant
    /// </summary>
    public UserDetailsResult GetUserByEmail(string email, Guid? tenantId = null)
    {
        // Resolves the email to an id and then delegates to GetUserById, so both lookups return
        // the same details shape.
        try
        {
            if (string.IsNullOrWhiteSpace(email))
                return UserDetailsResult.Failure("Email is required");

            var user = DbService.Database.Users.FindUserByEmail(email);
            if (user == null)
                return UserDetailsResult.Failure($"User with email '{email}' not found", "USER_NOT_FOUND");

            // If tenantId provided, verify user is assigned to that tenant
            if (tenantId.HasValue)
            {
                // The membership check here is repeated by GetUserById because tenantId is passed
                // on.
                var assignedTenants = DbService.Database.Users.GetAssignedTenants(user.UserId);
                if (!assignedTenants.Any(ut => ut.TenantId == tenantId.Value))
                    return UserDetailsResult.Failure($"User with email '{email}' is not assigned to tenant '{tenantId.Value}'", "USER_NOT_IN_TENANT");
            }

            // Return full user details
            return GetUserById(user.UserId, tenantId);
        }
        catch (Exception ex)
        {
            // The email identifies the failure since no id may have been resolved.
            Log.Error(ex, $"Failed to get user by email '{email}'");
            return UserDetailsResult.Failure($"Internal error: {ex.Message}");
        }
    }

    /// <summary>
    /// Get all tenants a user is assigned to
    /// </summary>
    public UserTenantsResult GetUserTenants(Guid userId)
    {
        // Returns every membership with no tenant filter and no pagination.
        try
        {
            var user = DbService.Database.Users.GetUserById(userId);
            if (user == null)
                return UserTenantsResult.Failure($"User with ID '{userId}' not found", "USER_NOT_FOUND");

            // Get all tenant assignments for this user
            var assignedTenants = DbService.Database.Users.GetAssignedTenants(userId);

            // Null tenant navigations fall back to "unknown"/"Unknown", the same defaults used in
            // the other methods.
            var tenantAssignments = assignedTenants
                .Select(ut => new TenantAssignmentDto
                {
                    TenantId = ut.TenantId,
                    TenantName = ut.Tenant?.Name ?? "unknown",
                    TenantDisplayName = ut.Tenant?.DisplayName ?? "Unknown",
                    AssignedDate = ut.CreatedDate
                })
                .ToList();

            // Email and DisplayName are turned into empty strings when null, so the response never
            // carries nulls for them.
            return UserTenantsResult.Success(new UserTenantsResponseDto
            {
                UserId = user.UserId,
                Email = user.Emails ?? string.Empty,
                DisplayName = user.DisplayName ?? string.Empty,
                Tenants = tenantAssignments
            });
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Failed to get tenants for user '{userId}'");
            return UserTenantsResult.Failure($"Internal error: {ex.Message}");
        }
    }

    /// <summary>
    /// Validate that adding a user to a tenant doesn't exceed capacity limits
    /// </summary>
    /// <param name="tenantId">The tenant ID to check limits for</param>
    /// <param name="roleName">The role being assigned (checks analyst limit if not "User", otherwise the user limit)</param>
    /// <returns>UserAssignmentResult indicating if assignment is allowed</returns>
    public UserAssignmentResult ValidateUserLimits(Guid tenantId, string roleName)
    {
        // Counts only users from GetAllUsersWithTenant with includeDisabled false, so disabled
        // members don't use up capacity. A limit of 0 or less means unlimited.
        try
        {
            // Get the tenant with limits
            var tenant = DbService.Database.Tenants.AdminGetTenantById(tenantId);
            if (tenant == null)
                return UserAssignmentResult.Failure($"Tenant '{tenantId}' not found", "TENANT_NOT_FOUND");

            // Get current user counts for this tenant
            var tenantUsers = DbService.Database.Users.GetAllUsersWithTenant(tenantId, false);

            // Check analyst limit (if adding a non-user role, applies to all roles except "User")
            if (roleName != null && !roleName.Equals("User", StringComparison.OrdinalIgnoreCase))
            {
                // Count analysts (anyone NOT with normalized name "User")
                var currentAnalystCount = tenantUsers.Count(u =>
                    u.Role?.NormalizedName != null &&
                    !u.Role.NormalizedName.Equals("User", StringComparison.OrdinalIgnoreCase));

                // Any role name other than "User" (case-insensitive) checks the analyst limit,
                // counting members whose role NormalizedName is set and is not "User"; members
                // with no role count toward neither limit. The check is "current >= max", so with
                // MaxAnalystCount 5, four current analysts pass and five fail.
                if (tenant.MaxAnalystCount > 0 && currentAnalystCount >= tenant.MaxAnalystCount)
                {
                    return UserAssignmentResult.Failure(
                        $"Tenant has reached maximum analyst limit. Current: {currentAnalystCount}, Max: {tenant.MaxAnalystCount}",
                        "ANALYST_LIMIT_REACHED");
                }
            }
            else
            {
                // Check total user limit (count users with "User" normalized name)
                var currentUserCount = tenantUsers.Count(u =>
                    u.Role?.NormalizedName?.Equals("User", StringComparison.OrdinalIgnoreCase) == true);

                // A null roleName also lands in this branch. Only members whose role
                // NormalizedName is "User" are counted, so with MaxUserCount 10 and ten such
                // members, the next "User" assignment fails.
                if (tenant.MaxUserCount > 0 && currentUserCount >= tenant.MaxUserCount)
                {
                    return UserAssignmentResult.Failure(
                        $"Tenant has reached maximum user limit. Current: {currentUserCount}, Max: {tenant.MaxUserCount}",
                        "USER_LIMIT_REACHED");
                }
            }

            // Success only means the limit held when counted; nothing is reserved, and the caller
            // inserts the row afterwards.
            return UserAssignmentResult.Success("Capacity limits validated");
        }
        catch (Exception ex)
        {
            // A lookup failure here becomes a Failure result, which both callers treat as a
            // blocked assignment.
            Log.Error(ex, $"Failed to validate user limits for tenant '{tenantId}'");
            return UserAssignmentResult.Failure($"Internal error: {ex.Message}");
        }
    }
}
