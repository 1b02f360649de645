using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Server.Circuits;
using valdetor.Studio.Types;

namespace valdetor.Blazor.Configuration
{
    /// <summary>
    /// Represents the session state of a particular internet connection.  
    /// </summary>
    public record ServerSession
    {
        /// <summary>
        /// Initializes a new Blazor server session.
        /// </summary>
        public ServerSession()
        {
            // A copy made with a with-expression keeps the same SessionId and DateCreated, because
            // the record's copy constructor copies them and does not run this constructor.
            SessionId = Guid.NewGuid();
            // Creation time is stored in UTC, as is LastAccessed, so the two can be compared
            // directly.
            DateCreated = DateTime.UtcNow;
        }

        /// <summary>
        /// Gets the GUID of this server session.
        /// </summary>
        public Guid SessionId { get; }

        /// <summary>
        /// Gets the Blazor circuit this session is currently using.
        /// </summary>
        public Circuit? Circuit { get; private set; } = null;


        /// <summary>
        /// Gets the cancellation token used to cancel the Blazor Session.  Use this to force a Sessions to be dropped.
        /// </summary>
        public CancellationTokenSource? CancellationToken { get; private set; } = null;

        /// <summary>
        /// Gets the users unique ID in the system.
        /// </summary>
        public Guid UserId { get; private set; }

        /// <summary>
        /// Gets the users display name in the current session.
        /// </summary>
        public string? UserDisplayName { get; private set; }

        /// <summary>
        /// Gets the users primary role for this session.
        /// </summary>
        public string? RoleName { get; private set; }

        /// <summary>
        /// Gets the users last login time.
        /// </summary>
        public DateTime LastLoginTime { get; private set; }

        /// <summary>
        /// Gets the users registered email address..
        /// </summary>
        public string? UserEmail { get; private set; }

        /// <summary>
        /// Gets the ID of the tenant this user belongs too.
        /// </summary>
        public Guid? TenantId { get; private set; } = null;

        /// <summary>
        /// Gets the name of the Tenant that the user belongs too.
        /// </summary>
        public string? TenantName { get; private set; }

        /// <summary>
        /// Gets the display name of the Tenant that the user belongs too.
        /// </summary>
        public string? TenantDisplayName { get; private set; }

        /// <summary>
        /// Gets when the session was created.
        /// </summary>
        public DateTime DateCreated { get; }

        /// <summary>
        /// Gets the last time the circuit was accessed.
        /// </summary>
        public DateTime? LastAccessed { get; private set; } = null;

        /// <summary>
        /// Gets the last URL visited by the circuit.
        /// </summary>
        public string? LastNavigatedURL { get; private set; }

        /// <summary>
        /// Gets the name of the current project the user is using.
        /// </summary>
        public string? CurrentProjectName { get; private set; } = null;


        /// <summary>
        /// Gets the GUID of the current project for this user.
        /// </summary>
        public Guid? CurrentProjectId { get; private set; }


        /// <summary>
        /// Gets or sets the URL endpoint of the server that this session is connected too.
        /// </summary>
        public string? ServerEndpoint { get; set; }

        /// <summary>
        /// Gets or sets the name of the module this session is running in.
        /// </summary>
        public string? ModuleName { get; set; } = CyraNexStaticInfo.GetcyraNexModuleName();

        /// <summary>
        /// Sets this session to a new circuit
        /// </summary>
        public void SetCircuit(Circuit circuit, CancellationTokenSource tokenSource)
        {
            // The circuit and its token source are replaced together, so DisposeCircuit always
            // cancels the source that belongs to the current circuit. Any previous source is
            // dropped without being cancelled.
            Circuit = circuit;
            CancellationToken = tokenSource;
        }

        /// <summary>
        /// Sets the users information.
        /// </summary>
        /// <param name="userId">The users unique ID in the system.</param>
        /// <param name="userDisplayName">The users unique display name in the system.</param>
        /// <param name="userEmail">The users registered email address</param>
        /// <param name="roleName">The users current role name for this session.</param>
        /// <param name="lastLoginTime">The users last login time.</param>
        public void SetUserInformation(Guid userId, string userDisplayName, string? userEmail, string? roleName, DateTime lastLoginTime)
        {
            UserId = userId;
            UserDisplayName = userDisplayName;
            UserEmail = userEmail;
            RoleName = roleName;
            // The login time is stored exactly as the caller passes it and is not stamped or
            // converted to UTC here.
            LastLoginTime = lastLoginTime;
        }

        /// <summary>
        /// Sets the tenant information for this session.
        /// </summary>
        /// <param name="tenantId">The unique ID of this tenant</param>
        /// <param name="tenantName">The unique system name for this tenant.</param>
        /// <param name="tenantDisplayName">The users unique display name for this tenant.</param>
        public void SetTenantInformation(Guid? tenantId, string tenantName, string tenantDisplayName)
        {
            // The tenant ID may be null even when the tenant names are set.
            TenantId = tenantId;
            TenantName = tenantName;
            TenantDisplayName = tenantDisplayName;
        }

        /// <summary>
        /// Sets the current navigation URL
        /// </summary>
        /// <param name="url"> The last accessed URL.</param>
        public void SetCurrentNavigationURL(string? url)
        {
            LastNavigatedURL = url;
            // LastAccessed changes only here, so it stays null until the first navigation and
            // records no activity that doesn't navigate.
            LastAccessed = DateTime.UtcNow;
        }

        /// <summary>
        /// Sets the server this session is connected too.
        /// </summary>
        /// <param name="url"> The server endpoint URL.</param>
        public void SetServerEndpoint(string? url)
        {
            // Has the same effect as assigning the public ServerEndpoint setter.
            ServerEndpoint = url;
        }

        /// <summary>
        /// Sets the current project for this session.
        /// </summary>
        public void SetCurrentProject(Guid? projectId, string projectName)
        {
            CurrentProjectId = projectId;
            CurrentProjectName = projectName;
        }

        /// <summary>
        /// Gets the name of the current project.
        /// </summary>
        /// <returns>The project name, or "N/A" when none is set.</returns>
        public string GetCurrentProjectName()
        {
            // A project actually named "N/A" looks the same as having no project.
            return CurrentProjectName ?? "N/A";
        }

        /// <summary>
        /// Gets the ID of the current project.
        /// </summary>
        /// <returns>The project ID, or an empty GUID when none is set.</returns>
        public Guid GetCurrentProjectId()
        {
            // Guid.Empty stands for no project, so callers can't tell an unset project from one
            // whose ID is Guid.Empty.
            return CurrentProjectId ?? Guid.Empty;
        }

        /// <summary>
        /// Cancels the Circuit Cancellation Token
        /// </summary>
        public async Task DisposeCircuit()
        {
            // Before SetCircuit has been called there is no source, and the call completes without
            // doing anything.
            if (CancellationToken != null)
            {
                // This only signals cancellation and never disposes the token source. CancelAsync
                // throws ObjectDisposedException if the source has already been disposed
                // elsewhere.
                await CancellationToken.CancelAsync();
            }
        }
    }
}
