/*
 * Runs datasource add, delete, find, list-by-tenant and update against the repository reached
 * through ValdetorDbService.Database.Datasources. Each method first opens an action log entry and
 * builds a response with IsSuccess false. Each returned path then closes the entry with one
 * outcome call: OutcomeNotSuccess for validation or not-found cases, OutcomeSuccess on the normal
 * path, or OutcomeError when an exception is caught. Exceptions inside the try blocks are logged
 * and turned into a failed response carrying the exception message, not rethrown. Stored rows
 * become API models through DatasourceTranslator.
 */
using System;
using System.Linq;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Actions;
using valdetor.Gateway.Models;
using valdetor.Gateway.Models.Datasource;

using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Optimus;

/// <summary>
/// Holds only the three constructor-injected services in read-only properties and keeps no other
/// state between calls.
/// </summary>
public class DatasourceService : valdetor.Gateway.Models.IDatasourceService
{
    public DatasourceService(valdetor.DatabaseRepository.ValdetorDbService valdetorDbService, valdetor.Actions.ActionLogScopedService actionLogScoped, ILogger<DatasourceService> logger)
    {
        ValdetorDbService = valdetorDbService;
        ActionLogScoped = actionLogScoped;
        Logger = logger;
    }

    public valdetor.DatabaseRepository.ValdetorDbService ValdetorDbService { get; }

    public ActionLogScopedService ActionLogScoped { get; }

    public ILogger<valdetor.Studio.Optimus.DatasourceService> Logger { get; }

    /// <summary>
    /// Checks that TenantId and CreatedBy are not the empty GUID and that the name is not already
    /// used within the tenant before inserting. The new row gets a freshly generated DatasourceId
    /// and an empty JSON array for run hours.
    /// </summary>
    public async System.Threading.Tasks.Task<AddDatasourceResponse> AddDatasourceAsync(AddDatasourceRequest request)
    {
        var actionLog = this.ActionLogScoped.StartLogAction("AddBegin", "AddDatasource", "Datasource");
        var response = new AddDatasourceResponse();
        response.IsSuccess = false;

        if (request.TenantId == Guid.Empty)
        {
            response.Message = "TenantId cannot be empty.";
            actionLog.ErrorMessage = response.Message;
            this.ActionLogScoped.OutcomeNotSuccess(actionLog);
            return response;
        }

        if (request.CreatedBy == Guid.Empty)
        {
            response.Message = "CreatedBy cannot be empty.";
            actionLog.ErrorMessage = response.Message;
            this.ActionLogScoped.OutcomeNotSuccess(actionLog);
            return response;
        }

        // This lookup runs outside the try block, so an exception here leaves the method as an
        // exception rather than a failed response, and the action log gets no outcome call. Any
        // non-null result counts as a name clash within the given tenant.
        var existingDatasource = await ValdetorDbService.Database.Datasources.GetAllByNameAndTenantId(request.DatasourceName, request.TenantId);

        if (existingDatasource != null)
        {
            response.Message = "Datasource name already exists. Please choose a different one.";
            actionLog.ErrorMessage = response.Message;
            this.ActionLogScoped.OutcomeNotSuccess(actionLog);
            return response;
        }

        try
        {
            // DatasourceType is stored as a string through the enum helper, and CreatedBy as the
            // GUID's string form, which DatasourceTranslator parses back when reading.
            var datasource = await ValdetorDbService.Database.Datasources.AddDatasourceAsync(new TblGatewayDatasource()
            {
                CreatedBy = request.CreatedBy.ToString(),
                DatasourceName = request.DatasourceName,
                DatasourceSettings = request.DatasourceSettings,
                DatasourceType = valdetor.Gateway.Models.EnumHelpers.DatasourceTypeEnumHelper.ConvertToString(request.DatasourceType),
                Description = request.Description,
                LocalTimezoneId = request.LocalTimeZoneId,
                MachineName = request.MachineName,
                TenantId = request.TenantId,
                RunhoursJson = "[]",
                DatasourceId = Guid.NewGuid(),
            });

            response.IsSuccess = true;
            response.Message = "Success";
            // Translates the row returned by AddDatasourceAsync rather than the request, so the
            // response reflects what the repository handed back.
            response.Datasource = Translators.DatasourceTranslator.Translate(datasource);
            // ErrorMessage is filled with "Success" on success paths as well, so the log entry
            // carries the response message either way.
            actionLog.ErrorMessage = response.Message;
            this.ActionLogScoped.OutcomeSuccess(actionLog);

            return response;
        }
        catch (Exception e)
        {
            response.IsSuccess = false;
            response.Message = e.Message;
            // The full exception goes to the logger and to OutcomeError, while the caller sees
            // only e.Message.
            Logger.LogError(e, e.Message);
            this.ActionLogScoped.OutcomeError(actionLog, e);
            return response;
        }
    }

