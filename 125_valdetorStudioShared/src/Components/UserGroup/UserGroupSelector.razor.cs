/*
 * Lets the user pick user groups from a multi-select dropdown and open a dialog listing the picked
 * ones, reporting picks to the parent as group id strings. OnParametersSet turns the incoming id
 * list into the SelectedUserGroups objects that both the dropdown and the dialog display.
 * HandleSelectionChanged updates that same array from the dropdown and forwards the ids through
 * OnSelectionChanged. When HasGroup is set, a warning replaces the dropdown and dropdown changes
 * are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.Blazor.SimpleComponents.Label;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Components.UserGroup
{
  public class UserGroupSelector : ComponentBase
  {
    [Parameter]
    public bool IsVisible { get; set; }

    [Parameter]
    public bool HasGroup { get; set; }

    [Parameter]
    public string HasGroupWarningMessage { get; set; }

    [Inject]
    public required Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

    [Parameter]
    [EditorRequired]
    public List<UserGroup> Groups { get; set; }

    [Parameter]
    public IEnumerable<string> SelectedGroups { get; set; }

    [Parameter]
    [EditorRequired]
    public EventCallback<IEnumerable<string>> OnSelectionChanged { get; set; }

    /// <summary>
    /// Derived selection: an empty array when SelectedGroups is null, and null when Groups is null
    /// but SelectedGroups is not.
    /// </summary>
    public UserGroup[] SelectedUserGroups { get; set; }

    /// <summary>
    /// Together with the two references below, this remembers what the selection was last derived
    /// from, so a re-render with unchanged inputs does not undo a pick made in the dropdown.
    /// </summary>
    private bool _selectionApplied;
    private List<UserGroup> _appliedGroups;
    private IEnumerable<string> _appliedSelectedGroups;

    protected override void OnParametersSet()
    {
      // Comparison is by reference. A parent passing a new list with the same contents triggers a
      // full re-derivation, while passing the same instances skips it.
      if (_selectionApplied && ReferenceEquals(Groups, _appliedGroups) && ReferenceEquals(SelectedGroups, _appliedSelectedGroups))
        return;

      _selectionApplied = true;
      _appliedGroups = Groups;
      _appliedSelectedGroups = SelectedGroups;
      // Removes blank-named groups from the caller's own list rather than a copy, so the parent
      // sees the pruned list too.
      if (Groups != null)
        Groups.RemoveAll(x => String.IsNullOrWhiteSpace(x.Name));

      SelectedUserGroups = Array.Empty<UserGroup>();

      if (SelectedGroups != null)
        SelectedUserGroups = Groups?.Where(x => !String.IsNullOrWhiteSpace(x.Name) && SelectedGroups.Contains($"{x.Id}")).ToArray();
    }

    private void ShowUserGroupDialog()
    {
      UserGroupDialogVisible = true;
      StateHasChanged();
    }

    public async Task HandleSelectionChanged(IEnumerable<UserGroup> userGroups)
    {
      // While HasGroup is true the dropdown is not rendered, and any call here leaves both the
      // selection and the parent untouched.
      if (!HasGroup)
      {
        SelectedUserGroups = userGroups?.ToArray();
        var ignoredGroups = userGroups?.Select(x => $"{x.Id}").ToList();
        await OnSelectionChanged.InvokeAsync(ignoredGroups);
      }
    }

    public bool UserGroupDialogVisible { get; private set; } = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      if (IsVisible)
      {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-w-full");

        builder.OpenComponent<ValdetorLabel>(2);
        builder.AddComponentParameter(3, "LabelText", L["UserGroup.Groups"].Value);
        builder.CloseComponent();

        if (HasGroup)
        {
          builder.OpenElement(4, "div");
          builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-yellow-600 tw-mb-1");
          builder.AddContent(6, HasGroupWarningMessage);
          builder.CloseElement();
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "tw-flex tw-w-full tw-space-x-2");

        if (!HasGroup)
        {
          builder.OpenElement(9, "div");
          builder.AddAttribute(10, "class", "tw-grow");
          builder.OpenComponent<ValdetorDropdownObjectMulti<UserGroup>>(11);
          builder.AddComponentParameter(12, "Items", Groups);
          builder.AddComponentParameter(13, "DisplayNameFieldSelector", new Func<UserGroup, string>(x => x?.Name));
          builder.AddComponentParameter(14, "SelectedItems", SelectedUserGroups);
          builder.AddComponentParameter(15, "AllowNulls", false);
          builder.AddComponentParameter(16, "OnSelectedItemsChanged", EventCallback.Factory.Create<UserGroup[]>(this, HandleSelectionChanged));
          builder.CloseComponent();
          builder.CloseElement();

          builder.OpenComponent<SuperButton>(17);
          builder.AddComponentParameter(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowUserGroupDialog));
          builder.AddComponentParameter(19, "ButtonStyle", ButtonStyle.Secondary);
          // The button is disabled only when SelectedGroups is non-null and empty; a null list
          // leaves it enabled.
          builder.AddComponentParameter(20, "Disabled", SelectedGroups != null && !SelectedGroups.Any());
          builder.AddAttribute(21, "ChildContent", new RenderFragment(content =>
          {
            content.AddContent(22, L["UserGroup.ViewGroups"].Value);
          }));
          builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
      }

      // This sits outside the IsVisible block, so an open dialog stays on screen even when the
      // selector is hidden.
      if (UserGroupDialogVisible)
      {
        builder.OpenComponent<UserGroupDialog>(23);
        // Shows the current selection, kept up to date by OnParametersSet and
        // HandleSelectionChanged.
        builder.AddComponentParameter(24, "Groups", SelectedUserGroups?.ToList());
        builder.AddComponentParameter(25, "CloseDialog", EventCallback.Factory.Create(this, () =>
        {
          // An EventCallback created with this as receiver re-renders the component after the
          // handler runs, which removes the dialog.
          UserGroupDialogVisible = false;
        }));
        builder.CloseComponent();
      }
    }
  }
}
