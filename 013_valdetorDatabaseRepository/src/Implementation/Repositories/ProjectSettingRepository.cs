using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository.Models;
namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Allows adding or reading projectSettings from the Configuration database.
    /// </summary>
    public class ProjectSettingRepository : RepositoryPermissioned<TblUserSetting>
    {
        /// <summary>
        /// ProjectSetting SettingKey for the application colors.
        /// </summary>
        public const string ApplicationColorsSettingKey = "ApplicationColors";

        /// <summary>
        /// ProjectSetting SettingKey for the chart colors.
        /// </summary>
        public const string ChartColorsSettingKey = "ChartColors";

        /// <summary>
        /// Constructor for the ProjectSetting repository.
        /// </summary>
        /// <param name="context">Valdetor Database Context</param>
        /// <param name="permissions">The permissions associated with this project.</param>
        public ProjectSettingRepository( ValdetorContext context, PermissionProfile permissions ) : base( context, permissions )
        {
        }

        /// <summary>
        /// Add a new setting to a given project.
        /// </summary>
        /// <param name="projectSetting">The tblProject setting to add.</param>
        /// <returns>The inserted project setting.</returns>
        public async Task<TblProjectSetting> AddProjectSettingAsync( TblProjectSetting projectSetting )
        {
            // Only the creation date is stamped here. The caller must fill in CreatedBy and the
            // other fields when calling this overload directly.
            projectSetting.DateCreated = DateTime.UtcNow;

            Context.TblProjectSettings.Add( projectSetting );
            await Context.SaveChangesAsync();

            return projectSetting;
        }

        /// <summary>
        /// Update a project setting.
        /// </summary>
        /// <param name="projectSetting">Updated tblProject settings data.</param>
        /// <returns>The updated tblProject setting.</returns>
        public async Task<TblProjectSetting> UpdateProjectSettingAsync( TblProjectSetting projectSetting )
        {
            // The user id must be set, because it becomes ModifiedBy. Without a profile or user id
            // this throws ArgumentNullException before anything is saved.
            ArgumentNullException.ThrowIfNull(Permissions?.UserId);
            projectSetting.ModifiedBy = Permissions.UserId;
            projectSetting.DateModified = DateTime.UtcNow;
            
            // Update marks the whole entity as modified, so every column is written. This includes
            // any the caller left at their default values.
            Context.TblProjectSettings.Update( projectSetting );
            await Context.SaveChangesAsync();

            return projectSetting;
        }

        /// <summary>
        /// Add a new setting to a given project.
        /// </summary>
        /// <param name="projectId">The GUID that identifies the project in the local database.</param>
        /// <param name="projectSettingKey">The key for the tblProject setting</param>
        /// <param name="settingName">The setting name.</param>
        /// <param name="category">The category.</param>
        /// <param name="settingDescription">The description of this project setting.</param>
        /// <param name="settingValue">The value for this project setting.</param>
        /// <returns>The inserted project setting.</returns>
        public async Task<TblProjectSetting> AddProjectSettingAsync( Guid projectId, string projectSettingKey, 
            string settingName, string category, string settingDescription, string settingValue )
        {
            // The user is checked before the entity is built, so CreatedBy is never null.
            ArgumentNullException.ThrowIfNull(Permissions?.UserId);
            
            var projectSetting = new TblProjectSetting
            {
                ProjectId = projectId,
                SettingKey = projectSettingKey,
                SettingValue = settingValue,
                CreatedBy = Permissions.UserId,
                Category = category,
                SettingDescription = settingDescription,
                SettingType = "string",
                SettingName = settingName
            };

            return await AddProjectSettingAsync( projectSetting );
        }

        /// <summary>
        /// Update the value of a project setting.
        /// </summary>
        /// <param name="projectId">The GUID that identifies the project in the local database.</param>
        /// <param name="projectSettingKey">The key for the tblProject setting</param>
        /// <param name="settingValue">The value for this project setting.</param>
        /// <returns>The updated project setting.</returns>
        public async Task<TblProjectSetting> UpdateProjectSettingAsync( Guid projectId, string projectSettingKey,
            string settingValue )
        {
            ArgumentNullException.ThrowIfNull(Permissions?.UserId);
            
            // This looks the setting up by project and key. Only the first match is changed if
            // more than one exists.
            var projectSetting = await GetProjectSettingAsync( projectId, projectSettingKey );
            if ( projectSetting == null )
            {
                // A missing setting is reported as ArgumentException and is never created here.
                // Use AddProjectSettingAsync to insert one.
                throw new ArgumentException($"Project setting with key {projectSettingKey} not found for project {projectId}");
            }
            
            projectSetting.SettingValue = settingValue;
            return await UpdateProjectSettingAsync( projectSetting );
        }

        /// <summary>
        /// Get the value stored a tblProject opening it.
        /// </summary>
        /// <param name="projectId">The GUID that identifies the project in the local database.</param>
        /// <param name="projectSettingKey">The key for the tblProject setting</param>
        /// <returns>The tblProject setting value.</returns>
        public async Task<TblProjectSetting> GetProjectSettingAsync( Guid projectId, string projectSettingKey )
        {
            // This returns null when no setting matches. It does not throw.
            return await Context.TblProjectSettings.FirstOrDefaultAsync( t => t.ProjectId == projectId && t.SettingKey == projectSettingKey );
        }

        /// <summary>
        /// Get the value stored a tblProject opening it.
        /// </summary>
        /// <param name="projectId">The GUID that identifies the project in the local database.</param>
        /// <param name="projectSettingKey">The key for the tblProject setting</param>
        /// <returns>The tblProject setting value or null if not found.</returns>
        [SuppressMessage( "ReSharper", "NullableWarningSuppressionIsUsed" )]
        public TblProjectSetting GetProjectSetting( Guid projectId, string projectSettingKey )
        {
            var setting = Context.TblProjectSettings.FirstOrDefault( t => t.ProjectId == projectId && t.SettingKey == projectSettingKey );
            return setting;
        }

        /// <summary>
        /// Get the Project Setting as a String
        /// </summary>
        /// <param name="projectId">The GUID of the project.</param>
        /// <param name="projectSettingKey">The project setting key</param>
        /// <param name="defaultValue">The default Value</param>
        /// <returns></returns>
        public string GetProjectSettingValueAsString( Guid projectId, string projectSettingKey, string defaultValue )
        {
            // The default is returned only when no row exists. A row that stores a null value
            // returns null, not the default.
            var result = GetProjectSetting( projectId, projectSettingKey );
            if ( result == null )
                return defaultValue;

            return result.SettingValue;
        }

        /// <summary>
        /// Remove/Delete project settings from the database.
        /// </summary>
        /// <param name="projectId">The GUID that identifies the project in the local database.</param>
        public async Task RemoveProjectSettingsAsync( Guid projectId )
        {
            // This is a deferred query. Any() runs one query, and RemoveRange enumerates it again
            // to load the rows it deletes.
            var projectSettings = Context.TblProjectSettings.Where( t=> t.ProjectId == projectId );

            // The Any check avoids a SaveChanges call when the project has no settings.
            if ( projectSettings.Any() )
            {
                Context.TblProjectSettings.RemoveRange(projectSettings);
                await Context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Delete a project setting.
        /// </summary>
        /// <param name="projectId">The project ID that identifies the project.</param>
        /// <param name="projectSettingKey">The key that identifies the setting.</param>
        public async Task DeleteSettingAsync( Guid projectId, string projectSettingKey )
        {
            var projectSetting = await Context.TblProjectSettings.FirstOrDefaultAsync( t => t.ProjectId == projectId && t.SettingKey == projectSettingKey );

            // Deleting a key that does not exist does nothing, so repeated calls are harmless.
            if ( projectSetting != null )
            {
                Context.TblProjectSettings.Remove( projectSetting );
                await Context.SaveChangesAsync();
            }
        }
    }
}
