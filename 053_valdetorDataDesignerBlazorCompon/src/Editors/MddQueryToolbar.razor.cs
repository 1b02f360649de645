/*
 * Declares the toolbar's inputs only: run, CSV export and validate callbacks the parent handles,
 * plus two flags and a nullable row count.
 */
using Microsoft.AspNetCore.Components;
using valdetor.DataDesigner.Blazor.Components.Shared;

namespace valdetor.DataDesigner.Blazor.Components.Editors;

public partial class MddQueryToolbar : ComponentBase
{
    [Parameter]
    public EventCallback OnRun { get; set; }

    [Parameter]
    public EventCallback OnExportCsv { get; set; }

    [Parameter]
    public EventCallback OnValidate { get; set; }

    [Parameter]
    public bool IsCaseAttributeFile { get; set; }

    [Parameter]
    public bool IsRunning { get; set; }

    [Parameter]
    public int? RowCount { get; set; }
}
