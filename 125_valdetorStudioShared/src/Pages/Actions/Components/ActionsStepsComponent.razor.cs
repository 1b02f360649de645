/*
 * Keeps an editable, ordered list of an action's steps for the page. Steps are loaded sorted by
 * step number. Users pick a step view from a selector, then add or edit the step in a dialog whose
 * view mapper comes from the injected factory. Adding, removing or moving a step renumbers the
 * steps from 1, so ActionStepNumber matches each step's list position. GetData returns this same
 * list, so callers see these edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ActionViews.Steps;
using valdetor.AutomatedActions.Models;
using valdetor.Engine.Actions.Steps;
using valdetor.Super.Components.Grid;

namespace valdetor.Studio.Shared.Pages.Actions.Components
{
	public partial class ActionsStepsComponent : BaseActionComponent
	{
		#region Public Fields

		public List<ActionStepDto> StepsData { get; private set; }

		public ActionStepDto CurrentActionStep { get; private set; }

		public bool ActionStepDialogVisible { get; private set; }

		public bool ActionStepSelectorDialogVisible { get; private set; }

		public ValdetorActionStepViewMapper CurrentMapper { get; private set; }

		[Inject]
		public ValdetorActionStepViewFactory ViewFactory { get; private set; }
		#endregion

		protected override void OnInitialized()
			{
			
			// StepsData stays null when the action or its steps are null; HandleAddStep then adds
			// nothing.
			StepsData = Action?.ActionSteps?.OrderBy(x => x.ActionStepNumber).ToList();
		}

		private void ShowActionSelectionDialog()
		{
			ActionStepSelectorDialogVisible = true;
			StateHasChanged();
		}
	
		private void ShowAddActionStepDialog()
		{
			CurrentActionStep = null;
			ActionStepDialogVisible = true;
			StateHasChanged();
		}

		private void HandleViewSelection(ValdetorActionStepViewMapper viewMapper)
		{
			// An action may hold only one Python script step. If one exists, the selector closes
			// with a message and no add dialog opens.
			if (viewMapper != null
				&& viewMapper.ActionStepType == typeof(ActionStepPythonScript)
				&& StepsData != null
				&& StepsData.Exists(x => x.ActionStepType == nameof(ActionStepPythonScript)))
			{
				ActionStepSelectorDialogVisible = false;
				StateHasChanged();

				MessageService?.ShowInformation($"Only (1) PythonScript allowed per action.");
				return;
			}

			CurrentMapper = viewMapper;

			ShowAddActionStepDialog();
		}

		private void ShowEditActionStepDialog(ActionStepDto actionStep)
		{
			CurrentMapper = ViewFactory?.GetMapper(actionStep.ActionStepType);
			CurrentActionStep = actionStep;
			ActionStepDialogVisible = true;

			EditMode = true;

			StateHasChanged();
		}

		private void CloseDialog()
		{
			CurrentActionStep = null;
			ActionStepDialogVisible = false;
			StateHasChanged();
		}

		private void RemoveActionStep(ActionStepDto actionStep)
		{
			StepsData?.Remove(actionStep);
			SetActionStepsNumber();
			StateHasChanged();
		}

		private void HandleAddStep(ActionStepDto actionStep)
		{
			try
			{
				// An edited step is already in the list, so this check stops it being added twice;
				// only new steps are appended and renumbered.
				if (StepsData?.Contains(actionStep) == false)
				{
					StepsData.Add(actionStep);
					SetActionStepsNumber();
				}

				CloseDialog();
				StateHasChanged();
			}
			catch (Exception exception)
			{
				// On failure the dialog is still closed before the error is shown.
				CloseDialog();
				MessageService?.ShowError($"Unable to modify action.", exception);
			}
		}

		public List<ActionStepDto> GetData()
		{
			return StepsData;
		}

		private void SetActionStepsNumber()
		{
			// Numbering restarts at 1 in list order, so three steps become 1, 2, 3 after any
			// removal.
			var order = 1;
			foreach (var step in this.StepsData)
			{
				step.ActionStepNumber = order++;
			}
		}


		private async Task MoveTopLevelItemUp(ActionStepDto item)
		{
			await MoveTopLevelItem(item, -1);
		}

		private async Task MoveTopLevelItemDown(ActionStepDto item)
		{
			await MoveTopLevelItem(item, 1);
		}

		private async Task MoveTopLevelItem(ActionStepDto item, int direction)
		{
			if (StepsData == null || item == null || StepsData.Count < 2)
				return;

			int currentIndex = StepsData.IndexOf(item);
			if (currentIndex < 0)
				return;

			// Direction is -1 for up and +1 for down. Moving index 1 down in three steps inserts
			// it at index 2, and the steps are renumbered 1 to 3. Moving the first step up or the
			// last step down is ignored.
			int newIndex = currentIndex + direction;
			if (newIndex < 0 || newIndex >= StepsData.Count)
				return;

			// Swap indices in the list
			StepsData.RemoveAt(currentIndex);
			StepsData.Insert(newIndex, item);

			// Update ActionStepNumber to reflect new order
			for (int i = 0; i < StepsData.Count; i++)
			{
				StepsData[i].ActionStepNumber = i + 1;
			}

			StateHasChanged();
		}
	}
}
