/*
 * Hosts the editor for one dataset operator block. After the first render it looks up a mapper for
 * OperatorName and builds a render fragment that opens DatasetOperatorEditorWrapper, passing the
 * mapper's editor and operator types, the block being edited, environment details and the caller's
 * callbacks. Loading is true from initialization until that fragment has been built, and then a
 * re-render is requested. Failures while building or rendering the fragment are reported through
 * MessageService.
 */
using LicenseSpring;
using valdetor.Api.Client.Models;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Licensing;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Enums;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Super.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Reflection;

namespace valdetor.Studio.Shared.Pages.DerivedAttributes
{
    public partial class ValdetorDatasetBlockEditorView
    {
        /// <summary>
        /// Supplies the tenant name, user email, display name and role name that are read while the
        /// editor fragment is built.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public MessageService MessageService { get; set; } = default!;

        [Inject]
        public ValdetorViewFactory ValdetorViewFactory { get; set; } = default!;

        [Inject]
        public required NavigationManager Navigator { get; set; } = default!;

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; } = default!;

        /// <summary>
        /// Key used to look up the mapper; when it is null or empty, RenderEditorDialog builds
        /// nothing and ChildComponent stays unset.
        /// </summary>
        [Parameter]
        public string OperatorName { get; set; } = default!;

        /// <summary>
        /// OnAdd, OnUpdate, OnCancel, OnSetWidth and OnSetHeight are handed on to the wrapper, so
        /// its add, update, cancel and resize actions reach this component's parent.
        /// </summary>
        [Parameter]
        public EventCallback<EnrichmentBlock> OnAdd { get; set; }

        [Parameter]
        public EventCallback<EnrichmentBlock> OnUpdate { get; set; }

        [Parameter]
        public EventCallback OnCancel { get; set; }

        [Parameter]
        public EventCallback<string> OnSetWidth { get; set; }

        [Parameter]
        public EventCallback<string> OnSetHeight { get; set; }

        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public Guid ProjectId { get; set; }

        [Parameter]
        public ValdetorEnrichmentNotebook Notebook { get; set; } = default!;

        /// <summary>
        /// A null BlockToEdit makes the wrapper open in Add mode, and a non-null one makes it open
        /// in Edit mode.
        /// </summary>
        [Parameter]
        public EnrichmentBlock BlockToEdit { get; set; } = default!;

        [Parameter]
        public EnrichmentBlock? ParentBlock { get; set; }

        /// <summary>
        /// Passed to the wrapper as DisableTitleDescription.
        /// </summary>
        [Parameter]
        public bool ExternalView { get; set; } = false;

        [Parameter]
        public Guid TenantId { get; set; }

        [Parameter]
        public bool PastedBlock { get; set; } = false;

        [Parameter]
        public TblDataset Dataset { get; set; }

        /// <summary>
        /// Assigned once, inside RenderEditorDialog, after the first render has finished.
        /// </summary>
        public RenderFragment ChildComponent { get; set; }

        public Logger<ValdetorDatasetBlockEditorView> Log { get; set; }

        /// <summary>
        /// Starts true in OnInitialized and is cleared only after the editor fragment has been
        /// built.
        /// </summary>
        public bool Loading { get; private set; }

        #region Lifecycle Methods

        protected override void OnInitialized()
        {
            this.Loading = true;
        }

        /// <summary>
        /// Work is done only on the first render. The mapper is therefore resolved once, and later
        /// changes to OperatorName do not swap the editor.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                this.RenderEditorDialog();
                this.Loading = false;
                // ChildComponent was assigned after the render had completed, so an explicit
                // StateHasChanged is needed to show it; InvokeAsync runs it on the renderer's
                // dispatcher.
                await this.InvokeAsync(this.StateHasChanged);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called each time the fragment renders, so the values reflect the current state. A
        /// missing notebook, dataset or license yields null for the matching field, and
        /// product_name falls back to an empty string.
        /// </summary>
        private CoPilotEnvironmentInfo GetEnvironmentInfo()
        {
            var license = LicenseHelper.GetCurrentLicense();

            return new CoPilotEnvironmentInfo
            {
                tenant_name = this.ApplicationState.GetCurrentTenantName(),
                analysis_name = this.Notebook?.Name,
                user_email = this.ApplicationState.GetCurrentUserEmail(),
                user_name = this.ApplicationState.GetCurrentUserDisplayName(),
                license_email = license?.Owner().Email,
                dataset_name = this.Dataset?.DatasetName,
                source_url = Navigator.Uri,
                product_name = CyraNexStaticInfo.GetcyraNexModuleName() ?? "",
                product_version = CyraNexStaticInfo.ProductVersion
            };
        }

