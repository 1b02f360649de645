/*
 * Holds one user row for an admin user-management page as an immutable record, copied field by
 * field from an eleven-element tuple and exposed through read-only properties.
 */
using System;

namespace valdetor.Studio.Shared.Pages.Admin.Users
{
	/// <summary>
	/// Being a record, two instances compare equal when every private field matches, so equality
	/// covers all eleven values.
	/// </summary>
	public record ManageUserDataObject
	{
		private readonly Guid _userId;
		private readonly string _email;
		private readonly string _displayName;
		private readonly string _roleName;
		private readonly int _roleId;
		private readonly int _tenantCount;
		private readonly bool _disabled;
		private readonly DateTime? _lastLogin;
		private readonly string _tenantNames;
	    private readonly bool _isServiceAccount;
	    private readonly Guid? _homeTenantId;

		/// <summary>
		/// Values are copied without validation; the tuple's Guid element becomes UserId, and null
		/// strings or a null HomeTenantId are kept as given.
		/// </summary>
		public ManageUserDataObject( (Guid Guid, string Email, string DisplayName, string RoleName, int RoleId, int TenantCount, bool Disabled, DateTime? LastLogin, string TenantNames, bool IsServiceAccount, Guid? HomeTenantId) manageUserObject)
		{
			_userId = manageUserObject.Guid;
			_email = manageUserObject.Email;
			_displayName = manageUserObject.DisplayName;
			_roleName = manageUserObject.RoleName;
			_roleId = manageUserObject.RoleId;
			_tenantCount = manageUserObject.TenantCount;
			_disabled = manageUserObject.Disabled;
			_lastLogin = manageUserObject.LastLogin;
			_tenantNames = manageUserObject.TenantNames;
            _isServiceAccount = manageUserObject.IsServiceAccount;
            _homeTenantId = manageUserObject.HomeTenantId;
        }

		public Guid UserId => _userId;
		public string Email => _email;
		public string DisplayName => _displayName;
		public string RoleName => _roleName;
		public int RoleId => _roleId;
		/// <summary>
		/// TenantCount and TenantNames are set independently, so nothing keeps the count in step
		/// with the names string.
		/// </summary>
		public int TenantCount => _tenantCount;
		public bool Disabled => _disabled;
		public DateTime? LastLogin => _lastLogin;
		public string TenantNames => _tenantNames;
        public bool IsServiceAccount => _isServiceAccount;
        public Guid? HomeTenantId => _homeTenantId;
    }
}
