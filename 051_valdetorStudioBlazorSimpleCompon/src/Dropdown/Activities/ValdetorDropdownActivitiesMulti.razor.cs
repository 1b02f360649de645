/*
 * Wraps a text multi-select dropdown so callers work with activity names while the user sees
 * display names. On initialization it reads every activity info from the case view and builds the
 * item list from the valid activities, plus any selected names not among them. Each render maps
 * the selected activity names to display names for the inner dropdown. Selections coming back are
 * mapped to activity names before both change callbacks fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.Blazor.SimpleComponents.Dropdown.Activities;

public class ValdetorDropdownActivitiesMulti : ComponentBase
{
	[Parameter]
	public List<string> ValidActivityNames { get; set; }

	[Parameter]
	public required SuperCaseView CaseView { get; set; }

	[Parameter]
	public string[] SelectedItemNames { get; set; }

	[Parameter]
	public string LabelText { get; set; }

	[Parameter]
	public EventCallback<string[]> SelectedItemNamesChanged { get; set; }

	[Parameter]
	public EventCallback<string[]> OnSelectedItemNamesChanged { get; set; }

	[Parameter]
	public EventCallback<Exception> OnException { get; set; }

	[Parameter]
	public bool AllowPasteValues { get; set; }

	[Parameter]
	public bool AllowNulls { get; set; }

	public SuperActivityInfo[] Activities { get; private set; }

	public List<string> DropdownValues { get; set; }

	protected override void OnInitialized()
	{
		// Activities and the item list are built only here, so later changes to ValidActivityNames
		// or CaseView do not rebuild them.
		Activities = CaseView.GetAllActivityInfos();
		DropdownValues = new List<string>();
		GenerateDropdownValues(Activities, SelectedItemNames, ValidActivityNames);
	}

	private void GenerateDropdownValues(SuperActivityInfo[] activities, string[] selectedItemNames, List<string> validActivityNames)
	{
		// Maps each valid activity name to its shown text; a repeated ActivityName among the valid
		// activities makes Add throw.
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		// With no valid-name list, no activities are offered and only the selected names become
		// items.
		if (validActivityNames != null)
		{
			foreach (SuperActivityInfo superActivityInfo in activities)
			{
				if (!string.IsNullOrWhiteSpace(superActivityInfo.ActivityName) && validActivityNames.Contains(superActivityInfo.ActivityName))
				{
					dictionary.Add(superActivityInfo.ActivityName, superActivityInfo.DisplayName ?? superActivityInfo.ActivityName);
					DropdownValues?.Add(superActivityInfo.DisplayName ?? superActivityInfo.ActivityName);
				}
			}
		}
		if (selectedItemNames == null)
		{
			return;
		}
		// Selected names that are not valid activities are appended verbatim, e.g. selected "X"
		// outside the valid list still appears as item "X".
		foreach (string text in selectedItemNames)
		{
			if (!dictionary.ContainsKey(text))
			{
				DropdownValues?.Add(text);
			}
		}
	}

	private async Task HandleOnSelectionNamesChanged(IEnumerable<string> values)
	{
		string[] selectedItemNames = ConvertToActivityNames(values).ToArray();
		await SelectedItemNamesChanged.InvokeAsync(selectedItemNames);
		await OnSelectedItemNamesChanged.InvokeAsync(selectedItemNames);
	}

	private IEnumerable<string> ConvertToActivityNames(IEnumerable<string> values)
	{
		// The set removes duplicates, so two incoming values that resolve to the same activity
		// name yield one entry.
		HashSet<string> hashSet = new HashSet<string>();
		if (values == null)
		{
			return hashSet;
		}
		foreach (string value in values)
		{
			// The first activity with that display name wins; values matching no display name pass
			// through unchanged, while a match with a blank ActivityName is dropped.
			SuperActivityInfo superActivityInfo = Activities?.FirstOrDefault((SuperActivityInfo x) => x.DisplayName == value);
			if (superActivityInfo != null)
			{
				if (!string.IsNullOrWhiteSpace(superActivityInfo.ActivityName))
				{
					hashSet.Add(superActivityInfo.ActivityName);
				}
			}
			else
			{
				hashSet.Add(value);
			}
		}
		return hashSet;
	}

	private string[] ConvertToDisplayNames(string[] names)
	{
		if (names == null)
		{
			return null;
		}
		return names.Select((string name) =>
		{
			// Only valid activities are translated, e.g. valid "a1" with DisplayName "Alpha" shows
			// as "Alpha"; otherwise, or when DisplayName is null, the name itself is shown.
			SuperActivityInfo info = (ValidActivityNames != null && ValidActivityNames.Contains(name)) ? Activities?.FirstOrDefault((SuperActivityInfo x) => x.ActivityName == name) : null;
			return info?.DisplayName ?? name;
		}).ToArray();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<ValdetorDropdownTextMulti>(0);
		builder.AddComponentParameter(1, "LabelText", LabelText);
		builder.AddComponentParameter(2, "AllowNulls", AllowNulls);
		builder.AddComponentParameter(3, "EnablePasteSelection", AllowPasteValues);
		// SelectedItemNamesChanged is invoked before OnSelectedItemNamesChanged, both with the
		// same converted array.
		builder.AddComponentParameter(4, "OnSelectedItemsChanged", EventCallback.Factory.Create<string[]>(this, HandleOnSelectionNamesChanged));
		builder.AddComponentParameter(5, "OnException", EventCallback.Factory.Create<Exception>(this, async (Exception exception) =>
		{
			await OnException.InvokeAsync(exception);
		}));
		builder.AddComponentParameter(6, "Items", DropdownValues);
		builder.AddComponentParameter(7, "ItemsChanged", EventCallback.Factory.Create<List<string>>(this, (List<string> value) =>
		{
			// Stores the inner dropdown's item list so the next render passes it back as Items.
			DropdownValues = value;
		}));
		builder.AddComponentParameter(8, "SelectedItems", ConvertToDisplayNames(SelectedItemNames));
		builder.AddComponentParameter(9, "SelectedItemsChanged", EventCallback.Factory.Create<string[]>(this, (string[] value) =>
		{
			// Keeps SelectedItemNames in activity-name form so the next render's display-name
			// conversion round-trips it.
			SelectedItemNames = value == null ? null : ConvertToActivityNames(value).ToArray();
		}));
		builder.CloseComponent();
	}
}
