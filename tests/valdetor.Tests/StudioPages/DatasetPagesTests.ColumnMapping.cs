using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using valdetor.Studio.Shared.Pages.Dataset.DataGrid;
using valdetor.Studio.Shared.Pages.DataSets.DatasetManagement;

namespace valdetor.Tests.StudioPages;

public partial class DatasetPagesTests
{
    [Fact]
    public async Task The_column_mapping_sets_a_text_case_id_column_to_string_without_an_error()
    {
        var (state, _) = await StartOnProjectAsync();
        var cut = Render<DatasetManagementComponent>(p => p.AddCascadingValue(state));
        cut.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromText(
            "Case Id,Activity,Time\nC1,Receive order,2024-01-01 10:00:00\nC1,Ship order,2024-01-02 11:00:00\nC2,Receive order,2024-01-03 09:00:00\n", "orders.csv"));
        cut.WaitForAssertion(() => Assert.False(Button(cut, "Next").HasAttribute("disabled")), TimeSpan.FromSeconds(20));

        Assert.Empty(errors);
        Assert.Equal(valdetor.Engine.Model.TypeEnum.String, cut.Instance.DetectColumnResult.ColumnInfoList.Data.Single(c => c.ColumnName == "Case Id").DesiredColumnType);
    }

    [Fact]
    public async Task The_column_mapping_disables_Next_while_the_new_dataset_name_is_empty()
    {
        var (state, _) = await StartOnProjectAsync();
        var cut = Render<DatasetManagementComponent>(p => p.AddCascadingValue(state));
        cut.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromText(Log, "orders.csv"));
        cut.WaitForAssertion(() => Assert.False(Button(cut, "Next").HasAttribute("disabled")), TimeSpan.FromSeconds(20));

        cut.FindComponent<DatasetBuilderGrid>().Find("i.fa-edit").Click();
        cut.WaitForAssertion(() => cut.Find("#datasetName").Change(""));
        cut.WaitForAssertion(() => Assert.True(Button(cut, "Next").HasAttribute("disabled")));
        cut.Find("#datasetName").Change("orders");
        cut.WaitForAssertion(() => Assert.False(Button(cut, "Next").HasAttribute("disabled")));
    }
}
