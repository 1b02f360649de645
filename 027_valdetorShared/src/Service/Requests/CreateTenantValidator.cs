using FluentValidation;

namespace valdetor.Shared.Service.Requests;

/// <summary>
/// The rules of the tenant form: a name and a display name are required, and the name is at most
/// as long as a tenant lookup by name accepts.
/// </summary>
public class CreateTenantValidator : AbstractValidator<TenantViewModel>
{
    public const int MaxNameLength = 100;

    public CreateTenantValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(MaxNameLength);
        RuleFor(x => x.DisplayName).NotEmpty();
    }
}