        private string GetDllVersion()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                var assemblyName = assembly.GetName();
                if (assemblyName?.Version is not null)
                {
                    return assemblyName.Version.ToString();
                }
            }
            catch
            {
                // ignore
            }
            
            return "N/A";
        }

        private void RenderEditorDialog()
        {
            try
            {
                if (!string.IsNullOrEmpty(OperatorName))
                {
                    // The mapper is resolved here, outside the fragment, and captured by the
                    // closure; its EditorType and OperatorType become the wrapper's editor and
                    // operator types.
                    var currentMapper = ValdetorViewFactory?.GetMapper(OperatorName, true);

                    // The body runs each time the fragment renders, so properties such as
                    // BlockToEdit and ParentBlock are read at render time rather than captured
                    // now.
                    ChildComponent = (builder) =>
                    {
                        try
                        {
                            // Sequence numbers 0 to 18 are fixed literals so that Blazor's diffing
                            // can match the attributes across renders.
                            builder.OpenComponent<DatasetOperatorEditorWrapper>(0);
                            builder.AddAttribute(1, nameof(DatasetOperatorEditorWrapper.EnvironmentInfo), this.GetEnvironmentInfo());
                            builder.AddAttribute(2, nameof(DatasetOperatorEditorWrapper.CaseView), this.CaseView);
                            builder.AddAttribute(3, nameof(DatasetOperatorEditorWrapper.DisableTitleDescription), ExternalView);
                            builder.AddAttribute(4, nameof(DatasetOperatorEditorWrapper.PastedBlock), PastedBlock);
                            builder.AddAttribute(5, nameof(DatasetOperatorEditorWrapper.ExistingBlock), this.BlockToEdit);
                            builder.AddAttribute(6, nameof(DatasetOperatorEditorWrapper.Notebook), this.Notebook);
                            builder.AddAttribute(7, nameof(DatasetOperatorEditorWrapper.UserRole), this.ApplicationState.GetCurrentRoleName());
                            builder.AddAttribute(8, nameof(DatasetOperatorEditorWrapper.ParentBlock), this.ParentBlock);
                            builder.AddAttribute(9, nameof(DatasetOperatorEditorWrapper.EditorType), currentMapper.EditorType);
                            builder.AddAttribute(10, nameof(DatasetOperatorEditorWrapper.OperatorType), currentMapper.OperatorType);
                            builder.AddAttribute(11, nameof(DatasetOperatorEditorWrapper.ProjectId), this.ProjectId);
                            builder.AddAttribute(12, nameof(DatasetOperatorEditorWrapper.OnAdd), EventCallback.Factory.Create<EnrichmentBlock>(this, this.OnAdd));
                            builder.AddAttribute(13, nameof(DatasetOperatorEditorWrapper.OnUpdate), EventCallback.Factory.Create<EnrichmentBlock>(this, this.OnUpdate));
                            builder.AddAttribute(14, nameof(DatasetOperatorEditorWrapper.OnCancel), EventCallback.Factory.Create(this, OnCancel));
                            builder.AddAttribute(15, nameof(DatasetOperatorEditorWrapper.OnSetWidth), EventCallback.Factory.Create<string>(this, this.OnSetWidth));
                            builder.AddAttribute(16, nameof(DatasetOperatorEditorWrapper.OnSetHeight), EventCallback.Factory.Create<string>(this, this.OnSetHeight));
                            builder.AddAttribute(17, nameof(DatasetOperatorEditorWrapper.TenantId), this.TenantId);
                            // For example, a null BlockToEdit gives ESettingsViewState.Add, and an
                            // existing block gives ESettingsViewState.Edit.
                            builder.AddAttribute(18, nameof(DatasetOperatorEditorWrapper.SettingsViewState), this.BlockToEdit == null ? ESettingsViewState.Add : ESettingsViewState.Edit);
                            builder.CloseComponent();
                        }
                        catch (Exception ex)
                        {
                            // Logging happens only when Log has been set; the error is shown to
                            // the user either way.
                            Log?.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                            MessageService?.ShowError(ex);
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                // Catches failures in the mapper lookup, which happen before any fragment has been
                // assigned.
                MessageService?.ShowError(ex);
            }
        }

        #endregion
    }
}
