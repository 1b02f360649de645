using valdetor.Shared.Service.Requests;

namespace valdetor.Tests.SharedBus;

public class CreateTenantValidatorTests
{
    [Fact]
    public void ATenantNeedsANameOfAtMost100CharactersAndADisplayName()
    {
        var validator = new CreateTenantValidator();

        var missing = validator.Validate(new TenantViewModel { Name = " ", DisplayName = "" });
        var tooLong = validator.Validate(new TenantViewModel { Name = new string('a', 101), DisplayName = "Acme" });

        Assert.Equal(new[] { "Name", "DisplayName" }, missing.Errors.Select(e => e.PropertyName));
        Assert.Equal("Name", Assert.Single(tooLong.Errors).PropertyName);
        Assert.True(validator.Validate(new TenantViewModel { Name = "acme", DisplayName = "Acme" }).IsValid);
    }
}
