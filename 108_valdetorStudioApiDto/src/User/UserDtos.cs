namespace valdetor.Studio.Api.Dto.User
{
    /// <summary>
    /// One tenant a user is assigned to.
    /// </summary>
    public record TenantAssignmentDto
    {
        public Guid TenantId { get; set; }
        public string TenantName { get; set; } = string.Empty;
        public string TenantDisplayName { get; set; } = string.Empty;
        public DateTime AssignedDate { get; set; }
    }

    /// <summary>
    /// A user as the user list and the user details return it. TenantNames joins at most three
    /// tenant display names; Tenants holds every assignment.
    /// </summary>
    public record UserListItemDto
    {
        public Guid UserId { get; set; }
        public string Email { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string RoleName { get; set; } = string.Empty;
        public bool Disabled { get; set; }
        public bool IsServiceAccount { get; set; }
        public Guid? HomeTenantId { get; set; }
        public DateTime? LastLogin { get; set; }
        public int TenantCount { get; set; }
        public string TenantNames { get; set; } = string.Empty;
        public List<TenantAssignmentDto> Tenants { get; set; } = new();
        public DateTime? DateCreated { get; set; }
    }

    /// <summary>
    /// One page of users with the count of all users that match the filters.
    /// </summary>
    public record UserListResponseDto
    {
        public List<UserListItemDto> Users { get; set; } = new();
        public int TotalCount { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>
    /// The outcome of creating a user: AssignedToTenant tells whether TenantId was assigned.
    /// </summary>
    public record UserCreatedDto
    {
        public Guid UserId { get; set; }
        public string Email { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public bool AssignedToTenant { get; set; }
        public Guid? TenantId { get; set; }
        public bool WelcomeEmailSent { get; set; }
    }

    /// <summary>
    /// A user with every tenant it is assigned to.
    /// </summary>
    public record UserTenantsResponseDto
    {
        public Guid UserId { get; set; }
        public string Email { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public List<TenantAssignmentDto> Tenants { get; set; } = new();
    }
}
