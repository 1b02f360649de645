using valdetor.Studio.Api.Dto.User;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Shape of the UserService results: Data is set on success; ErrorMessage and ErrorCode
    /// (e.g. "USER_NOT_FOUND", "INVALID_ROLE") only on failure.
    /// </summary>
    public abstract class UserServiceResult<TResult, TData> where TResult : UserServiceResult<TResult, TData>, new()
    {
        public bool IsSuccess { get; set; }
        public TData? Data { get; set; }
        public string? ErrorMessage { get; set; }
        public string? ErrorCode { get; set; }

        public static TResult Success(TData data) => new() { IsSuccess = true, Data = data };

        public static TResult Failure(string errorMessage, string? errorCode = null) =>
            new() { IsSuccess = false, ErrorMessage = errorMessage, ErrorCode = errorCode };
    }

    public class UserListResult : UserServiceResult<UserListResult, UserListResponseDto> { }

    public class UserDetailsResult : UserServiceResult<UserDetailsResult, UserListItemDto> { }

    public class UserCreationResult : UserServiceResult<UserCreationResult, UserCreatedDto> { }

    public class UserTenantsResult : UserServiceResult<UserTenantsResult, UserTenantsResponseDto> { }

    /// <summary>Data is the message describing what was done.</summary>
    public class UserUpdateResult : UserServiceResult<UserUpdateResult, string> { }

    /// <summary>Data is the message describing what was done.</summary>
    public class UserAssignmentResult : UserServiceResult<UserAssignmentResult, string> { }
}
