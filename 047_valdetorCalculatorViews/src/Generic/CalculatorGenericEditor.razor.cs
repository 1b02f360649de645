/*
 * Edits a generic calculator by holding a calculator object rather than building parameters. On
 * initialization the calculator is either a new instance of the operator type, in Add state, or
 * the existing block's calculator, in Edit state. After the first render the wrapper switches to
 * advanced settings. GetParameters returns null, validation always calls NotifyParent with true,
 * and title generation does nothing.
 */
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Generic
{
	public partial class CalculatorGenericEditor : ValdetorCalculatorEditorBase
	{
		private object Calculator { get; set; }

		protected override void OnInitialized()
		{
			try
			{
				SetDefaultValues(EditorWrapper.CaseView);
			}
			catch (Exception ex)
			{
				this.RaiseException(ex);
			}
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				try
				{
					EditorWrapper.SwitchToAdvancedSettings();

					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);
				}
				catch (Exception ex)
				{
					this.RaiseException(ex);
				}
			}
		}

		public override Dictionary<string, object>? GetParameters(BaseBlock block)
		{
			return null;
		}

		protected override object GetCalculator()
		{
			return Calculator;
		}

		public override void ValidateInputSettings()
		{
			NotifyParent(true);
		}

		protected override void SetDefaultValues(SuperCaseView caseView)
		{
			switch (EditorWrapper.SettingsViewState)
			{
				case ESettingsViewState.Add:
					// Activator.CreateInstance needs a public parameterless constructor on
					// OperatorType. Any view state other than Add or Edit leaves Calculator null.
					Calculator = Activator.CreateInstance(EditorWrapper.OperatorType);
					break;
				case ESettingsViewState.Edit:
					var blk = EditorWrapper.ExistingBlock as CalculatorBlock;
					Calculator = blk.Calculator;
					break;
			}
		}

		public override Task AutoGenerateTitle()
		{
			return Task.CompletedTask;
		}
	}
}
