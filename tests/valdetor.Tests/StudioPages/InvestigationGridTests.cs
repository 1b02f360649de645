using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Pages.Admin.Identity;
using valdetor.Studio.Shared.Pages.Admin.Users;
using valdetor.Studio.Shared.Pages.Investigations;

namespace valdetor.Tests.StudioPages;

/// <summary>
/// The rules under the investigations page's list (loose investigations and folders on one order
/// scale) and under the users page's password reset.
/// </summary>
public class InvestigationGridTests
{
    private static InvestigationListItem Investigation(string name, decimal order, Guid? folder = null) =>
        new() { InvestigationId = Guid.NewGuid(), InvestigationName = name, InvestigationOrder = order, InvestigationFolderId = folder };

    [Fact]
    public void FoldersSortAmongLooseInvestigationsAndHoldTheirOwn()
    {
        var full = new TblInvestigationFolder { InvestigationFolderId = Guid.NewGuid(), FolderName = "F", FolderOrder = 2.5m };
        var empty = new TblInvestigationFolder { InvestigationFolderId = Guid.NewGuid(), FolderName = "E", FolderOrder = 9 };
        var sameName = new TblInvestigationFolder { InvestigationFolderId = Guid.NewGuid(), FolderName = "F", FolderOrder = 0 };
        var inFolder = Investigation("inside", 1, full.InvestigationFolderId);
        var grid = new InvestigationGrid([Investigation("three", 3), inFolder, Investigation("two", 2)], [full, empty, sameName]);

        Assert.Equal(["two", "F", "three", "E"], grid.GridRows.Select(r => r.Folder?.FolderName ?? r.Investigation.InvestigationName));
        Assert.Equal([inFolder], grid.GridRows[1].FolderInvestigations);
        Assert.Equal(full.InvestigationFolderId, grid.GridRows[1].Id);
        Assert.Null(grid.GridRows[3].FolderInvestigations);
        Assert.Equal(grid.GridRows[0].Investigation.InvestigationId, grid.GridRows[0].Id);
    }

    [Theory]
    [InlineData("Abcdefg1!", "Abcdefg1!", true)]
    [InlineData("Abcdefg1!", "Abcdefg1?", false)]
    [InlineData("abcdefg1!", "abcdefg1!", false)]
    public void AResetPasswordMustBeStrongAndConfirmed(string password, string confirm, bool valid) =>
        Assert.Equal(valid, new PasswordValidator().Validate(new ResetPasswordDTO { Password = password, ConfirmPassword = confirm }).IsValid);
}
