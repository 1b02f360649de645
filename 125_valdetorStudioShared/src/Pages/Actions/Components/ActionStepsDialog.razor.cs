/*
 * Renders a dialog for creating or editing one action step, built directly in BuildRenderTree. On
 * init it makes sure an ActionStep DTO exists, builds copilot environment info, and applies the
 * incoming mapper, which creates the mapper's step type and loads any saved settings into it. The
 * body hosts an ActionStepsEditorWrapper, placed beside a copilot panel for the "Python Script"
 * mapper, and HandleOnSave is passed to it as OnSave. HandleOnSave writes the step's settings back
 * into the DTO and raises OnSubmit then OnClose. A mapper whose editor is ErrorEditor sets Error,
 * which hides Submit and turns saving into a plain close.
 */
using valdetor.Engine.Actions;
using valdetor.Studio.Shared.Components.Copilot;
using valdetor.Api.Client.Models;
using Microsoft.AspNetCore.Authorization;
using valdetor.Super.Components.Dialog;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.ActionViews.Steps;
using valdetor.Studio.CoPilot;
using valdetor.AutomatedActions.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Licensing;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Pages.Actions.Components
{
    public class ActionStepsDialog : ComponentBase
    {
	    [CascadingParameter]
	    public ValdetorApplicationState ApplicationState { get; set; }

	    [CascadingParameter]
	    public ActionsComponent ActionsComponent { get; set; }

		[Parameter]
	    public EventCallback<ActionStepDto>
	        OnSubmit { get; set; }

	    [Parameter]
	    public EventCallback<ActionStepDto>
	        OnClose { get; set; }

	    [Parameter]
	    public ActionStepDto
	        ActionStep { get; set; }

	    [Parameter]
	    public bool EditMode { get; set; }

	    [Parameter]
	    public ValdetorActionStepViewMapper CurrentMapper { get; set; }

		[Inject]
		public required NavigationManager Navigator { get; set; }

		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; }

		public CoPilotEnvironmentInfo EnvironmentInfo { get; set; }

		/// <summary>
		/// Stays null until HandleMapperChanged creates a step; it is passed to the editor wrapper
		/// as ExistingActionStep.
		/// </summary>
		public ActionStepBase CurrentActionStep { get; set; } = null;

		/// <summary>
		/// Set by the reference capture in RenderEditorWrapper, so it is null until the wrapper has
		/// rendered; Submit guards for that.
		/// </summary>
		public ActionStepsEditorWrapper ActionEditorWrapperRef { get; set; }

		/// <summary>
		/// These defaults are restored by HandleDialogSizeUpdate whenever the editor reports an
		/// empty width or height.
		/// </summary>
		public string DialogWidth { get; private set; } = "55%";
		public string DialogHeight { get; private set; } = "auto";

		/// <summary>
		/// True only while the current mapper's editor is ErrorEditor.
		/// </summary>
		public bool Error { get; private set; }

		protected override async Task OnInitializedAsync()
	    {
		    // A missing DTO is replaced with step number 0, so the later writes to ActionStepType
		    // and ActionStepSettings have a target.
		    if (ActionStep == null)
			    ActionStep = new ActionStepDto { ActionStepNumber = 0 };

	        // Built before the mapper is applied; RenderBody shows the copilot panel only when
	        // this is non-null.
	        EnvironmentInfo = GenerateCopilotEnvironmentInfo();

	        await HandleMapperChanged(CurrentMapper);
	    }

        private CoPilotEnvironmentInfo GenerateCopilotEnvironmentInfo()
	    {
		    // With no current license, license_email is null; product_name falls back to an empty
		    // string.
		    var currentLicense = LicenseHelper.GetCurrentLicense();
		    return new CoPilotEnvironmentInfo
		    {
			    tenant_name= ApplicationState.GetCurrentTenantName(),
			    user_email= ApplicationState.GetCurrentUserEmail(),
			    user_name= ApplicationState.GetCurrentUserDisplayName(),
			    license_email = currentLicense?.Owner().Email,
			    source_url = Navigator.Uri,
			    product_name = CyraNexStaticInfo.GetcyraNexModuleName() ?? "",
			    product_version = CyraNexStaticInfo.ProductVersion
		    };
	    }

		private void Submit()
        {
            // This only asks the wrapper to validate. The DTO is updated only through
            // HandleOnSave, which the wrapper receives as OnSave.
            ActionEditorWrapperRef?.ValidateActionStep();
        }

        private async Task HandleMapperChanged(ValdetorActionStepViewMapper mapper)
        {
	        // For the error editor the mapper is stored, but no step is created and ActionStepType
	        // is left unchanged.
	        if (mapper?.EditorType == typeof(valdetor.ActionViews.Steps.Error.ErrorEditor))
	        {
		        CurrentMapper = mapper;
		        Error = true;
		        // Yields once, then queues a rerender through InvokeAsync so it runs on the
		        // component's dispatcher.
		        await Task.Delay(1);
				await this.InvokeAsync(StateHasChanged);
				return;
			}

	        Error = false;

			// A null mapper keeps the previous mapper and step, yet still clears Error and
			// rerenders.
			if (mapper != null)
			{
				CurrentMapper = mapper;
				ActionStep.ActionStepType = mapper.ActionStepTypeName;

				// Activator needs a parameterless constructor and throws without one; a type that
				// is not an ActionStepBase leaves CurrentActionStep as it was.
				if (Activator.CreateInstance(mapper.ActionStepType) is ActionStepBase currentActionStep)
				{
					CurrentActionStep = currentActionStep;
					// Blank settings are skipped, so a new step keeps its own defaults.
					if (!string.IsNullOrWhiteSpace(ActionStep?.ActionStepSettings))
					{
						CurrentActionStep.LoadSettings(ActionStep?.ActionStepSettings);
					}
				}
			}
			await Task.Delay(1);
			await this.InvokeAsync(StateHasChanged);
		}

        private void HandleDialogSizeUpdate((string width, string height) sizeArgs)
		{
			// Each side falls back on its own. For example, ("", "600px") gives a width of 55% and
			// a height of 600px.
			if (string.IsNullOrEmpty(sizeArgs.width))
			{
				DialogWidth = "55%";
			}
			else
			{
				DialogWidth = sizeArgs.width;
			}


			if (string.IsNullOrEmpty(sizeArgs.height))
			{
				DialogHeight = "auto";
			}
			else
			{
				DialogHeight = sizeArgs.height;
			}
		}

        private async Task HandleOnSave(ActionStepBase actionStep)
        {
            // In the error state nothing is written or submitted; the dialog just closes.
            if (Error)
            {
	            await OnClose.InvokeAsync();
				return;
			}

			// The serialized settings overwrite the DTO's. OnSubmit then receives that same DTO
			// instance, and only after that is OnClose raised.
			ActionStep.ActionStepSettings = actionStep.SaveSettings();

			await OnSubmit.InvokeAsync(ActionStep);
			await OnClose.InvokeAsync();
		}

		private List<ValdetorNotebook> GetActionsNotebookData()
		{
			// Returns null when no ActionsComponent is cascaded or its data component reference is
			// not set.
			return ActionsComponent?.ActionsDataComponentRef?.GetSelectedNotebooks();
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// IsDialogShown is fixed to true, so the dialog is visible whenever this component is
			// rendered; closing only raises OnClose.
			builder.OpenComponent<SuperDialog>(0);
			builder.AddComponentParameter(1, "IsDialogShown", true);
			builder.AddComponentParameter(2, "Width", DialogWidth);
			builder.AddComponentParameter(3, "Height", DialogHeight);
			builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync()));
			builder.AddAttribute(5, "Header", new RenderFragment(RenderHeader));
			builder.AddAttribute(6, "Body", new RenderFragment(RenderBody));
			builder.AddAttribute(7, "Footer", new RenderFragment(RenderFooter));
			builder.CloseComponent();
		}

		private void RenderHeader(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
			// The two branches use distinct sequence numbers, so the diff treats the edit and
			// create headers as different content.
			if (EditMode)
			{
				builder.OpenElement(2, "div");
				builder.AddContent(3, L["Action.Edit"].Value);
				builder.AddContent(4, " ");
				builder.AddContent(5, CurrentMapper?.DisplayName);
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(6, "div");
				builder.AddContent(7, L["Actions.CreateNew"].Value);
				builder.AddContent(8, " ");
				builder.AddContent(9, CurrentMapper?.DisplayName);
				builder.CloseElement();
			}
			builder.CloseElement();
		}

		private void RenderBody(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-3 tw-font-Poppins tw-overflow-y-auto");
			if (CurrentMapper != null)
			{
				// The copilot panel appears only when the display name is exactly "Python Script"
				// and environment info exists.
				if (CurrentMapper.DisplayName == "Python Script" && EnvironmentInfo != null)
				{
					builder.OpenElement(2, "div");
					builder.AddAttribute(3, "class", "tw-w-full tw-h-full tw-flex tw-space-x-3");

					builder.OpenElement(4, "div");
					builder.AddAttribute(5, "class", "tw-border tw-border-containerborder tw-rounded-lg tw-overflow-hidden tw-h-full");
					builder.OpenComponent<ActionsCopilotPanel>(6);
					builder.AddComponentParameter(7, "CoPilotSetting", CoPilotSettingsEnum.Actions);
					builder.AddComponentParameter(8, "EnvironmentInfo", EnvironmentInfo);
					builder.CloseComponent();
					builder.CloseElement();

					builder.OpenElement(9, "div");
					builder.AddAttribute(10, "class", "tw-flex-1");
					RenderEditorWrapper(builder, 11);
					builder.CloseElement();

					builder.CloseElement();
				}
				else
				{
					RenderEditorWrapper(builder, 12);
				}
			}
			builder.CloseElement();
		}

		private void RenderEditorWrapper(RenderTreeBuilder builder, int sequence)
		{
			// The region gives the wrapper its own sequence numbering, so it can be emitted from
			// either body branch (outer sequence 11 or 12) without clashing.
			builder.OpenRegion(sequence);
			builder.OpenComponent<ActionStepsEditorWrapper>(0);
			builder.AddComponentParameter(1, "CurrentMapper", CurrentMapper);
			// The wrapper reports saves and size changes back through these callbacks, which drive
			// HandleOnSave and HandleDialogSizeUpdate.
			builder.AddComponentParameter(2, "OnSave", EventCallback.Factory.Create<ActionStepBase>(this, HandleOnSave));
			builder.AddComponentParameter(3, "OnUpdateDialogSize", EventCallback.Factory.Create<(string, string)>(this, HandleDialogSizeUpdate));
			builder.AddComponentParameter(4, "CurrentTenantId", ApplicationState.GetCurrentTenantId());
			builder.AddComponentParameter(5, "CurrentProjectId", ApplicationState.GetCurrentProjectId());
			builder.AddComponentParameter(6, "CurrentTenant", ApplicationState.GetCurrentTenant());
			builder.AddComponentParameter(7, "Notebooks", GetActionsNotebookData());
			builder.AddComponentParameter(8, "EnvironmentInfo", EnvironmentInfo);
			builder.AddComponentParameter(9, "ExistingActionStep", CurrentActionStep);
			// Captures the rendered wrapper instance so Submit can call ValidateActionStep on it.
			builder.AddComponentReferenceCapture(10, value => ActionEditorWrapperRef = (ActionStepsEditorWrapper)value);
			builder.CloseComponent();
			builder.CloseRegion();
		}

		private void RenderFooter(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
			// Submit is omitted in the error state, which leaves the footer empty; the dialog can
			// still be closed through OnCloseDialog.
			if (!Error)
			{
				builder.OpenComponent<SuperButton>(2);
				builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
				builder.AddAttribute(4, "ChildContent", new RenderFragment(content => content.AddContent(5, L["Action.Submit"].Value)));
				builder.CloseComponent();
			}
			builder.CloseElement();
		}
	}
}
