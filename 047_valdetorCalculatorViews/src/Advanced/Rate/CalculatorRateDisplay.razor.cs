/*
 * Shows the output of a rate calculator block as a data grid and refreshes it whenever the block
 * executes again. On the first render, SetData pulls the first table of the block's output on a
 * background task and then asks for a re-render. Later executions reach HandleOnBlockExecuted
 * through the event subscribed in OnInitialized and removed in Dispose, so the same Data property
 * feeds BuildRenderTree each time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Super.Components.Grid.SuperDataTable;

namespace valdetor.CalculatorViews.Advanced.Rate;

public class CalculatorRateDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
{
	public DataTable Data { get; private set; }

	public bool Ready { get; private set; }

	public List<string> ValidColumns { get; private set; }

	public List<string> ValueColumns { get; private set; }

	private CalculatorRate Calculator { get; set; }

	protected override void OnInitialized()
	{
		try
		{
			if (ExistingBlock != null)
			{
				// The subscription is removed in Dispose. Without that, the block would keep
				// calling back into this component after it is gone.
				ExistingBlock.ExecutedEvent += HandleOnBlockExecuted;
			}
		}
		catch (Exception exception)
		{
			base.RaiseException(exception);
		}
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (!firstRender)
		{
			return;
		}
		try
		{
			// The table is loaded off the render thread. Because SetData catches its own
			// exceptions, this inner catch and the outer one only see failures outside SetData.
			await Task.Run(delegate
			{
				try
				{
					if (ExistingBlock != null)
					{
						SetData();
					}
				}
				catch (Exception exception)
				{
					base.RaiseException(exception);
				}
			});
			await Task.Delay(1);
			// The first render ran with Data still null and drew no grid, so this re-render is
			// what makes the loaded table appear.
			await InvokeAsync(StateHasChanged);
		}
		catch (Exception exception)
		{
			base.RaiseException(exception);
		}
	}

	public void Dispose()
	{
		if (ExistingBlock != null)
		{
			ExistingBlock.ExecutedEvent -= HandleOnBlockExecuted;
		}
	}

	private void HandleOnBlockExecuted(valdetor.Engine.Blocks.BaseBlock block)
	{
		try
		{
			SetData();
			// The event may arrive on a non-UI thread, so the re-render is dispatched through
			// InvokeAsync and not awaited.
			_ = InvokeAsync(StateHasChanged);
		}
		catch (Exception exception)
		{
			base.RaiseException(exception);
		}
	}

	private void SetData()
	{
		try
		{
			CalculatorBlock obj = base.ExistingBlock as CalculatorBlock;
			// Calculator is stored here but is not read anywhere else in this component.
			Calculator = obj.Calculator;
			CalculatorOutputBase outputData = obj?.OutputData;
			// Data stays null until the block has output. BuildRenderTree skips the grid while it
			// is null.
			Data = outputData.GetFirstTable();
		}
		catch (Exception exception)
		{
			base.RaiseException(exception);
		}
	}

	/// <summary>
	/// This panel offers no alternative display types, so these three dashboard methods return
	/// empty values.
	/// </summary>
	public List<string> GetDashboardPanelDisplayTypes()
	{
		return new List<string>();
	}

	public string GetCurrentDisplayType()
	{
		return string.Empty;
	}

	public string GetCurrentDisplaySettings()
	{
		return string.Empty;
	}

	/// <summary>
	/// Only the standalone, non-export view gets a fixed-height class. Export and dashboard views
	/// fill their container.
	/// </summary>
	private string GetGridHeight()
	{
		if (base.IsExportMode)
		{
			return "tw-h-full";
		}
		if (!base.IsDisplayingOnDashboard)
		{
			return "tw-h-96";
		}
		return "tw-h-full";
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (ExistingBlock == null)
		{
			return;
		}
		if (!IsDisplayingOnDashboard && !IsExportMode)
		{
			builder.OpenComponent<BlockDescription>(0);
			builder.AddComponentParameter(1, "Description", ExistingBlock.Description);
			builder.CloseComponent();
		}
		if (Data != null)
		{
			builder.OpenElement(2, "div");
			// A fresh GUID is created on every render, so the wrapper's id changes each time the
			// component re-renders.
			builder.AddAttribute(3, "id", $"block-display-{Guid.NewGuid()}");
			builder.AddAttribute(4, "class", "tw-flex-1 tw-p-4 " + GetGridHeight());
			builder.OpenComponent<SuperDataTableGrid>(5);
			builder.AddComponentParameter(6, "GridData", Data);
			// Search and footer are turned off in export mode, while sorting stays on in every
			// mode.
			builder.AddComponentParameter(7, "EnableSearch", !IsExportMode);
			builder.AddComponentParameter(8, "EnableSort", true);
			builder.AddComponentParameter(9, "EnableFooter", !IsExportMode);
			builder.AddComponentParameter(10, "SelectionMode", GridSelectionMode.None);
			builder.CloseComponent();
			builder.CloseElement();
		}
	}
}
