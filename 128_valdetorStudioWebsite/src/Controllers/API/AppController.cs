using valdetor.Authorization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Dto.App;
using valdetor.Studio.Api.Helpers;
using valdetor.SuperLogging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace valdetor.Studio.Website.Controllers.API;

[Route("api/{tenantId}/[controller]")]
[RequestSizeLimit(1_073_741_824)] // 1GB request limit
public class AppController : PublicApiControllerBase
{
  private readonly ValdetorDbService _dbService;

  /// <summary>
  /// Initializes a new instance of the <see cref="AppController"/> class.
  /// </summary>
  /// <param name="dbService">The database service.</param>
  /// <exception cref="ArgumentNullException">dbService cannot be null</exception>
  public AppController(ValdetorDbService dbService)
  {
    ArgumentNullException.ThrowIfNull(dbService, nameof(dbService));

    _dbService = dbService;
    // Every request starts from this setup. Only handlers that call InitWithAuthenticatedUser
    // re-init the service with the caller's user id; the rest run under this setup.
    _dbService.InitFullPermissions(null);
  }

  /// <summary>
  /// Test endpoint that requires no authentication.
  /// </summary>
  /// <returns>A success message.</returns>
  /// <response code="200">Returns success message.</response>
  [HttpGet("unauthorized-ping")]
  [AllowAnonymous]
  public ActionResult<string> UnauthorizedPing()
  {
    // Anonymous by design, so routing can be checked without a token or a tenant.
    return Ok("App API Ping Successful");
  }

