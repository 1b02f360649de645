/*
 * Backs a Blazor editor that builds a chair-usage calculator from the user's choices against a
 * case view. OnInitialized creates a fresh calculator, then SetDefaultValues loads the lists of
 * valid columns, zones and time units from the case view. In edit mode it also copies every
 * setting from the existing block's calculator. Event handlers then write each selection into the
 * calculator, and the group dialog handlers manage its capacity group list. ValidateInputSettings
 * pushes the selected day into the calculator and reports the result to the parent, and
 * GetCalculator hands the calculator over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Hospital.ChairUsage;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using valdetor.Super.Components.Button;

namespace valdetor.CalculatorViews.Hospital.ChairUsage;

public partial class CalculatorChairUsageEditor : ValdetorCalculatorEditorBase
{
	private CalculatorChairUsage Calculator { get; set; }
	public SuperCaseView CaseView { get; private set; }
	public DateTime SelectedDay { get; set; }
	public TimeSpanDurationTypeEnum ScheduledTimeDataType { get; set; }
    /// <summary>
    /// Set true and then false, with a render after each, whenever the scheduled time column
    /// changes, so markup bound to it sees a brief reset.
    /// </summary>
    public bool ResetTimeDataType { get; private set; }
	public List<SuperColumn> ValidAppointmentAndTreatmentColumns { get; private set; } = new List<SuperColumn>();
	public List<SuperColumn> ValidScheduledTimeColumns { get; private set; } = new List<SuperColumn>();
	public List<string> ValidZones { get; private set; } = new List<string>();
	public List<TimeSpanDurationTypeEnum> ValidScheduledTimeDataType { get; private set; } = new List<TimeSpanDurationTypeEnum>();
	
	/// <summary>
	/// Stays null when the dialog opens for a new group and holds the group being edited otherwise.
	/// </summary>
	public CapacityGroup CurrentGroup { get; private set; }
	public bool NewGroupDialogVisible { get; private set; } = false;
	
	
	protected override void OnInitialized()
	{
		Calculator = new CalculatorChairUsage();
		SetDefaultValues(EditorWrapper.CaseView);
	}

	public override Task AutoGenerateTitle()
	{
		return Task.CompletedTask;
	}
	
	protected override void SetDefaultValues(SuperCaseView caseView)
	{
		try
		{
			CaseView = caseView;
			Calculator.FilterList = new SuperFilterList();
			
            ValidAppointmentAndTreatmentColumns = CalculatorChairUsage.GetValidAppointmentAndTreatmentColumns(caseView).ToList();
            ValidScheduledTimeColumns = CalculatorChairUsage.GetValidScheduledTimeColumns(caseView).ToList();
            // Uses the zone column of the freshly created calculator; edit mode recomputes this
            // once the saved zone column is copied in.
            ValidZones = CalculatorChairUsage.GetValidZoneNames(caseView, Calculator.ZoneColumnName).ToList();
            SelectedDay = DateTime.UtcNow;
            ScheduledTimeDataType = TimeSpanDurationTypeEnum.Minutes;
            
			switch (EditorWrapper.SettingsViewState)
			{
				case ESettingsViewState.Add:
					break;

				case ESettingsViewState.Edit:
					var editorBlock = EditorWrapper.ExistingBlock as CalculatorBlock;
					var calc = editorBlock.Calculator as CalculatorChairUsage;
					
					Calculator.DemoMode = calc.DemoMode;
					Calculator.BinSize = calc.BinSize;

					var filterText = calc?.FilterList?.SaveSettingsToString();
					if (!string.IsNullOrEmpty(filterText))
					{
						Calculator.FilterList.LoadSettingsFromText(filterText);
					}
					
					Calculator.ScheduledTimeDataType = calc.ScheduledTimeDataType;
					// The calculator keeps a null saved value, while the editor falls back to a
					// default. For example, a null data type shows as Minutes and a null day shows
					// as the current UTC time.
					ScheduledTimeDataType = calc.ScheduledTimeDataType ?? TimeSpanDurationTypeEnum.Minutes;
					Calculator.SelectedDay = calc.SelectedDay;
					SelectedDay = calc.SelectedDay ?? DateTime.UtcNow;
					Calculator.ZoneColumnName = calc.ZoneColumnName;
					ValidZones = CalculatorChairUsage.GetValidZoneNames(caseView, Calculator.ZoneColumnName).ToList();
					Calculator.AppointmentDateTimeColumnName  = calc.AppointmentDateTimeColumnName;
					Calculator.ScheduledTimeColumnName = calc.ScheduledTimeColumnName;
					
					// Time units are only looked up when a scheduled time column is saved;
					// otherwise the list keeps its current contents, which are empty on first
					// load.
					if (!string.IsNullOrWhiteSpace(Calculator.ScheduledTimeColumnName))
					{
						ValidScheduledTimeDataType = CalculatorChairUsage.GetValidScheduledTimeDataType(caseView, Calculator.ScheduledTimeColumnName).ToList();
					}
					
					Calculator.TreatmentEndDateTimeColumnName= calc.TreatmentEndDateTimeColumnName;
					Calculator.TreatmentStartDateTimeColumnName = calc.TreatmentStartDateTimeColumnName;
					Calculator.SelectedZone = calc.SelectedZone;
					// Assigns the same list reference, so adding or removing groups here also
					// changes the list held by the existing block's calculator.
					Calculator.CapacityGroups = calc.CapacityGroups;
					
					break;
			}
		}
		catch (Exception ex)
		{
			RaiseException(ex);
		}
	}

	private async Task HandleScheduledTimeColumnsChanged(string columnName)
	{
		System.ArgumentNullException.ThrowIfNull(Calculator);
		
		Calculator.ScheduledTimeColumnName = columnName;

		// A blank column name empties the unit list instead of querying the case view.
		if (!string.IsNullOrWhiteSpace(Calculator.ScheduledTimeColumnName))
		{
			ValidScheduledTimeDataType = CalculatorChairUsage.GetValidScheduledTimeDataType(CaseView, Calculator.ScheduledTimeColumnName).ToList();
		}
		else
		{
            ValidScheduledTimeDataType = new List<TimeSpanDurationTypeEnum>();
		}
		
		ResetTimeDataType = true;
		// The one-millisecond delay yields before each render, so the true value and then the
		// false value each reach the markup in separate renders.
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
		ResetTimeDataType = false;
        await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
	}
    
	public override void ValidateInputSettings()
	{
		try
		{
			ValidationErrorMessages = new List<string>();
			
			// The editor edits its own SelectedDay property, which reaches the calculator only
			// here during validation.
			Calculator.SelectedDay = SelectedDay;

			// Passes true to the parent when no messages were collected.
			NotifyParent(!ValidationErrorMessages.Any());
		}
		catch (Exception ex)
		{
			RaiseException(ex);
		}
	}

	protected override object GetCalculator()
	{
		return Calculator;
	}

	/// <summary>
	/// Returns an empty dictionary on every path; any exception goes to RaiseException first.
	/// </summary>
	public override Dictionary<string, object> GetParameters(BaseBlock block)
	{
		try
		{
			CalculatorBlock calculatorBlock = block as CalculatorBlock;

			if (calculatorBlock?.Calculator is valdetor.Engine.FilterAndCalculator.Calculator.Resource.CalculatorResourceAllocation resourceAllocationCalculator)
			{
				return new Dictionary<string, object>();
			}
		}
		catch (Exception ex)
		{
			RaiseException(ex);
		}

		return new Dictionary<string, object>();
	}

	private void HandleFilterListChanged(SuperFilterList args)
	{
		try
		{
			// Recreates the calculator if none exists yet, so the filter list below can be
			// written.
			if (Calculator == null)
			{
				Calculator = new CalculatorChairUsage();
			}

			var text = args.SaveSettingsToString();

			// Whitespace-only settings text clears the filters instead of loading them.
			if (string.IsNullOrWhiteSpace(text))
			{
				Calculator.FilterList.Clear();
			}
			else
			{
				Calculator.FilterList.LoadSettingsFromText(text);
			}
		}
		catch (Exception ex)
		{
			RaiseException(ex);
		}
	}

	private async Task ShowNewGroupDialog()
	{
		NewGroupDialogVisible = true;
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
	}

	private async Task EditGroupDialog(CapacityGroup capacityGroup)
	{
		CurrentGroup = capacityGroup;
		NewGroupDialogVisible = true;
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
	}
	
	private void RemoveGroup(CapacityGroup capacityGroup)
	{
		if (this.Calculator.CapacityGroups != null)
		{
			this.Calculator.CapacityGroups.Remove(capacityGroup);
		}
	}
	
	private async Task CloseGroupDialog()
	{
		NewGroupDialogVisible = false;
		// Clearing the group means a later ShowNewGroupDialog does not carry over the group that
		// was last edited.
		CurrentGroup = null;
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
	}
	
	private async Task HandleAddNewGroup(CapacityGroup capacityGroup)
	{
		// The list is created on the first add, because the calculator may hold no list yet.
		if (Calculator.CapacityGroups == null)
		{
			Calculator.CapacityGroups = new List<CapacityGroup>();
		}
		
		Calculator.CapacityGroups.Add(capacityGroup);
		await CloseGroupDialog();
	}
	
	private async Task HandleEditGroup(CapacityGroup capacityGroup)
	{
		await CloseGroupDialog();
	}
}