    /// <summary>
    /// Loads the record by DatasourceId first, so a missing id yields a not-found response and no
    /// delete call. The deletion then uses the id of the loaded row.
    /// </summary>
    public async System.Threading.Tasks.Task<DeleteDatasourceResponse> DeleteDatasourceAsync(DeleteDatasourceRequest request)
    {
        var actionLog = this.ActionLogScoped.StartLogAction("AddBegin", "DeleteDatasource", "Datasource");
        var response = new DeleteDatasourceResponse();
        response.IsSuccess = false;

        try
        {
            var datasource = await ValdetorDbService.Database.Datasources.GetDatasourceByIdAsync(request.DatasourceId);

            if (datasource == null)
            {
                response.Message = "Datasource does not exist in the database.";
                actionLog.ErrorMessage = response.Message;
                this.ActionLogScoped.OutcomeNotSuccess(actionLog);
                return response;
            }

            await ValdetorDbService.Database.Datasources.DeleteDatasourceAsync(datasource.DatasourceId);
            response.IsSuccess = true;
            response.Message = "Success";
            actionLog.ErrorMessage = response.Message;
            this.ActionLogScoped.OutcomeSuccess(actionLog);

            return response;
        }
        catch (Exception e)
        {
            // IsSuccess is still false from initialization, so only the message is set here.
            response.Message = e.Message;
            Logger.LogError(e, e.Message);
            this.ActionLogScoped.OutcomeError(actionLog, e);
            return response;
        }
    }

    /// <summary>
    /// A missing id is not treated as a failure. IsSuccess is true and Datasource stays unset, so
    /// callers must check Datasource for null to detect absence.
    /// </summary>
    public async System.Threading.Tasks.Task<FindDatasourceResponse> FindDatasourceAsync(Guid datasourceId)
    {
        var actionLog = this.ActionLogScoped.StartLogAction("AddBegin", "FindDatasourceAsync", "Datasource");
        var response = new FindDatasourceResponse();
        response.IsSuccess = false;

        try
        {
            var datasource = await ValdetorDbService.Database.Datasources.GetDatasourceByIdAsync(datasourceId);

            response.IsSuccess = true;
            response.Message = "Success";

            if (datasource != null)
            {
                response.Datasource = Translators.DatasourceTranslator.Translate(datasource);
            }

            actionLog.ErrorMessage = response.Message;
            this.ActionLogScoped.OutcomeSuccess(actionLog);

            return response;
        }
        catch (Exception e)
        {
            response.IsSuccess = false;
            response.Message = e.Message;
            Logger.LogError(e, e.Message);
            this.ActionLogScoped.OutcomeError(actionLog, e);
            return response;
        }
    }

    /// <summary>
    /// A tenant with no rows gives an empty list with IsSuccess true.
    /// </summary>
    public async System.Threading.Tasks.Task<FindMultipleDatasourcesResponse> FindDatasourcesByTenantIdAsync(Guid tenantId)
    {
        var actionLog = this.ActionLogScoped.StartLogAction("AddBegin", "FindDatasourcesByTenantIdAsync", "Datasource");
        var response = new FindMultipleDatasourcesResponse();
        response.IsSuccess = false;

        try
        {
            var datasources = await ValdetorDbService.Database.Datasources.GetAllByTenantIdAsync(tenantId);

            response.IsSuccess = true;
            response.Message = "Success";

            // Every row is translated. One row with null DatasourceSettings makes Translate throw,
            // which turns the whole call into a failed response with no partial list.
            var list = datasources.Select(Translators.DatasourceTranslator.Translate).ToList();

            if (list != null)
            {
                response.Datasources = list;
            }

            actionLog.ErrorMessage = response.Message;
            this.ActionLogScoped.OutcomeSuccess(actionLog);

            return response;
        }
        catch (Exception e)
        {
            response.IsSuccess = false;
            response.Message = e.Message;
            Logger.LogError(e, e.Message);
            this.ActionLogScoped.OutcomeError(actionLog, e);
            return response;
        }
    }

    /// <summary>
    /// Only the name and settings are copied from the request. Type, description, timezone, machine
    /// name and tenant keep their stored values, and DateModified is stamped with the current UTC
    /// time.
    /// </summary>
    public async System.Threading.Tasks.Task<UpdateDatasourceResponse> UpdateDatasourceAsync(UpdateDatasourceRequest request)
    {
        var actionLog = this.ActionLogScoped.StartLogAction("AddBegin", "UpdateDatasource", "Datasource");
        var response = new UpdateDatasourceResponse();
        response.IsSuccess = false;

        try
        {
            var datasource = await ValdetorDbService.Database.Datasources.GetDatasourceByIdAsync(request.DatasourceId);

            if (datasource == null)
            {
                response.Message = "Datasource does not exist in the database.";
                actionLog.ErrorMessage = response.Message;
                this.ActionLogScoped.OutcomeNotSuccess(actionLog);
                return response;
            }

            datasource.DatasourceName = request.DatasourceName;
            datasource.DatasourceSettings = request.DatasourceSettings;
            // UTC keeps modification times independent of the server's local time zone.
            datasource.DateModified = DateTime.UtcNow;

            var updatedDatasource = await ValdetorDbService.Database.Datasources.UpdateAsync(datasource);

            response.IsSuccess = true;
            response.Message = "Success";
            // Translates the row that UpdateAsync returns rather than the locally modified
            // instance.
            response.Datasource = Translators.DatasourceTranslator.Translate(updatedDatasource);
            actionLog.ErrorMessage = response.Message;
            this.ActionLogScoped.OutcomeSuccess(actionLog);

            return response;
        }
        catch (Exception e)
        {
            response.IsSuccess = false;
            response.Message = e.Message;
            Logger.LogError(e, e.Message);
            this.ActionLogScoped.OutcomeError(actionLog, e);
            return response;
        }
    }
}