  [HttpGet("ping")]
  public ActionResult<string> Ping([FromRoute] Guid tenantId)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    // The same tenant check opens every tenant-scoped action, and it runs before any database
    // access.
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    // The message echoes the route's tenant id, which the caller has just been authorized for.
    return Ok($"Ping Successful (tenant id: {tenantId})");
  }

  /// <summary>
  /// Gets all apps for the tenant with pagination.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="page">The page number (default 1).</param>
  /// <param name="pageSize">The page size (default 50).</param>
  /// <returns>Returns AppListReturn with paginated results.</returns>
  /// <response code="200">Returns the list of apps.</response>
  /// <response code="401">Unauthorized - invalid or missing token.</response>
  [HttpGet]
  public ActionResult<AppListReturn> GetAllApps([FromRoute] Guid tenantId, [FromQuery] int page = 1, [FromQuery] int pageSize = 50)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      TblApp[] apps = _dbService.Database.MindizeApps.GetTenantApps(tenantId);
      // totalCount is taken before paging, so it counts every app in the tenant, not just the apps
      // on this page.
      int totalCount = apps.Count();

      // Skip and Take run in memory on the full tenant list. For example, page 3 with pageSize 50
      // skips 100 apps and returns apps 101 to 150. A page past the end returns an empty list, and
      // totalCount stays unchanged.
      List<AppSummaryReturn> appList = apps
        .Skip((page - 1) * pageSize)
        .Take(pageSize)
        .Select(app => new AppSummaryReturn
        {
          AppId = app.AppId,
          TenantId = app.TenantId,
          Name = app.Name,
          Description = app.Description,
          Thumbnail = app.Thumbnail,
          DateCreated = app.DateCreated,
          DateModified = app.DateModified,
          CreatedBy = app.CreatedBy,
          ModifiedBy = app.ModifiedBy
        })
        .ToList();

      return Ok(new AppListReturn
      {
        Apps = appList,
        TotalCount = totalCount,
        Page = page,
        PageSize = pageSize
      });
    }
    catch (Exception ex)
    {
      // Every action logs the full exception but returns only a generic 500 message to the caller.
      // The method name comes from reflection; in async methods it may be the state machine's
      // method name rather than the action name.
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  /// <summary>
  /// Gets a specific app by ID with all related data.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="appId">The app ID to retrieve.</param>
  /// <returns>Returns the AppDetailReturn if found.</returns>
  /// <response code="200">Returns the app.</response>
  /// <response code="401">Unauthorized - invalid or missing token.</response>
  /// <response code="404">Not found if the app does not exist.</response>
  [HttpGet("{appId}")]
  public async Task<ActionResult<AppDetailReturn>> GetApp([FromRoute] Guid tenantId, [FromRoute] Guid appId)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      TblApp? app = await _dbService.Database.MindizeApps.GetAppWithMenuByIdAsync(appId);
      // An app that exists in another tenant gets the same 404 as a missing app, so the response
      // does not show whether the id exists elsewhere.
      if (app is null || app.TenantId != tenantId)
      {
        return NotFound(new
        {
          message = "App not found",
          appId = appId
        });
      }

      // Settings and permissions are loaded separately because the menu query only brings in
      // categories and items.
      TblAppSetting[] settings = _dbService.Database.AppSettings.GetSettingsForApp(appId);
      TblAppPermission[] permissions = await _dbService.Database.AppPermissions.GetPermissionsAsync(appId);

      // Categories are sorted by CategoryOrder and items by ItemOrder. Permissions and settings
      // keep the order the repository returns.
      AppDetailReturn result = new AppDetailReturn
      {
        AppId = app.AppId,
        TenantId = app.TenantId,
        Name = app.Name,
        Description = app.Description,
        Thumbnail = app.Thumbnail,
        Categories = app.TblAppItemCategories.OrderBy(c => c.CategoryOrder).Select(c => new AppCategoryReturn
        {
          AppItemCategoryId = c.AppItemCategoryId,
          Title = c.Title,
          Description = c.Description,
          CategoryOrder = c.CategoryOrder,
          DateCreated = c.DateCreated
        }).ToList(),
        Items = app.TblAppItems.OrderBy(i => i.ItemOrder).Select(i => new AppItemReturn
        {
          AppItemId = i.AppItemId,
          AppItemCategoryId = i.AppItemCategoryId,
          Title = i.Title,
          Description = i.Description,
          EntityType = i.EntityType,
          EntityId = i.EntityId,
          ItemOrder = i.ItemOrder,
          DateCreated = i.DateCreated
        }).ToList(),
        Permissions = permissions.Select(p => new AppPermissionReturn
        {
          AppPermissionId = p.AppPermissionId,
          UserId = p.UserId,
          IsOwner = p.IsOwner,
          DateCreated = p.DateCreated
        }).ToList(),
        Settings = settings.Select(s => new AppSettingReturn
        {
          SettingKey = s.SettingKey,
          SettingName = s.SettingName,
          SettingDescription = s.SettingDescription,
          SettingValue = s.SettingValue,
          SettingType = s.SettingType,
          Category = s.Category
        }).ToList(),
        DateCreated = app.DateCreated,
        DateModified = app.DateModified,
        CreatedBy = app.CreatedBy,
        ModifiedBy = app.ModifiedBy
      };

      return Ok(result);
    }
    catch (Exception ex)
    {
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  /// <summary>
  /// Initializes database context with authenticated user from claims.
  /// </summary>
  /// <returns>The user ID if authenticated, null otherwise.</returns>
  private Guid? InitWithAuthenticatedUser()
  {
    Guid? userId = User.GetValdetorUserId();
    // Guid.Empty counts as no user. Only a real id re-inits the database service.
    if (userId.HasValue && userId.Value != Guid.Empty)
    {
      _dbService.Init(userId.Value, null);
      return userId;
    }
    return null;
  }

  /// <summary>
  /// Loads an app with its categories and items if it belongs to the given tenant.
  /// </summary>
  /// <returns>The app, or null if it does not exist in the tenant.</returns>
  private async Task<TblApp?> GetTenantAppWithMenuAsync(Guid tenantId, Guid appId)
  {
    TblApp? app = await _dbService.Database.MindizeApps.GetAppWithMenuByIdAsync(appId);
    // Returns null both for a missing app and for an app in a different tenant, so callers treat
    // the two cases the same.
    return app is not null && app.TenantId == tenantId ? app : null;
  }

  /// <summary>
  /// Checks whether an app exists in the given tenant.
  /// </summary>
  private bool AppBelongsToTenant(Guid tenantId, Guid appId)
  {
    var app = _dbService.Database.MindizeApps.GetById(appId);
    // Uses the plain lookup without categories and items, for callers that only need the tenant
    // check.
    return app != null && app.TenantId == tenantId;
  }

  /// <summary>
  /// Creates a new app.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="request">The app creation request.</param>
  /// <returns>Returns the created app.</returns>
  /// <response code="201">Returns the created app.</response>
  /// <response code="401">Unauthorized - invalid or missing token.</response>
  [HttpPost]
  public ActionResult CreateApp([FromRoute] Guid tenantId, [FromBody] CreateAppRequest request)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      // App creation requires a user id in the claims. Without one the request gets 401 even
      // though the tenant check passed.
      Guid? userId = InitWithAuthenticatedUser();
      if (!userId.HasValue)
      {
        return Unauthorized("User ID not found in claims");
      }

      // The tenant comes from the route, not from the request body, so an app is always created in
      // the tenant the caller was authorized for.
      var app = _dbService.Database.MindizeApps.AddApp(tenantId, request.Name, request.Description, request.Thumbnail);

      // The Location header points at the GetApp route for the new id.
      return Created($"/api/{tenantId}/app/{app.AppId}", new AppSummaryReturn
      {
        AppId = app.AppId,
        TenantId = app.TenantId,
        Name = app.Name,
        Description = app.Description,
        Thumbnail = app.Thumbnail,
        DateCreated = app.DateCreated,
        DateModified = app.DateModified,
        CreatedBy = app.CreatedBy,
        ModifiedBy = app.ModifiedBy
      });
    }
    catch (Exception ex)
    {
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  /// <summary>
  /// Updates an existing app.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="appId">The app ID to update.</param>
  /// <param name="request">The update request.</param>
  /// <returns>Returns success message if app was updated.</returns>
  /// <response code="200">Returns success message if app was updated.</response>
  /// <response code="401">Unauthorized - invalid or missing token.</response>
  [HttpPut("{appId}")]
  public ActionResult UpdateApp([FromRoute] Guid tenantId, [FromRoute] Guid appId, [FromBody] UpdateAppRequest request)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      if (!AppBelongsToTenant(tenantId, appId))
      {
        // Returns the same 404 whether the app is missing or belongs to another tenant.
        return NotFound(new { message = "App not found", appId });
      }

      // Only the name and description are changed. The thumbnail is managed through the thumbnail
      // endpoints.
      _dbService.Database.MindizeApps.UpdateApp(appId, request.Name, request.Description);

      return Ok(new
      {
        appId,
        message = "App updated"
      });
    }
    catch (Exception ex)
    {
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  /// <summary>
  /// Deletes an app.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="appId">The app ID to delete.</param>
  /// <returns>Returns success message if app was deleted.</returns>
  /// <response code="200">Returns success message if app was deleted.</response>
  /// <response code="401">Unauthorized - invalid or missing token.</response>
  [HttpDelete("{appId}")]
  public async Task<ActionResult> DeleteApp([FromRoute] Guid tenantId, [FromRoute] Guid appId)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      // The tenant check runs before the delete, so an app id from another tenant is never deleted
      // through this route.
      if (!AppBelongsToTenant(tenantId, appId))
      {
        return NotFound(new { message = "App not found", appId });
      }

      // What happens to the app's categories, items and settings is up to DeleteAsync.
      await _dbService.Database.MindizeApps.DeleteAsync(appId);

      return Ok(new
      {
        appId,
        message = "App deleted"
      });
    }
    catch (Exception ex)
    {
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  /// <summary>
  /// Creates a new category in an app.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="appId">The app ID.</param>
  /// <param name="request">The category creation request.</param>
  /// <returns>Returns the created category.</returns>
  /// <response code="201">Returns the created category.</response>
  /// <response code="401">Unauthorized - invalid or missing token.</response>
  [HttpPost("{appId}/categories")]
  public async Task<ActionResult> CreateCategory([FromRoute] Guid tenantId, [FromRoute] Guid appId, [FromBody] CreateAppCategoryRequest request)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      if (await GetTenantAppWithMenuAsync(tenantId, appId) is null)
      {
        return NotFound(new { message = "App not found", appId });
      }

      // The result is not checked here, unlike in CreateApp. The category is added whether or not
      // a user id was found in the claims.
      InitWithAuthenticatedUser();
      var category = await _dbService.Database.MindizeApps.AddAppCategoryAsync(appId, request.Title, request.Description, request.CategoryOrder);

      // The Location header is built from the route's tenant and app ids and the new category id.
      return Created($"/api/{tenantId}/app/{appId}/categories/{category.AppItemCategoryId}", new AppCategoryReturn
      {
        AppItemCategoryId = category.AppItemCategoryId,
        Title = category.Title,
        Description = category.Description,
        CategoryOrder = category.CategoryOrder,
        DateCreated = category.DateCreated
      });
    }
    catch (Exception ex)
    {
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  /// <summary>
  /// Updates an existing category.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="appId">The app ID.</param>
  /// <param name="categoryId">The category ID.</param>
  /// <param name="request">The update request.</param>
  /// <returns>Returns success message if category was updated.</returns>
  /// <response code="200">Returns success message if category was updated.</response>
  /// <response code="401">Unauthorized - invalid or missing token.</response>
  [HttpPut("{appId}/categories/{categoryId}")]
  public ActionResult UpdateCategory([FromRoute] Guid tenantId, [FromRoute] Guid appId, [FromRoute] Guid categoryId, [FromBody] UpdateAppCategoryRequest request)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      // This waits on the async lookup synchronously, because this action method is not async.
      TblApp? app = GetTenantAppWithMenuAsync(tenantId, appId).GetAwaiter().GetResult();
      // The category must belong to this app. A valid category id under a different app returns
      // 404, so a caller cannot reach another app's categories through this route.
      if (app is null || !app.TblAppItemCategories.Any(c => c.AppItemCategoryId == categoryId))
      {
        return NotFound(new { message = "Category not found", categoryId });
      }

      _dbService.Database.MindizeApps.UpdateAppCategory(categoryId, request.Title, request.Description, request.CategoryOrder);

      return Ok(new
      {
        categoryId,
        message = "Category updated"
      });
    }
    catch (Exception ex)
    {
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  /// <summary>
  /// Deletes a category and optionally all items within it.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="appId">The app ID.</param>
  /// <param name="categoryId">The category ID to delete.</param>
  /// <param name="includeItems">If true, also deletes items in the category.</param>
  /// <returns>Returns success message if category was deleted.</returns>
  /// <response code="200">Returns success message if category was deleted.</response>
  /// <response code="401">Unauthorized - invalid or missing token.</response>
  [HttpDelete("{appId}/categories/{categoryId}")]
  public async Task<ActionResult> DeleteCategory([FromRoute] Guid tenantId, [FromRoute] Guid appId, [FromRoute] Guid categoryId, [FromQuery] bool includeItems = false)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      TblApp? app = await GetTenantAppWithMenuAsync(tenantId, appId);
      // The same ownership rule applies as for updates: both the app and the category must match
      // the route before anything is deleted.
      if (app is null || !app.TblAppItemCategories.Any(c => c.AppItemCategoryId == categoryId))
      {
        return NotFound(new { message = "Category not found", categoryId });
      }

      // includeItems defaults to false when the query string omits it. How the category's items
      // are handled in each case is up to DeleteCategoryAsync.
      await _dbService.Database.MindizeApps.DeleteCategoryAsync(categoryId, includeItems);

      return Ok(new
      {
        categoryId,
        message = "Category deleted"
      });
    }
    catch (Exception ex)
    {
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  /// <summary>
  /// Creates a new item in an app.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="appId">The app ID.</param>
  /// <param name="request">The item creation request.</param>
  /// <returns>Returns the created item.</returns>
  /// <response code="201">Returns the created item.</response>
  /// <response code="401">Unauthorized - invalid or missing token.</response>
  [HttpPost("{appId}/items")]
  public async Task<ActionResult> CreateItem([FromRoute] Guid tenantId, [FromRoute] Guid appId, [FromBody] CreateAppItemRequest request)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      TblApp? app = await GetTenantAppWithMenuAsync(tenantId, appId);
      if (app is null)
      {
        return NotFound(new { message = "App not found", appId });
      }

      // A category given in the request must be one of this app's categories.
      if (request.AppItemCategoryId.HasValue && !app.TblAppItemCategories.Any(c => c.AppItemCategoryId == request.AppItemCategoryId))
      {
        return NotFound(new { message = "Category not found", categoryId = request.AppItemCategoryId });
      }

      // As with categories, the item is added whether or not a user id was found.
      InitWithAuthenticatedUser();
      var item = await _dbService.Database.MindizeApps.AddAppItemAsync(appId, request.AppItemCategoryId, request.Title, request.Description, request.EntityId, request.EntityType, request.ItemOrder);

      return Created($"/api/{tenantId}/app/{appId}/items/{item.AppItemId}", new AppItemReturn
      {
        AppItemId = item.AppItemId,
        AppItemCategoryId = item.AppItemCategoryId,
        Title = item.Title,
        Description = item.Description,
        EntityType = item.EntityType,
        EntityId = item.EntityId,
        ItemOrder = item.ItemOrder,
        DateCreated = item.DateCreated
      });
    }
    catch (Exception ex)
    {
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  /// <summary>
  /// Updates an existing item.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="appId">The app ID.</param>
  /// <param name="itemId">The item ID.</param>
  /// <param name="request">The update request.</param>
  /// <returns>Returns success message if item was updated.</returns>
  /// <response code="200">Returns success message if item was updated.</response>
  /// <response code="401">Unauthorized - invalid or missing token.</response>
  [HttpPut("{appId}/items/{itemId}")]
  public ActionResult UpdateItem([FromRoute] Guid tenantId, [FromRoute] Guid appId, [FromRoute] Guid itemId, [FromBody] UpdateAppItemRequest request)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      TblApp? app = GetTenantAppWithMenuAsync(tenantId, appId).GetAwaiter().GetResult();
      // The item must belong to this app. Item ids from other apps give 404.
      if (app is null || !app.TblAppItems.Any(i => i.AppItemId == itemId))
      {
        return NotFound(new { message = "Item not found", itemId });
      }

      // The category id comes from the request body. When given, it must be one of this app's
      // categories; a category of another app gives 404.
      if (request.AppItemCategoryId.HasValue && !app.TblAppItemCategories.Any(c => c.AppItemCategoryId == request.AppItemCategoryId))
      {
        return NotFound(new { message = "Category not found", categoryId = request.AppItemCategoryId });
      }

      _dbService.Database.MindizeApps.UpdateAppItem(itemId, request.AppItemCategoryId, request.Title, request.Description, request.ItemOrder);

      return Ok(new
      {
        itemId,
        message = "Item updated"
      });
    }
    catch (Exception ex)
    {
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  /// <summary>
  /// Deletes an item.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="appId">The app ID.</param>
  /// <param name="itemId">The item ID to delete.</param>
  /// <returns>Returns success message if item was deleted.</returns>
  /// <response code="200">Returns success message if item was deleted.</response>
  /// <response code="401">Unauthorized - invalid or missing token.</response>
  [HttpDelete("{appId}/items/{itemId}")]
  public async Task<ActionResult> DeleteItem([FromRoute] Guid tenantId, [FromRoute] Guid appId, [FromRoute] Guid itemId)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      TblApp? app = await GetTenantAppWithMenuAsync(tenantId, appId);
      // Ownership is checked through the app's loaded items before the delete.
      if (app is null || !app.TblAppItems.Any(i => i.AppItemId == itemId))
      {
        return NotFound(new { message = "Item not found", itemId });
      }

      await _dbService.Database.MindizeApps.DeleteAppItemAsync(itemId);

      return Ok(new
      {
        itemId,
        message = "Item deleted"
      });
    }
    catch (Exception ex)
    {
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  #region Thumbnail Methods

  /// <summary>
  /// Gets the thumbnail for an app.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="appId">The app ID.</param>
  /// <returns>The thumbnail data.</returns>
  [HttpGet("{appId}/thumbnail")]
  public ActionResult GetThumbnail([FromRoute] Guid tenantId, [FromRoute] Guid appId)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      var app = _dbService.Database.MindizeApps.GetById(appId);
      if (app == null || app.TenantId != tenantId)
      {
        return NotFound(new { message = "App not found", appId });
      }

      // hasThumbnail is false for both null and empty strings. The thumbnail value itself is
      // returned as stored.
      return Ok(new
      {
        appId,
        hasThumbnail = !string.IsNullOrEmpty(app.Thumbnail),
        thumbnail = app.Thumbnail
      });
    }
    catch (Exception ex)
    {
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  /// <summary>
  /// Updates the thumbnail for an app.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="appId">The app ID.</param>
  /// <param name="request">The thumbnail update request with base64 image data.</param>
  /// <returns>Success message.</returns>
  [HttpPost("{appId}/thumbnail")]
  public async Task<IActionResult> UpdateThumbnail([FromRoute] Guid tenantId, [FromRoute] Guid appId, [FromBody] AppThumbnailRequest request)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      // Null or empty input is rejected before any parsing. Input without a data-URI prefix is
      // later stored with a "data:image/png;base64," prefix, whatever the actual image type.
      if (string.IsNullOrEmpty(request.Base64Image))
      {
        return BadRequest(new { message = "Thumbnail image data is required." });
      }

      string thumbnailData = request.Base64Image;

      // Parse data URI if included (e.g., "data:image/png;base64,{data}")
      string mimeType = "";
      // The prefix match ignores case, so "DATA:image/png;base64,..." is split the same way.
      if (thumbnailData.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
      {
        // Extract mime type and data from data URI
        int commaIndex = thumbnailData.IndexOf(',');
        // A "data:" string with no comma is left whole. It then goes to the base64 decode as-is,
        // where the "data:" text normally makes it fail with a 400.
        if (commaIndex > 0)
        {
          // The stored prefix keeps everything up to and including the comma. For
          // "data:image/jpeg;base64,AAAA" the prefix is "data:image/jpeg;base64," and the data is
          // "AAAA". The two are later joined with no separator.
          mimeType = thumbnailData.Substring(0, commaIndex + 1); // Keep the whole prefix up to the comma
          thumbnailData = thumbnailData.Substring(commaIndex + 1); // Remove prefix
        }
      }

      // Validate base64 data
      try
      {
        // The decode only validates the input and measures its size. The bytes are thrown away,
        // and the stored thumbnail stays the base64 text.
        byte[] imageBytes = Convert.FromBase64String(thumbnailData);

        // Enforce 5MB limit on decoded image data
        const long MaxThumbnailSize = 5L * 1024L * 1024L; // 5MB
        // The limit applies to the decoded bytes, not to the base64 text. Base64 is about 4/3 of
        // the raw size, so a 5MB image arrives as roughly 6.7MB of text. That is well under the
        // 1GB request limit on the controller.
        if (imageBytes.Length > MaxThumbnailSize)
        {
          // Integer division rounds down. A 5.5MB image is reported as "Provided size: 5MB" even
          // though it was rejected.
          return BadRequest(new { message = $"Thumbnail exceeds maximum size of 5MB. Provided size: {imageBytes.Length / 1024 / 1024}MB" });
        }
      }
      catch (FormatException)
      {
        return BadRequest(new { message = "Invalid base64 image data." });
      }

      // Ensure proper format
      string thumbnail = string.IsNullOrEmpty(mimeType) ? $"data:image/png;base64,{thumbnailData}" : $"{mimeType}{thumbnailData}";

      // Check if app exists
      var app = _dbService.Database.MindizeApps.GetById(appId);
      // The app lookup runs after the input checks. A malformed or oversized image returns 400
      // even when the app does not exist or belongs to another tenant.
      if (app == null || app.TenantId != tenantId)
      {
        return NotFound(new { message = "App not found", appId });
      }

      await _dbService.Database.MindizeApps.UpdateThumbnail(appId, thumbnail);

      return Ok(new { message = "Thumbnail updated successfully.", appId });
    }
    catch (Exception ex)
    {
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  /// <summary>
  /// Removes the thumbnail from an app.
  /// </summary>
  /// <param name="tenantId">The tenant ID.</param>
  /// <param name="appId">The app ID.</param>
  /// <returns>Success message.</returns>
  [HttpDelete("{appId}/thumbnail")]
  public async Task<IActionResult> RemoveThumbnail([FromRoute] Guid tenantId, [FromRoute] Guid appId)
  {
    (bool IsAuthorized, string Message) check = AuthenticationHelper.IsAuthorizedToAccessTenant(this.User, tenantId);
    if (!check.IsAuthorized)
    {
      return Unauthorized(check.Message);
    }

    try
    {
      var app = _dbService.Database.MindizeApps.GetById(appId);
      if (app == null || app.TenantId != tenantId)
      {
        return NotFound(new { message = "App not found", appId });
      }

      // Passing null clears the stored thumbnail. Afterwards GetThumbnail reports hasThumbnail as
      // false.
      await _dbService.Database.MindizeApps.UpdateThumbnail(appId, null);

      return Ok(new { message = "Thumbnail removed successfully.", appId });
    }
    catch (Exception ex)
    {
      Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
      return StatusCode(500, "An internal server error occurred.");
    }
  }

  #endregion

}
