/*
 * A Blazor dialog that either adds a new app category or edits the one passed in Category,
 * depending on whether that parameter is set. Title and Description hold the values being edited:
 * OnInitialized fills them from an existing category, and the two inputs write back to them. The
 * Submit button runs Submit, which checks the title is unique and then either updates the category
 * and raises OnEdit, or builds a new one and raises OnAddNew.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.ValdetorApps.Components;

public class NewCategoryDialog : ComponentBase
{
    /// <summary>
    /// Working copies of the fields. An edited category is changed only when Submit runs, so
    /// closing the dialog leaves it untouched.
    /// </summary>
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; } = default!;

    [Parameter]
    public EventCallback<AppCategoryDTO> OnAddNew { get; set; } = default!;

    [Parameter]
    public EventCallback<AppCategoryDTO> OnEdit { get; set; } = default!;

    [Parameter]
    public AppCategoryDTO? Category { get; set; }

    [Parameter]
    public List<AppCategoryDTO> Categories { get; set; } = new List<AppCategoryDTO>();

    protected override void OnInitialized()
    {
        // This runs once, so if the parent later passes a different Category, these fields are not
        // refreshed.
        if (Category != null)
        {
            Title = Category.Title;
            Description = Category.Description;
        }
    }

    private async Task Submit()
    {
        // The category being edited is skipped by id, so it may keep its own title. For example,
        // with "Tools" already in the list, renaming it to "tools" passes, but adding a new
        // "tools" is rejected.
        if (Categories.Exists(x => (Category == null || x.CategoryId != Category.CategoryId)
            && string.Equals(x.Title, Title, StringComparison.OrdinalIgnoreCase)))
        {
            MessageService.ShowError("App name is already in use. Please choose a unique title.");
            return;
        }

        if (Category != null)
        {
            // This changes the parent's instance in place, so any list holding it shows the new
            // values even before OnEdit is handled.
            Category.Title = Title;
            Category.Description = Description;

            await OnEdit.InvokeAsync(Category);
        }
        else
        {
            // Sorting makes Last() the category with the highest Order. With orders 3, 1, 2 the
            // new category gets 4; with an empty list it gets 1.
            SortCategories();
            Decimal newOrder = decimal.One;
            if (Categories.Any())
            {
                newOrder = Categories.Last().Order + decimal.One;
            }

            AppCategoryDTO newCategory = new AppCategoryDTO
            {
                CategoryId = Guid.NewGuid(),
                Title = Title,
                Description = Description,
                Order = newOrder
            };
            await OnAddNew.InvokeAsync(newCategory);
        }
    }

    /// <summary>
    /// This assigns a new sorted list to Categories, so the list the parent passed in keeps its own
    /// order.
    /// </summary>
    private void SortCategories()
    {
        List<AppCategoryDTO> sortedCategories = new List<AppCategoryDTO>();
        sortedCategories.AddRange(Categories.OrderBy(c => c.Order));
        Categories = sortedCategories;
    }

    /// <summary>
    /// The sequence numbers are fixed constants that Blazor uses to match elements between renders.
    /// The two header branches use separate numbers (9–10 and 11–12) so each branch stays distinct.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        // The dialog is always shown while this component is rendered; closing is signalled only
        // through OnClose.
        builder.AddComponentParameter(1, "IsDialogShown", true);
        builder.AddComponentParameter(2, "Width", "55%");
        builder.AddComponentParameter(3, "Height", "50%");
        builder.AddComponentParameter(4, "MinHeight", "600px");
        builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync()));
        builder.AddAttribute(6, "Header", (RenderFragment)(header =>
        {
            header.OpenElement(7, "div");
            header.AddAttribute(8, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            if (Category != null)
            {
                header.OpenElement(9, "span");
                header.AddContent(10, L["App.EditCategory"]);
                header.CloseElement();
            }
            else
            {
                header.OpenElement(11, "span");
                header.AddContent(12, L["App.AddCategory"]);
                header.CloseElement();
            }
            header.CloseElement();
        }));
        builder.AddAttribute(13, "Body", (RenderFragment)(body =>
        {
            body.OpenElement(14, "div");
            body.AddAttribute(15, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-3 tw-font-Poppins tw-overflow-y-auto");
            body.OpenComponent<ValdetorSimpleInputText>(16);
            body.AddComponentParameter(17, "FocusOnRender", true);
            body.AddComponentParameter(18, "LabelText", (string)L["Label.Title"]);
            body.AddComponentParameter(19, "Value", Title);
            // Because the callback is created with this component as its receiver, each change to
            // the field triggers a re-render, which keeps Value in step with Title.
            body.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Title = value));
            body.CloseComponent();
            body.AddMarkupContent(21, "\r\n\r\n            ");
            body.OpenElement(22, "div");
            body.AddAttribute(23, "class", "tw-flex-1");
            body.OpenComponent<ValdetorSimpleInputTextArea>(24);
            body.AddComponentParameter(25, "FullHeight", true);
            body.AddComponentParameter(26, "LabelText", (string)L["Label.Description"]);
            body.AddComponentParameter(27, "Value", Description);
            body.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Description = value));
            body.CloseComponent();
            body.CloseElement();
            body.CloseElement();
        }));
        builder.AddAttribute(29, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(30, "div");
            footer.AddAttribute(31, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");
            footer.OpenComponent<SuperButton>(32);
            footer.AddComponentParameter(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
            footer.AddComponentParameter(34, "ButtonStyle", ButtonStyle.Outline);
            footer.AddComponentParameter(35, "ButtonClassColor", "danger");
            footer.AddAttribute(36, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(37, L["Action.Close"]);
            }));
            footer.CloseComponent();
            footer.AddMarkupContent(38, "\r\n            ");
            footer.OpenComponent<SuperButton>(39);
            // A duplicate title shows an error and raises neither callback, so the dialog stays
            // open with its input intact.
            footer.AddComponentParameter(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            footer.AddAttribute(41, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(42, L["Action.Submit"]);
            }));
            footer.CloseComponent();
            footer.CloseElement();
        }));
        builder.CloseComponent();
    }
}
