/*
 * Builds a Blazor wizard step that lets the user record process metadata for one dataset: process
 * type, industry, display name, description, notes and LLM instructions. The metadata is stored as
 * an OperatorSetProcessMetadata block inside an enrichment notebook. On first render it loads the
 * dataset's event log to collect activity and attribute names. It then looks for an existing
 * metadata block, first in the "Engine Controlled" notebook and then in a "Process Information"
 * notebook. Values come from typing or from an optional agent whose JSON reply fills the form.
 * SaveAsync writes or updates the block, hands the notebook to ApplicationState and raises
 * OnSaved, while DisableFeature removes the blocks and resets the form.
 */
using System ;
using System.Collections.Generic ;
using System.Linq ;
using System.Text.Json ;
using System.Threading.Tasks ;
using Microsoft.AspNetCore.Components ;
using Microsoft.AspNetCore.Components.Rendering ;
using Microsoft.AspNetCore.Components.Web ;
using Microsoft.Extensions.Logging ;
using Microsoft.Extensions.Localization ;
using valdetor.Engine.EnrichmentAPI ;
using valdetor.Engine.Enrichment.Operators.Misc ;
using valdetor.Engine.Model.Super ;
using valdetor.Shared.Services ;
using valdetor.Studio.Shared.Resources ;
using valdetor.Studio.Shared.Services ;
using valdetor.Super.Components.Dialog ;
using valdetor.Super.Components.Status ;
using valdetor.SemanticKernel.Enrichment.DatasetWizardAgent ;
using valdetor.Studio.TenantCache ;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps
{
    /// <summary>
    /// Process Information step.
    /// Sets process metadata for the dataset including processType, industry, displayName, and description.
    /// </summary>
    public class ProcessInformationStep : ComponentBase, IWizardStep
    {
        #region Injected Services

        /// <summary>
        /// Filled by Blazor injection before any lifecycle method runs. MessageService shows the
        /// user-facing errors from enabling and saving, and L supplies every localized label in
        /// BuildRenderTree.
        /// </summary>
        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required ILogger<ProcessInformationStep> Logger { get; set; }
        [Inject] public required DatasetService DatasetService { get; set; }
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        #endregion

        #region Parameters

        /// <summary>
        /// Receives the notebook through SaveDatasetNotebook after each successful save and after a
        /// disable that found a notebook.
        /// </summary>
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }
        /// <summary>
        /// Searched by notebook name in LoadExistingConfiguration, DisableFeature and SaveAsync. On
        /// the first save a new "Engine Controlled" notebook is added to it if none exists.
        /// </summary>
        [Parameter] public required ValdetorEnrichment Enrichment { get; set; }
        /// <summary>
        /// Guid.Empty makes LoadDataAsync stop with the "No dataset selected." error, which
        /// switches the whole step to the error panel.
        /// </summary>
        [Parameter] public Guid DatasetId { get; set; }
        /// <summary>
        /// Supplies the text of the introduction panel. When it is null, the explanation paragraph
        /// and the reason list render empty.
        /// </summary>
        [Parameter] public WizardStepInfo? StepInfo { get; set; }
        /// <summary>
        /// Raised after every successful SaveAsync and after DisableFeature, so the host can
        /// refresh its own view of the step.
        /// </summary>
        [Parameter] public EventCallback OnSaved { get; set; }
        [Parameter] public valdetor.SemanticKernel.Enrichment.DatasetWizardAgent.DatasetWizardAgent?
            Agent
        {
            // Needed together with AgentPrompt; IsAgentAvailable is false when either is missing.
            get ;
            set ;
        }

        /// <summary>
        /// Passed unchanged to ExecuteStepAsync. A null or empty prompt turns off AI suggestions
        /// and makes AutoConfigureWithAiAsync report NotSupported.
        /// </summary>
        [Parameter] public string?AgentPrompt { get ; set ; }
        /// <summary>
        /// When true, BuildRenderTree leaves the disable button out of the form header, so the step
        /// can only be turned off by the host.
        /// </summary>
        [Parameter] public bool HideDisableButton { get ; set ; } = false ;
        /// <summary>
        /// When true, enabling the step does not save right away; the host is expected to call
        /// SaveAsync itself.
        /// </summary>
        [Parameter] public bool ExternalSaveControl { get ; set ; } = false ;

        #endregion

        #region State

        /// <summary>
        /// Starts true so the first render shows the spinner. OnAfterRenderAsync clears it once
        /// loading has finished, whether or not it succeeded.
        /// </summary>
        private bool Loading { get ; set ; } = true ;
        /// <summary>
        /// While true, BuildRenderTree lays an overlay over the form and hides the
        /// missing-display-name warning.
        /// </summary>
        private bool IsLoadingAiSuggestion { get ; set ; } = false ;
        /// <summary>
        /// Filled from the agent's "reasoning" field or restored from the saved block's
        /// Description. SaveAsync writes it back into that Description, so it survives reloads.
        /// </summary>
        private string ? AiReasoning { get ; set ; }
        /// <summary>
        /// Rebuilt on each AI run from the reply's "sources" array. Only entries with a non-empty
        /// title are kept.
        /// </summary>
        private List<SourceAttribution> AiSources { get ; set ; } = new List<SourceAttribution>();
        private string ? AiStatusMessage { get ; set ; }
        /// <summary>
        /// Together with AiCallCompleted this picks the status panel's look. Completed and failed
        /// gives amber styling with no badges, sources or reasoning; completed and not failed gives
        /// purple styling with all of them.
        /// </summary>
        private bool AiCallFailed { get ; set ; } = false ;
        private bool AiCallCompleted { get ; set ; } = false ;
        /// <summary>
        /// Set only from a failed agent result. It is shown as a tooltip when AiCallFailed is true.
        /// </summary>
        private string ? AiTechnicalDetails { get ; set ; }

        /// <summary>
        /// Both the agent instance and a non-empty prompt are required; LoadAiSuggestionsAsync and
        /// AutoConfigureWithAiAsync check this before calling the agent.
        /// </summary>
        private bool IsAgentAvailable => Agent != null && ! string . IsNullOrEmpty ( AgentPrompt ) ;

        /// <summary>
        /// Chooses between the introduction panel and the form. SaveAsync refuses to write anything
        /// while it is false.
        /// </summary>
        public bool IsEnabled { get ; set ; }
        /// <summary>
        /// True once a metadata block has been loaded or saved, and false again after
        /// DisableFeature. AutoConfigureWithAiAsync returns early when it is set.
        /// </summary>
        public bool IsConfigured { get ; private set ; }

        // Error state - when dataset loading fails
        private bool HasLoadError { get ; set ; } = false ;
        /// <summary>
        /// Shown in the error panel. When it is null, the localized "unexpected error" text is
        /// shown instead.
        /// </summary>
        private string ? LoadErrorMessage { get ; set ; }

        // Event log for extracting activities
        private SuperLog? EventLog { get ; set ; }

        // Form data
        private string ProcessType { get ; set ; } = string . Empty ;
        /// <summary>
        /// Stored as null by SaveAsync when empty or whitespace; ProcessType, DisplayName,
        /// Description and Notes are stored as they are.
        /// </summary>
        private string Industry { get ; set ; } = string . Empty ;
        /// <summary>
        /// The only required field. HasValidData and the amber warning both test it with
        /// IsNullOrWhiteSpace.
        /// </summary>
        private string DisplayName { get ; set ; } = string . Empty ;
        private string Description { get ; set ; } = string . Empty ;
        private string Notes { get ; set ; } = string . Empty ;
        /// <summary>
        /// Like Industry, stored as null when blank. It is edited only from the advanced settings
        /// section.
        /// </summary>
        private string LlmInstructions { get ; set ; } = string . Empty ;

        // Extracted activities and attributes
        private List<string> Activities { get ; set ; } = new List<string>();
        /// <summary>
        /// Event-table column names in table order, without the internal prefixes. Only their count
        /// is shown, in the data summary line.
        /// </summary>
        private List<string> Attributes { get ; set ; } = new List<string>();

        // UI state
        private bool ShowAdvancedSettings { get ; set ; } = false ;

        // Track if this is a new configuration
        private bool IsNew { get ; set ; } = true ;

        // Store existing notebook and block for proper save/update
        private ValdetorEnrichmentNotebook? ExistingNotebook { get ; set ; }
        /// <summary>
        /// The block that later saves update in place. When it is null and IsNew is false,
        /// SaveAsync appends a fresh block to ExistingNotebook.
        /// </summary>
        private EnrichmentBlock? ExistingBlock { get ; set ; }

        /// <summary>
        /// Validation: At minimum, DisplayName must be provided
        /// </summary>
        public bool HasValidData => ! string . IsNullOrWhiteSpace ( DisplayName ) ;

        /// <summary>
        /// Set by every field handler, by enabling and by auto-configuration. Cleared by a
        /// successful save and by disabling. Values filled by the agent do not set it.
        /// </summary>
        public bool HasChanges { get ; private set ; } = false ;

        #endregion

        #region Lifecycle

        /// <summary>
        /// Loading happens after the first render rather than in OnInitialized, so the spinner is
        /// already on screen while the event log loads.
        /// </summary>
        protected override async Task OnAfterRenderAsync ( bool firstRender )
        {
            // Later renders skip this, so the log and configuration are read only once per
            // component instance.
            if ( firstRender )
            {
                try
                {
                    // Always load data first to extract activities
                    await LoadDataAsync ( ) ;

                    // Runs even when LoadDataAsync has set HasLoadError, because that method
                    // catches its own errors. The error panel still wins in BuildRenderTree, since
                    // it is checked before IsEnabled.
                    LoadExistingConfiguration ( ) ;
                }
                catch ( Exception ex )
                {
                    Logger . LogError ( ex , "Error initializing Process Information step" ) ;
                    HasLoadError = true ;
                    // Feeds the same error panel as the failures inside LoadDataAsync.
                    LoadErrorMessage = "Failed to initialize: " + ex . Message ;
                }
                finally
                {
                    Loading = false ;
                    // A change made in OnAfterRenderAsync does not trigger a render by itself, so
                    // the spinner would stay without this explicit refresh.
                    await InvokeAsync ( StateHasChanged ) ;
                }
            }
        }

        #endregion

        #region Enable/Disable

        /// <summary>
        /// Bound to the introduction panel's button. Setting IsEnabled switches the next render to
        /// the form. The immediate save stores whatever the fields hold, even an empty display
        /// name, since SaveAsync does not check HasValidData.
        /// </summary>
        private async Task EnableFeatureAsync ( )
        {
            try
            {
                IsEnabled = true ;
                HasChanges = true ;

                if ( ! ExternalSaveControl )
                {
                    await SaveAsync ( ) ;
                }
            }
            catch ( Exception ex )
            {
                Logger . LogError ( ex , "Error enabling Process Information feature" ) ;
                MessageService . ShowError ( "Error enabling feature: " + ex . Message ) ;
            }
        }

        /// <summary>
        /// Controls whether the confirmation dialog is rendered at the end of BuildRenderTree.
        /// </summary>
        private bool ShowDisableDialog { get ; set ; }

        /// <summary>
        /// Only opens the dialog; the actual work happens in DisableFeature when the user confirms.
        /// </summary>
        private void ShowDisableConfirmation ()
        {
            ShowDisableDialog = true ;
        }

        /// <summary>
        /// Called from the dialog's confirm callback. The metadata blocks are removed from the
        /// notebook, which is then saved, but the notebook itself is kept.
        /// </summary>
        private async Task DisableFeature ()
        {
            try
            {
                IsEnabled = false;
                IsConfigured = false;
                HasChanges = false;

                // If we have an existing notebook with the metadata, clear out the metadata
                var notebook = ExistingNotebook ?? Enrichment . FindNotebook ( "Engine Controlled" );
                // With no notebook there is nothing to remove or save, and only the in-memory
                // state below is reset.
                if ( notebook != null )
                {
                    // Remove all OperatorSetProcessMetadata blocks from any notebook
                    ClearProcessMetadataBlocks ( notebook );
                    // Saved so the removal of the blocks is stored and not only held in memory.
                    ApplicationState . SaveDatasetNotebook ( notebook );
                }

                // Dropping the block reference and setting IsNew means the next SaveAsync goes
                // through the "Engine Controlled" lookup again instead of writing into the removed
                // block. ExistingNotebook is kept but not used on that path.
                ExistingBlock   = null;
                IsNew           = true;
                ProcessType     = string . Empty;
                Industry        = string . Empty;
                DisplayName     = string . Empty;
                Description     = string . Empty;
                Notes           = string . Empty;
                LlmInstructions = string . Empty;

                // Clear AI state so it can be re-run
                AiReasoning            = null;
                // Resetting these hides the AI status panel and the field badges until another AI
                // run completes.
                AiCallCompleted        = false;
                AiCallFailed           = false;
                AiStatusMessage        = null;
                AiSources . Clear ( );

                // The host is notified on disable as well, so it can react to the step being
                // turned off.
                await OnSaved . InvokeAsync ( );
            }
            catch ( Exception ex )
            {
                Logger . LogError ( ex , "Error disabling Process Information feature" ) ;
            }
            finally
            {
                // Runs even if clearing or saving failed, so the dialog never stays open after a
                // confirm click.
                ShowDisableDialog = false ;
                await InvokeAsync ( StateHasChanged ) ;
            }
        }

        #endregion

        #region Data Loading

        /// <summary>
        /// Loads the event log and extracts activities and attributes.
        /// </summary>
        private async Task LoadDataAsync ()
        {
            // Every failure path sets HasLoadError and a message and returns without throwing.
            // Activities and Attributes then keep their previous values, which are empty lists on
            // first load.
            try
            {
                // An unset dataset id is caught before the service lookup.
                if ( DatasetId == Guid . Empty )
                {
                    Logger . LogWarning ( "DatasetId is empty, cannot load Process Information data" ) ;
                    HasLoadError = true ;
                    LoadErrorMessage = "No dataset selected." ;
                    return ;
                }

                // A null result means no dataset with this id is known to the service.
                var dataset = DatasetService . GetDataset ( DatasetId ) ;
                if ( dataset == null)
                {
                    Logger . LogWarning ( "Dataset not found: {DatasetId}", DatasetId ) ;
                    HasLoadError = true;
                    LoadErrorMessage = "Dataset not found.";
                    return ;
                }

                // The shared log is used both for the activity scan below and for the null check
                // that follows.
                EventLog = await ValdetorCache . GetOrLoadLogAsync ( dataset ) ;
                if ( EventLog == null)
                {
                    Logger . LogWarning ( "Failed to load event log for dataset: {DatasetId}", DatasetId ) ;
                    HasLoadError = true;
                    LoadErrorMessage = "Failed to load event log.";
                    return ;
                }

                // Both lists are replaced completely rather than merged with earlier values.
                Activities = ExtractActivities ( EventLog ) ;
                Attributes = ExtractAttributes ( EventLog ) ;

                Logger . LogInformation ( "Loaded Process Information data: {ActivityCount} activities, {AttributeCount} attributes",
                    Activities . Count, Attributes . Count ) ;
            }
            catch ( Exception ex )
            {
                Logger . LogError ( ex , "Error loading process information data for dataset: {DatasetId}", DatasetId ) ;
                HasLoadError = true ;
                LoadErrorMessage = "Error loading data: " + ex . Message ;
            }
        }

        /// <summary>
        /// Extracts all unique activity names from the event log.
        /// </summary>
        private static List<string> ExtractActivities ( SuperLog log )
        {
            // The set removes repeated activity names across all cases. For example, events named
            // "B", "A", "B" give the result ["A", "B"] after the ordering below.
            var activities = new HashSet<string>();

            // A log without a case view, or cases without events, simply contributes no activities
            // instead of failing.
            if ( log . CaseView?.Rows != null)
            {
                foreach ( var caseRow in log . CaseView . Rows )
                {
                    if ( caseRow . Events != null)
                    {
                        foreach ( var eventRow in caseRow . Events )
                        {
                            var activityValue = eventRow . Activity;
                            // Null and empty activity names are skipped, so they never show up in
                            // the count.
                            if ( ! string . IsNullOrEmpty ( activityValue ) )
                            {
                                activities . Add ( activityValue ) ;
                            }
                        }
                    }
                }
            }

            // Sorted with the default string comparer, so the list order does not depend on the
            // order of cases in the log.
            return activities . OrderBy ( a => a ) . ToList ();
        }

        /// <summary>
        /// Extracts all attribute/column names from the event log.
        /// </summary>
        private static List<string> ExtractAttributes ( SuperLog log )
        {
            // Keeps the table's column order and does not remove duplicates, unlike
            // ExtractActivities.
            var attributes = new List<string>();

            // Get columns from the event table
            if ( log . EventTable?.ColumnList != null)
            {
                foreach ( var column in log . EventTable . ColumnList )
                {
                    // Skip internal/calculated columns
                    if ( ! column . ColumnName . StartsWith ( "~calc~" ) &&
                         ! column . ColumnName . StartsWith ( "~internal~" ) &&
                         ! column . ColumnName . StartsWith ( "Internal" ) )
                    {
                        // The prefix checks are case-sensitive. For example, columns ["Case",
                        // "~calc~Dur", "InternalFlag", "Cost"] give ["Case", "Cost"], while a
                        // column named "internalFlag" would be kept.
                        attributes . Add ( column . ColumnName ) ;
                    }
                }
            }

            // Returns an empty list when the event table or its column list is null.
            return attributes ;
        }

        #endregion

        #region AI Suggestions

        /// <summary>
        /// Loads AI-suggested process information based on activities and attributes.
        /// </summary>
        private async Task LoadAiSuggestionsAsync ()
        {
            // Clear previous state
            AiStatusMessage = null;
            // The old result is cleared before the guards, so a skipped run still replaces an
            // earlier status with the new skip message.
            AiCallFailed = false;
            AiCallCompleted = false;
            AiReasoning = null;
            AiSources . Clear ( ) ;

            // Check if Agent is available
            if ( ! IsAgentAvailable )
            {
                Logger . LogDebug ( "Skipping AI suggestions: Agent not available" ) ;
                // AiCallFailed stays false on this path, so the panel uses the non-failed styling
                // and heading, with this message underneath.
                AiStatusMessage = "AI features are not available. Enter process information manually." ;
                AiCallCompleted = true ;
                return ;
            }

            // Check if we have activities to analyze
            if ( ! Activities . Any ( ) )
            {
                // Without activities the agent is not called at all; AutoConfigureWithAiAsync
                // still goes on to save whatever the fields hold.
                Logger . LogDebug ( "Skipping AI suggestions: No activities available" ) ;
                AiStatusMessage = "No activities available to analyze." ;
                AiCallCompleted = true ;
                return ;
            }

            try
            {
                // The flag and the explicit render make the overlay appear before the agent call
                // starts awaiting.
                IsLoadingAiSuggestion = true;
                await InvokeAsync(StateHasChanged);

                // Execute the agent with the step-specific prompt (includes activities and attributes)

                var agentResult = await Agent ! . ExecuteStepAsync ( AgentPrompt ! ) ;

                // A failed agent call leaves all form fields untouched, so earlier or manual
                // values survive.
                if ( ! agentResult . Success )
                {
                    Logger . LogWarning ("AI suggestion call failed for process information: {Error} | Technical: {TechnicalDetails}" ,
                        agentResult . ErrorMessage , agentResult . TechnicalDetails ?? "(none)" ) ;
                    // The agent's own error text is preferred over the generic fallback when it
                    // provides one.
                    AiStatusMessage = agentResult . ErrorMessage ?? "AI analysis failed. Please enter process information manually." ;
                    AiTechnicalDetails = agentResult . TechnicalDetails ;
                    AiCallFailed = true ;
                    AiCallCompleted = true ;
                    return ;
                }

                // Parse JSON response

                var jsonDoc = JsonDocument . Parse (agentResult . JsonResponse) ;
                // Invalid JSON makes Parse throw a JsonException, which is handled below with its
                // own message. A property of the wrong JSON kind makes GetString or GetBoolean
                // throw InvalidOperationException, which lands in the general catch.
                var root = jsonDoc . RootElement ;

                // Check if AI returned success=false (couldn't identify as process mining)
                if ( root . TryGetProperty ( "success" , out var successProp ) && ! successProp . GetBoolean ( ) )
                {
                    // A "success" property that is false counts as a failed analysis; if the
                    // property is missing, the reply is treated as successful.
                    var failReason = root . TryGetProperty("reason", out var reason)
                        ? reason . GetString()
                        : "AI could not determine the process type.";
                    Logger . LogInformation ( "AI returned success=false: {Reason}", failReason );
                    // A "reason" that is JSON null gives a null string here, which falls back to
                    // the second message.
                    AiStatusMessage = failReason ?? "AI analysis completed but could not identify the process type.";
                    AiCallFailed = true ;
                    AiCallCompleted = true ;

                    // Still populate display name and description hints if provided
                    if ( root . TryGetProperty ( "suggestedDisplayName" , out var dnHint ) )
                    {
                        // Only the display name and description hints are applied on this path;
                        // ProcessType and Industry keep their earlier values.
                        DisplayName = dnHint . GetString ( ) ?? string.Empty ;
                    }
                    if ( root . TryGetProperty ( "suggestedDescription" , out var descHint ) )
                    {
                        Description = descHint . GetString ( ) ?? string.Empty ;
                    }
                    return ;
                }

                // A missing property or a JSON null gives an empty string. The assignment happens
                // either way, so values typed earlier are overwritten.
                ProcessType = root . TryGetProperty ( "processType" , out var pt ) ? pt . GetString ( ) ?? string . Empty : string . Empty ;
                Industry = root . TryGetProperty ( "industry" , out var ind ) ? ind . GetString ( ) ?? string . Empty : string . Empty ;

                // Display name and description are suggested
                DisplayName = root . TryGetProperty ( "suggestedDisplayName" , out var dn ) ? dn . GetString ( ) ?? string . Empty : string . Empty ;
                Description = root . TryGetProperty ( "suggestedDescription" , out var desc ) ? desc . GetString ( ) ?? string . Empty : string . Empty ;

                // This reasoning is saved as the block's Description. LoadExistingConfiguration
                // reads it back to restore the AI panel.
                AiReasoning = root . TryGetProperty ( "reasoning" , out var reasoning ) ? reasoning . GetString ( ) : null ;

                // Parse sources
                AiSources . Clear ( ) ;
                // A "sources" value that is not an array is ignored and leaves the list empty.
                if ( root . TryGetProperty ( "sources" , out var sourcesArray ) &&
                     sourcesArray . ValueKind == JsonValueKind . Array )
                {
                    foreach ( var sourceElement in sourcesArray . EnumerateArray ( ) )
                    {
                        var title = sourceElement . TryGetProperty ( "title" , out var titleProp ) ? titleProp . GetString ( ) : null ;
                        // Entries without a title are dropped. For example, [{"title":"A"},
                        // {"url":"x"}] yields one source titled "A" with null URL and category.
                        if ( ! string . IsNullOrEmpty ( title ) )
                        {
                            AiSources . Add ( new SourceAttribution
                            {
                                Title = title ,
                                Url = sourceElement . TryGetProperty ( "url" , out var urlProp ) ? urlProp . GetString ( ) : null ,
                                Category = sourceElement . TryGetProperty ( "category" , out var catProp ) ? catProp . GetString ( ) : null
                            } ) ;
                        }
                    }
                }
                Logger . LogDebug ( "Parsed {SourceCount} AI sources from response" , AiSources . Count ) ;

                Logger.LogInformation("AI suggested: ProcessType={ProcessType}, Industry={Industry}, DisplayName={DisplayName}",
                    ProcessType, Industry, DisplayName);
                // Built from the parsed values as they are; either one may be an empty string at
                // this point.
                AiStatusMessage = $"AI identified this as a {ProcessType} process in the {Industry} industry.";
                AiCallCompleted = true;
            }
            catch ( JsonException jsonEx )
            {
                // Listed before the general catch because JsonException would otherwise be caught
                // there.
                Logger . LogError ( jsonEx , "Error parsing AI JSON response for process information" ) ;
                AiStatusMessage = "AI returned an invalid response. Please enter information manually.";
                AiCallFailed = true;
                AiCallCompleted = true;
            }
            catch ( Exception ex )
            {
                Logger . LogError ( ex , "Error loading AI suggestions for process information" ) ;
                // The exception text goes straight into the status panel.
                AiStatusMessage = $"AI analysis failed: {ex.Message}";
                AiCallFailed = true;
                AiCallCompleted = true;
            }
            finally
            {
                // Runs on every path after the try began, including the early return on agent
                // failure, so the overlay is always removed.
                IsLoadingAiSuggestion = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        #endregion

        #region Load Existing Configuration

        private void LoadExistingConfiguration ()
        {
            try
            {
                // The check makes a missing enrichment mean "nothing configured" instead of an
                // exception.
                if ( Enrichment == null )
                {
                    Logger . LogDebug ( "Enrichment is null, skipping existing configuration load" ) ;
                    return ;
                }

                // Check for "Engine Controlled" notebook first
                var engineNotebook = Enrichment . FindNotebook ( "Engine Controlled" ) ;

                // Only the first metadata block in the notebook is read; any further ones are
                // ignored here. SaveAsync removes them when it writes into this notebook as a new
                // configuration.
                if ( engineNotebook != null )
                {
                    var block = engineNotebook . Blocks?.FirstOrDefault ( b => b . Operator is OperatorSetProcessMetadata ) ;
                    var operatorToLoad = block?.Operator as OperatorSetProcessMetadata;

                    if ( operatorToLoad != null)
                    {
                        // Keeping both references lets SaveAsync update this exact block on a
                        // later save.
                        ExistingNotebook = engineNotebook;
                        ExistingBlock = block;
                        IsNew = false;
                        IsEnabled = true;
                        IsConfigured = true;

                        // The operator's ProcessName field holds what the form calls ProcessType;
                        // null fields become empty strings.
                        ProcessType = operatorToLoad . ProcessName ?? string . Empty ;
                        Industry = operatorToLoad . Industry ?? string . Empty ;
                        DisplayName = operatorToLoad . ProcessDisplayName ?? string . Empty ;
                        Description = operatorToLoad . Description ?? string . Empty ;
                        Notes = operatorToLoad . Notes ?? string . Empty ;
                        LlmInstructions = operatorToLoad . LlmInstructionsText ?? string . Empty ;

                        // Restore AI state if metadata was AI-detected
                        if ( ! string . IsNullOrEmpty ( block?.Description ) )
                        {
                            // A non-empty block description is taken as stored AI reasoning, which
                            // brings back the success panel and the field badges. For example, a
                            // saved ProcessType "Procurement" with an empty Industry gives "AI has
                            // pre-configured this step."
                            AiReasoning = block . Description;
                            AiCallCompleted = true;
                            AiCallFailed = false;
                            AiStatusMessage = ! string . IsNullOrEmpty ( ProcessType ) && ! string . IsNullOrEmpty ( Industry )
                                ? $"AI identified this as a {ProcessType} process in the {Industry} industry."
                                : "AI has pre-configured this step.";
                        }

                        Logger . LogDebug ( "Loaded Process Information from Engine Controlled notebook (AI-detected: {AiDetected})", AiCallCompleted ) ;
                        // Returning here means the legacy notebook is not read when the "Engine
                        // Controlled" notebook has a metadata block.
                        return ;
                    }
                }

                // Fallback: Check for legacy "Process Information" notebook (for backward compatibility)
                var legacyNotebook = Enrichment . FindNotebook ( "Process Information" ) ;

                if ( legacyNotebook != null)
                {
                    // The legacy notebook is adopted even when it holds no metadata block. Later
                    // saves then write into this notebook, adding a block there if needed, not
                    // into "Engine Controlled". The step is enabled only while a metadata block is
                    // there, since DisableFeature removes them and leaves the notebook.
                    ExistingNotebook = legacyNotebook;
                    IsNew = false;
                    // The comparison with true turns a null Blocks collection into false instead
                    // of null.
                    IsEnabled = IsConfigured = legacyNotebook . Blocks?.Any ( b => b . Operator is OperatorSetProcessMetadata ) == true ;

                    var block = legacyNotebook . Blocks?.FirstOrDefault ( b => b . Operator is OperatorSetProcessMetadata ) ;
                    var operatorToLoad = block?.Operator as OperatorSetProcessMetadata;

                    if ( operatorToLoad != null)
                    {
                        // When no metadata block exists, ExistingBlock keeps its earlier value,
                        // which is null on first load, so SaveAsync appends a new block to the
                        // legacy notebook.
                        ExistingBlock = block;
                        ProcessType = operatorToLoad . ProcessName ?? string . Empty ;
                        Industry = operatorToLoad . Industry ?? string . Empty ;
                        DisplayName = operatorToLoad . ProcessDisplayName ?? string . Empty ;
                        Description = operatorToLoad . Description ?? string . Empty ;
                        Notes = operatorToLoad . Notes ?? string . Empty ;
                        LlmInstructions = operatorToLoad . LlmInstructionsText ?? string . Empty ;

                        // Restore AI state if metadata was AI-detected
                        if ( ! string . IsNullOrEmpty ( block?.Description ) )
                        {
                            // Same restoration as in the "Engine Controlled" case, using the
                            // legacy block's description.
                            AiReasoning = block . Description;
                            AiCallCompleted = true;
                            AiCallFailed = false;
                            AiStatusMessage = ! string . IsNullOrEmpty ( ProcessType ) && ! string . IsNullOrEmpty ( Industry )
                                ? $"AI identified this as a {ProcessType} process in the {Industry} industry."
                                : "AI has pre-configured this step.";
                        }
                    }

                    Logger . LogDebug ( "Loaded Process Information from legacy notebook (will migrate on save, AI-detected: {AiDetected})", AiCallCompleted ) ;
                }
            }
            catch ( Exception ex )
            {
                // Errors are only logged, so fields that were set before the failure stay as they
                // were and the step renders normally.
                Logger . LogError ( ex , "Error loading existing Process Information configuration" ) ;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Each field handler turns a null value into an empty string and sets HasChanges. Inputs
        /// use onchange, so they run when the edit is committed and not on every keystroke.
        /// </summary>
        private void OnProcessTypeChanged ( ChangeEventArgs e )
        {
            ProcessType = e . Value?.ToString ( ) ?? string . Empty ;
            HasChanges = true ;
        }

        private void OnIndustryChanged ( ChangeEventArgs e )
        {
            Industry = e . Value?.ToString ( ) ?? string . Empty ;
            HasChanges = true ;
        }

        private void OnDisplayNameChanged ( ChangeEventArgs e )
        {
            DisplayName = e . Value?.ToString ( ) ?? string . Empty ;
            HasChanges = true ;
        }

        private void OnDescriptionChanged ( ChangeEventArgs e )
        {
            Description = e . Value?.ToString ( ) ?? string . Empty ;
            HasChanges = true ;
        }

        private void OnNotesChanged ( ChangeEventArgs e )
        {
            Notes = e . Value?.ToString ( ) ?? string . Empty ;
            HasChanges = true ;
        }

        private void OnLlmInstructionsChanged ( ChangeEventArgs e )
        {
            LlmInstructions = e . Value?.ToString ( ) ?? string . Empty ;
            HasChanges = true ;
        }

        /// <summary>
        /// Changes only the UI; values in the hidden fields stay and are still saved.
        /// </summary>
        private void ToggleAdvancedSettings ()
        {
            ShowAdvancedSettings = ! ShowAdvancedSettings ;
        }

        #endregion

        #region Save

        /// <summary>
        /// Returns true only after the notebook was saved and OnSaved raised. It returns false when
        /// the step is disabled, when an update finds no notebook, or on any exception, which is
        /// also shown to the user.
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            try
            {
                // A disabled step writes nothing and returns false without any message.
                if ( ! IsEnabled )
                {
                    return false ;
                }

                // Create the operator with all metadata values
                var operatorSetProcessMetadata = new OperatorSetProcessMetadata
                {
                    ProcessName = ProcessType,
                    ProcessDisplayName = DisplayName,
                    Industry = ! string . IsNullOrWhiteSpace ( Industry ) ? Industry : null ,
                    Description = Description,
                    Notes = Notes,
                    LlmInstructionsText = ! string . IsNullOrWhiteSpace ( LlmInstructions ) ? LlmInstructions : null
                } ;

                // Set on both branches below before it is saved.
                ValdetorEnrichmentNotebook notebook ;

                // A new configuration always goes into the "Engine Controlled" notebook, creating
                // it if needed, whatever ExistingNotebook points to.
                if ( IsNew )
                {
                    // Get or create the Engine Controlled notebook
                    notebook = Enrichment . FindNotebook ( "Engine Controlled" ) ;
                    if ( notebook == null)
                    {
                        // A notebook is created only when none with this name exists.
                        notebook = new ValdetorEnrichmentNotebook
                        {
                            EnrichmentNotebookId = Guid . NewGuid ( ) ,
                            Name = "Engine Controlled" ,
                            NotebookType = 1 ,
                            NotebookOrder = 50 ,
                            Enrichment = Enrichment ,
                            EngineGenerated = false ,
                            DateCreated = DateTime . Now
                        } ;
                        // The notebook is registered with the enrichment before it gets its block,
                        // so it is found by name on the next lookup.
                        Enrichment . AddNotebook ( notebook ) ;
                    }

                    // Remove any existing OperatorSetProcessMetadata blocks before adding new one
                    ClearProcessMetadataBlocks ( notebook ) ;

                    // The new block carries the AI reasoning as its description, which is null
                    // when no AI run succeeded.
                    var block = new EnrichmentBlock ( operatorSetProcessMetadata )
                    {
                        Title = "Process Metadata" ,
                        Description = AiReasoning ,  // Store AI reasoning if present
                        DateCreated = DateTime.UtcNow
                    } ;
                    // Appended after clearing, so the notebook holds exactly one metadata block
                    // afterwards.
                    notebook.AddLast ( block ) ;

                    // Remembering the notebook and block and clearing IsNew makes the next save
                    // update this block instead of adding another.
                    ExistingNotebook = notebook;
                    ExistingBlock = block;
                    IsNew = false;
                }
                else
                {
                    // Update existing notebook and block
                    if ( ExistingNotebook == null)
                    {
                        // Reached only when IsNew is false without a notebook. The user sees an
                        // error and nothing is saved.
                        Logger . LogError ( "Cannot update Process Information: ExistingNotebook is null" ) ;
                        MessageService . ShowError ( "Cannot save: Existing configuration not found" ) ;
                        return false ;
                    }

                    notebook = ExistingNotebook;

                    // Updating in place keeps the block's position and creation date; only the
                    // operator object and title are replaced.
                    if ( ExistingBlock != null)
                    {
                        // Update the block's operator
                        ExistingBlock . Operator = operatorSetProcessMetadata;
                        ExistingBlock . Title = "Process Metadata";

                        // Update block description with AI reasoning if present
                        if ( ! string . IsNullOrEmpty ( AiReasoning ) )
                        {
                            // An empty AiReasoning keeps the existing description, so a manual
                            // edit does not erase reasoning from an earlier AI run.
                            ExistingBlock . Description = AiReasoning;
                        }
                    }
                    else
                    {
                        // Add new block to existing notebook
                        var block = new EnrichmentBlock ( operatorSetProcessMetadata )
                        {
                            Title = "Process Metadata" ,
                            Description = AiReasoning ,  // Store AI reasoning if present
                            DateCreated = DateTime.UtcNow
                        } ;
                        // Covers a legacy notebook that had no metadata block; the new block goes
                        // into that notebook and not into "Engine Controlled".
                        notebook.AddLast ( block ) ;
                        ExistingBlock = block;
                    }
                }

                // Reached on every path through the branches above, so new and updated notebooks
                // are saved the same way.
                ApplicationState . SaveDatasetNotebook ( notebook ) ;

                IsConfigured = true ;
                // Cleared only after the save call returned, so a failure leaves HasChanges set.
                HasChanges = false ;

                // Raised after the state flags are updated, so a host that reads IsConfigured or
                // HasChanges in its handler sees the saved state.
                await OnSaved . InvokeAsync ( ) ;

                Logger . LogInformation ( "Process Information saved: ProcessType={ProcessType}, Industry={Industry}, DisplayName={DisplayName}" ,
                    ProcessType, Industry, DisplayName ) ;
                return true ;
            }
            catch ( Exception ex )
            {
                // Any failure is both logged and shown, and the method reports false.
                Logger . LogError ( ex , "Error saving Process Information" ) ;
                MessageService . ShowError ( "Error saving: " + ex . Message ) ;
                return false ;
            }
        }

        /// <summary>
        /// Removes all OperatorSetProcessMetadata blocks from the specified notebook.
        /// </summary>
        private static void ClearProcessMetadataBlocks ( ValdetorEnrichmentNotebook notebook )
        {
            // A notebook without a block collection has nothing to remove.
            if ( notebook . Blocks == null)
            {
                return ;
            }

            // The matches are copied first so that the removal loop does not change the collection
            // the query is still reading.
            var blocksToRemove = notebook . Blocks . Where ( b => b . Operator is OperatorSetProcessMetadata ) . ToList ( ) ;
            foreach ( var block in blocksToRemove )
            {
                notebook . Blocks . Remove ( block ) ;
            }
        }

        #endregion

        #region AutoConfigureWithAiAsync

        /// <summary>
        /// Auto-configure this step using AI suggestions.
        /// Loads activities, gets AI suggestions for process type, industry, display name, and description, then enables and saves.
        /// </summary>
        public async Task<AutoConfigureResult> AutoConfigureWithAiAsync()
        {
            // Check if Agent and Prompt are available
            if ( ! IsAgentAvailable )
            {
                // Returned before any loading or saving, so the step stays as it was.
                return new AutoConfigureResult { NotSupported = true, Summary = "AI not available" } ;
            }

            // If already configured, return the existing configuration
            if ( IsConfigured )
            {
                // For example, DisplayName "Order Handling" with ProcessType "O2C" gives "Order
                // Handling - O2C"; an empty display name gives the generic text.
                var existingSummary = ! string . IsNullOrEmpty ( DisplayName )
                    ? $"{DisplayName} - {ProcessType}"
                    : "Process information configured";
                return new AutoConfigureResult { Success = true, Summary = existingSummary, Reasoning = "This step was previously configured." } ;
            }

            // Load data if not already loaded
            if ( ! Activities . Any ( ) && EventLog == null )
            {
                // Loads only when neither activities nor a log are present, so a first-render load
                // that already succeeded is not repeated.
                await LoadDataAsync ( ) ;
            }

            // Get AI suggestions
            await LoadAiSuggestionsAsync ( ) ;

            // Enable and save
            IsEnabled = true;
            // Forced on so the SaveAsync below writes instead of returning false; this runs even
            // when the AI step was skipped or failed.
            HasChanges = true;

            // The return value is not inspected here; the summary below is built from the fields
            // as they now are.
            await SaveAsync ( ) ;

            // Industry is preferred over ProcessType in the summary. For example, "Order Handling"
            // with Industry "Retail" gives "Order Handling - Retail"; with no industry it gives
            // "Order Handling - " followed by the process type.
            var summary = ! string . IsNullOrEmpty ( DisplayName )
                ? ( string . IsNullOrEmpty ( Industry ) ? $"{DisplayName} - {ProcessType}" : $"{DisplayName} - {Industry}" )
                : "Process information configured";

            return new AutoConfigureResult
            {
                Success = true,
                Summary = summary,
                Reasoning = AiReasoning
            } ;
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Shared by every input and textarea in the form; the LLM instructions field adds a
        /// monospace font to it.
        /// </summary>
        private const string InputClass = "tw-w-full tw-px-3 tw-py-2 tw-rounded-lg tw-border tw-border-gray-300 tw-bg-white tw-text-gray-900 focus:tw-ring-2 focus:tw-ring-primary focus:tw-border-primary" ;
        private const string LabelClass = "tw-block tw-text-sm tw-font-medium tw-text-gray-700 tw-mb-2" ;
        private const string AiBadgeClass = "tw-ml-2 tw-text-xs tw-text-purple-600" ;

        /// <summary>
        /// Exactly one of four panels is built: the spinner while Loading, the error panel when
        /// HasLoadError, the introduction when not enabled, and otherwise the form. The sequence
        /// numbers are fixed per source position, which Blazor uses to match elements between
        /// renders.
        /// </summary>
        protected override void BuildRenderTree ( RenderTreeBuilder builder )
        {
            builder . OpenElement ( 0 , "div" ) ;
            builder . AddAttribute ( 1 , "class" , "tw-space-y-6" ) ;

            // Checked first, so neither the error nor the form can show before first-render
            // loading has finished.
            if ( Loading )
            {
                builder . OpenElement ( 2 , "div" ) ;
                builder . AddAttribute ( 3 , "class" , "tw-flex tw-items-center tw-justify-center tw-py-12" ) ;
                builder . OpenComponent<SuperLoadingComponent> ( 4 ) ;
                builder . CloseComponent ( ) ;
                builder . CloseElement ( ) ;
            }
            else if ( HasLoadError )
            {
                // Load error panel
                builder . OpenElement ( 5 , "div" ) ;
                // This panel has no retry control; its text only names the problem.
                builder . AddAttribute ( 6 , "class" , "tw-bg-red-50 tw-border tw-border-red-200 tw-rounded-xl tw-p-6" ) ;
                builder . OpenElement ( 7 , "div" ) ;
                builder . AddAttribute ( 8 , "class" , "tw-flex tw-items-start tw-space-x-4" ) ;
                builder . AddMarkupContent ( 9 , "<div class=\"tw-flex-shrink-0\"><div class=\"tw-w-12 tw-h-12 tw-bg-red-100 tw-rounded-xl tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-6 tw-h-6 tw-text-red-600\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M12 9v2m0 4h.01m-6.938 4h13.856c1.54 0 2.502-1.667 1.732-3L13.732 4c-.77-1.333-2.694-1.333-3.464 0L3.34 16c-.77 1.333.192 3 1.732 3z\"></path></svg></div></div>" ) ;
                builder . OpenElement ( 10 , "div" ) ;
                builder . AddAttribute ( 11 , "class" , "tw-flex-1" ) ;
                builder . OpenElement ( 12 , "h3" ) ;
                builder . AddAttribute ( 13 , "class" , "tw-text-lg tw-font-semibold tw-text-red-900 tw-mb-2" ) ;
                builder . AddContent ( 14 , L [ "Wizard.ProcessInfo.UnableToLoad" ] . Value ) ;
                builder . CloseElement ( ) ;
                builder . OpenElement ( 15 , "p" ) ;
                builder . AddAttribute ( 16 , "class" , "tw-text-red-700 tw-mb-4" ) ;
                // LoadErrorMessage is set on every failure path in this file, so the fallback text
                // covers only a null message.
                builder . AddContent ( 17 , LoadErrorMessage ?? L [ "Wizard.ProcessInfo.UnexpectedError" ] . Value ) ;
                builder . CloseElement ( ) ;
                builder . OpenElement ( 18 , "p" ) ;
                builder . AddAttribute ( 19 , "class" , "tw-text-sm tw-text-red-600" ) ;
                builder . AddContent ( 20 , L [ "Wizard.ProcessInfo.SkipOrReload" ] . Value ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;
            }
            else if ( ! IsEnabled )
            {
                // Introduction panel with the enable button
                builder . OpenElement ( 21 , "div" ) ;
                builder . AddAttribute ( 22 , "class" , "tw-bg-gradient-to-br tw-from-blue-50 tw-to-indigo-50 tw-border tw-border-blue-200 tw-rounded-xl tw-p-6" ) ;
                builder . OpenElement ( 23 , "div" ) ;
                builder . AddAttribute ( 24 , "class" , "tw-flex tw-items-start tw-space-x-4" ) ;
                builder . AddMarkupContent ( 25 , "<div class=\"tw-flex-shrink-0\"><div class=\"tw-w-12 tw-h-12 tw-bg-blue-100 tw-rounded-xl tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-6 tw-h-6 tw-text-blue-600\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M13 16h-1v-4h-1m1-4h.01M21 12a9 9 0 11-18 0 9 9 0 0118 0z\"></path></svg></div></div>" ) ;
                builder . OpenElement ( 26 , "div" ) ;
                builder . AddAttribute ( 27 , "class" , "tw-flex-1" ) ;
                builder . OpenElement ( 28 , "h3" ) ;
                builder . AddAttribute ( 29 , "class" , "tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-2" ) ;
                builder . AddContent ( 30 , L [ "Wizard.ProcessInfo.WhatIsTitle" ] . Value ) ;
                builder . CloseElement ( ) ;
                builder . OpenElement ( 31 , "p" ) ;
                builder . AddAttribute ( 32 , "class" , "tw-text-gray-700 tw-mb-4" ) ;
                // Adding null content renders nothing, so a missing StepInfo gives an empty
                // paragraph.
                builder . AddContent ( 33 , StepInfo?.WhatIsThis ) ;
                builder . CloseElement ( ) ;
                builder . OpenElement ( 34 , "h4" ) ;
                builder . AddAttribute ( 35 , "class" , "tw-text-sm tw-font-semibold tw-text-gray-900 tw-mb-2" ) ;
                builder . AddContent ( 36 , L [ "Wizard.WhyUseIt" ] . Value ) ;
                builder . CloseElement ( ) ;
                builder . OpenElement ( 37 , "ul" ) ;
                builder . AddAttribute ( 38 , "class" , "tw-space-y-1 tw-mb-6" ) ;
                if ( StepInfo?.WhyUseIt != null )
                {
                    foreach ( var reason in StepInfo . WhyUseIt )
                    {
                        // The same sequence numbers are reused in every loop pass; without keys
                        // Blazor matches the items by position.
                        builder . OpenElement ( 39 , "li" ) ;
                        builder . AddAttribute ( 40 , "class" , "tw-flex tw-items-center tw-text-sm tw-text-gray-700" ) ;
                        builder . AddMarkupContent ( 41 , "<svg class=\"tw-w-4 tw-h-4 tw-text-green-500 tw-mr-2 tw-flex-shrink-0\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M16.707 5.293a1 1 0 010 1.414l-8 8a1 1 0 01-1.414 0l-4-4a1 1 0 011.414-1.414L8 12.586l7.293-7.293a1 1 0 011.414 0z\" clip-rule=\"evenodd\"></path></svg>" ) ;
                        builder . AddContent ( 42 , reason ) ;
                        builder . CloseElement ( ) ;
                    }
                }
                builder . CloseElement ( ) ;
                builder . OpenElement ( 43 , "button" ) ;
                // An EventCallback created with this component as receiver renders the component
                // again after the handler finishes, which swaps in the form.
                builder . AddAttribute ( 44 , "onclick" , EventCallback . Factory . Create<MouseEventArgs> ( this , EnableFeatureAsync ) ) ;
                builder . AddAttribute ( 45 , "class" , "tw-px-6 tw-py-3 tw-bg-primary tw-text-white tw-rounded-lg tw-font-medium tw-shadow-sm hover:tw-bg-primary/90 tw-transition-colors tw-flex tw-items-center tw-space-x-2" ) ;
                builder . AddMarkupContent ( 46 , "<svg class=\"tw-w-5 tw-h-5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M13 10V3L4 14h7v7l9-11h-7z\"></path></svg>" ) ;
                builder . OpenElement ( 47 , "span" ) ;
                builder . AddContent ( 48 , L [ "Wizard.ProcessInfo.Enable" ] . Value ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;
            }
            else
            {
                // The relative positioning lets the AI overlay below cover exactly this form area.
                builder . OpenElement ( 49 , "div" ) ;
                builder . AddAttribute ( 50 , "class" , "tw-relative tw-transition-all tw-duration-300 tw-ease-in-out" ) ;

                // Overlay while the AI analyses the dataset
                if ( IsLoadingAiSuggestion )
                {
                    // The overlay sits above the form, so the inputs cannot be used while the
                    // agent runs.
                    builder . OpenElement ( 51 , "div" ) ;
                    builder . AddAttribute ( 52 , "class" , "tw-absolute tw-inset-0 tw-bg-white/80 tw-z-10 tw-flex tw-flex-col tw-items-center tw-justify-center tw-rounded-lg" ) ;
                    builder . OpenComponent<SuperLoadingComponent> ( 53 ) ;
                    builder . CloseComponent ( ) ;
                    builder . OpenElement ( 54 , "span" ) ;
                    builder . AddAttribute ( 55 , "class" , "tw-mt-3 tw-text-gray-600 tw-font-medium" ) ;
                    builder . AddContent ( 56 , L [ "Wizard.ProcessInfo.AiAnalyzing" ] . Value ) ;
                    builder . CloseElement ( ) ;
                    builder . OpenElement ( 57 , "span" ) ;
                    builder . AddAttribute ( 58 , "class" , "tw-mt-1 tw-text-sm tw-text-gray-500" ) ;
                    builder . AddContent ( 59 , L [ "Wizard.ProcessInfo.IdentifyingProcess" ] . Value ) ;
                    builder . CloseElement ( ) ;
                    builder . CloseElement ( ) ;
                }

                // Header
                builder . OpenElement ( 60 , "div" ) ;
                builder . AddAttribute ( 61 , "class" , "tw-flex tw-items-center tw-justify-between tw-mb-6" ) ;
                builder . OpenElement ( 62 , "div" ) ;
                builder . AddAttribute ( 63 , "class" , "tw-flex tw-items-center tw-space-x-3" ) ;
                builder . AddMarkupContent ( 64 , "<div class=\"tw-w-10 tw-h-10 tw-bg-blue-100 tw-rounded-lg tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-5 tw-h-5 tw-text-blue-600\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M13 16h-1v-4h-1m1-4h.01M21 12a9 9 0 11-18 0 9 9 0 0118 0z\"></path></svg></div>" ) ;
                builder . OpenElement ( 65 , "div" ) ;
                builder . OpenElement ( 66 , "h3" ) ;
                builder . AddAttribute ( 67 , "class" , "tw-text-lg tw-font-semibold tw-text-gray-900" ) ;
                builder . AddContent ( 68 , L [ "Wizard.ProcessInfo.ConfigTitle" ] . Value ) ;
                builder . CloseElement ( ) ;
                builder . OpenElement ( 69 , "p" ) ;
                builder . AddAttribute ( 70 , "class" , "tw-text-sm tw-text-gray-500" ) ;
                builder . AddContent ( 71 , L [ "Wizard.ProcessInfo.ConfigDescription" ] . Value ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;
                // The header's disable button only opens the confirmation dialog.
                if ( ! HideDisableButton )
                {
                    builder . OpenElement ( 72 , "button" ) ;
                    builder . AddAttribute ( 73 , "onclick" , EventCallback . Factory . Create<MouseEventArgs> ( this , ShowDisableConfirmation ) ) ;
                    builder . AddAttribute ( 74 , "class" , "tw-px-4 tw-py-2 tw-text-sm tw-font-medium tw-text-red-600 tw-border tw-border-red-300 tw-rounded-lg tw-bg-red-50 hover:tw-bg-red-100 hover:tw-border-red-400 tw-transition-colors" ) ;
                    builder . AddMarkupContent ( 75 , "<svg class=\"tw-w-4 tw-h-4 tw-inline tw-mr-1 tw--mt-0.5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M18.364 18.364A9 9 0 005.636 5.636m12.728 12.728A9 9 0 015.636 5.636m12.728 12.728L5.636 5.636\"></path></svg> " ) ;
                    builder . AddContent ( 76 , L [ "Wizard.Common.Disable" ] . Value ) ;
                    builder . CloseElement ( ) ;
                }
                builder . CloseElement ( ) ;

                // AI status panel
                if ( AiCallCompleted )
                {
                    // Shown after any completed AI run, including skipped runs and restored
                    // configurations.
                    builder . OpenElement ( 77 , "div" ) ;
                    builder . AddAttribute ( 78 , "class" , "tw-border tw-rounded-lg tw-p-4 tw-mb-6 " + ( AiCallFailed ? "tw-bg-amber-50 tw-border-amber-200" : "tw-bg-purple-50 tw-border-purple-200" ) ) ;
                    builder . OpenElement ( 79 , "div" ) ;
                    builder . AddAttribute ( 80 , "class" , "tw-flex tw-items-start" ) ;
                    if ( AiCallFailed )
                    {
                        builder . AddMarkupContent ( 81 , "<svg class=\"tw-w-5 tw-h-5 tw-text-amber-500 tw-mr-3 tw-mt-0.5 tw-flex-shrink-0\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M12 9v2m0 4h.01m-6.938 4h13.856c1.54 0 2.502-1.667 1.732-3L13.732 4c-.77-1.333-2.694-1.333-3.464 0L3.34 16c-.77 1.333.192 3 1.732 3z\"></path></svg>" ) ;
                    }
                    else
                    {
                        builder . AddMarkupContent ( 82 , "<svg class=\"tw-w-5 tw-h-5 tw-text-purple-500 tw-mr-3 tw-mt-0.5 tw-flex-shrink-0\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9.663 17h4.673M12 3v1m6.364 1.636l-.707.707M21 12h-1M4 12H3m3.343-5.657l-.707-.707m2.828 9.9a5 5 0 117.072 0l-.548.547A3.374 3.374 0 0014 18.469V19a2 2 0 11-4 0v-.531c0-.895-.356-1.754-.988-2.386l-.548-.547z\"></path></svg>" ) ;
                    }
                    builder . OpenElement ( 83 , "div" ) ;
                    builder . AddAttribute ( 84 , "class" , "tw-flex-1" ) ;
                    builder . OpenElement ( 85 , "div" ) ;
                    builder . AddAttribute ( 86 , "class" , "tw-flex tw-items-center tw-gap-2" ) ;
                    builder . OpenElement ( 87 , "p" ) ;
                    builder . AddAttribute ( 88 , "class" , "tw-font-medium " + ( AiCallFailed ? "tw-text-amber-800" : "tw-text-purple-800" ) ) ;
                    // Failed runs get the neutral status heading; other completed runs get the
                    // pre-filled heading.
                    builder . AddContent ( 89 , AiCallFailed ? L [ "Wizard.ProcessInfo.AiStatus" ] . Value : L [ "Wizard.ProcessInfo.AiPreFilled" ] . Value ) ;
                    builder . CloseElement ( ) ;
                    // Sources are shown only for successful runs that returned at least one titled
                    // source.
                    if ( ! AiCallFailed && AiSources . Any ( ) )
                    {
                        // Sources popup shown on hover
                        builder . OpenElement ( 90 , "div" ) ;
                        builder . AddAttribute ( 91 , "class" , "tw-relative tw-group" ) ;
                        builder . OpenElement ( 92 , "button" ) ;
                        builder . AddAttribute ( 93 , "type" , "button" ) ;
                        builder . AddAttribute ( 94 , "class" , "tw-inline-flex tw-items-center tw-text-purple-600 hover:tw-text-purple-800 tw-transition-colors" ) ;
                        builder . AddMarkupContent ( 95 , "<svg class=\"tw-w-4 tw-h-4\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M13.828 10.172a4 4 0 00-5.656 0l-4 4a4 4 0 105.656 5.656l1.102-1.101m-.758-4.899a4 4 0 005.656 0l4-4a4 4 0 00-5.656-5.656l-1.1 1.1\"></path></svg>" ) ;
                        builder . OpenElement ( 96 , "span" ) ;
                        builder . AddAttribute ( 97 , "class" , "tw-ml-1 tw-text-xs" ) ;
                        builder . AddContent ( 98 , AiSources . Count ) ;
                        builder . AddContent ( 99 , " " ) ;
                        // Singular label for exactly one source and plural label otherwise.
                        builder . AddContent ( 100 , AiSources . Count == 1 ? L [ "Wizard.ProcessInfo.Source" ] . Value : L [ "Wizard.ProcessInfo.Sources" ] . Value ) ;
                        builder . CloseElement ( ) ;
                        builder . CloseElement ( ) ;
                        builder . OpenElement ( 101 , "div" ) ;
                        // The popup is shown purely by the CSS group-hover rule on the parent, so
                        // no component state tracks it.
                        builder . AddAttribute ( 102 , "class" , "tw-absolute tw-left-0 tw-top-6 tw-z-50 tw-hidden group-hover:tw-block tw-w-80 tw-bg-white tw-rounded-lg tw-shadow-lg tw-border tw-border-gray-200 tw-p-4" ) ;
                        builder . OpenElement ( 103 , "p" ) ;
                        builder . AddAttribute ( 104 , "class" , "tw-text-xs tw-font-medium tw-text-gray-500 tw-mb-3" ) ;
                        builder . AddContent ( 105 , L [ "Wizard.ProcessInfo.ReferencedSources" ] . Value ) ;
                        builder . CloseElement ( ) ;
                        builder . OpenElement ( 106 , "ul" ) ;
                        builder . AddAttribute ( 107 , "class" , "tw-space-y-2" ) ;
                        foreach ( var source in AiSources )
                        {
                            builder . OpenElement ( 108 , "li" ) ;
                            builder . AddAttribute ( 109 , "class" , "tw-text-sm" ) ;
                            // Sources with a URL become links that open in a new tab; the others
                            // are plain text.
                            if ( ! string . IsNullOrEmpty ( source . Url ) )
                            {
                                builder . OpenElement ( 110 , "a" ) ;
                                builder . AddAttribute ( 111 , "href" , source . Url ) ;
                                builder . AddAttribute ( 112 , "target" , "_blank" ) ;
                                builder . AddAttribute ( 113 , "rel" , "noopener noreferrer" ) ;
                                builder . AddAttribute ( 114 , "class" , "tw-text-blue-600 hover:tw-underline tw-inline-flex tw-items-center" ) ;
                                builder . AddContent ( 115 , source . Title ) ;
                                builder . AddMarkupContent ( 116 , "<svg class=\"tw-w-3 tw-h-3 tw-ml-1 tw-flex-shrink-0\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M10 6H6a2 2 0 00-2 2v10a2 2 0 002 2h10a2 2 0 002-2v-4M14 4h6m0 0v6m0-6L10 14\"></path></svg>" ) ;
                                builder . CloseElement ( ) ;
                            }
                            else
                            {
                                builder . OpenElement ( 117 , "span" ) ;
                                builder . AddAttribute ( 118 , "class" , "tw-text-gray-700" ) ;
                                builder . AddContent ( 119 , source . Title ) ;
                                builder . CloseElement ( ) ;
                            }
                            // A category badge is added only when the source has one.
                            if ( ! string . IsNullOrEmpty ( source . Category ) )
                            {
                                builder . OpenElement ( 120 , "span" ) ;
                                builder . AddAttribute ( 121 , "class" , "tw-ml-2 tw-text-xs tw-bg-gray-100 tw-text-gray-500 tw-rounded tw-px-1.5 tw-py-0.5" ) ;
                                builder . AddContent ( 122 , source . Category ) ;
                                builder . CloseElement ( ) ;
                            }
                            builder . CloseElement ( ) ;
                        }
                        builder . CloseElement ( ) ;
                        builder . CloseElement ( ) ;
                        builder . CloseElement ( ) ;
                    }
                    builder . CloseElement ( ) ;
                    // Skipped and failed runs show their reason here; successful runs show the
                    // process and industry sentence.
                    if ( ! string . IsNullOrEmpty ( AiStatusMessage ) )
                    {
                        builder . OpenElement ( 123 , "p" ) ;
                        builder . AddAttribute ( 124 , "class" , "tw-text-sm " + ( AiCallFailed ? "tw-text-amber-700" : "tw-text-purple-700" ) + " tw-mt-1" ) ;
                        builder . AddContent ( 125 , AiStatusMessage ) ;
                        builder . CloseElement ( ) ;
                    }
                    // Reasoning is hidden for failed runs, even if an earlier run left text in
                    // AiReasoning.
                    if ( ! string . IsNullOrEmpty ( AiReasoning ) && ! AiCallFailed )
                    {
                        builder . OpenElement ( 126 , "p" ) ;
                        builder . AddAttribute ( 127 , "class" , "tw-text-sm tw-text-purple-600 tw-mt-2" ) ;
                        builder . AddContent ( 128 , AiReasoning ) ;
                        builder . CloseElement ( ) ;
                    }
                    builder . CloseElement ( ) ;
                    // The technical detail is exposed only through the title attribute, so it
                    // appears on hover.
                    if ( AiCallFailed && ! string . IsNullOrEmpty ( AiTechnicalDetails ) )
                    {
                        builder . OpenElement ( 129 , "div" ) ;
                        builder . AddAttribute ( 130 , "class" , "tw-flex-shrink-0 tw-ml-2" ) ;
                        builder . AddAttribute ( 131 , "title" , AiTechnicalDetails ) ;
                        builder . AddMarkupContent ( 132 , "<svg class=\"tw-w-5 tw-h-5 tw-text-amber-400 tw-cursor-help\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M13 16h-1v-4h-1m1-4h.01M21 12a9 9 0 11-18 0 9 9 0 0118 0z\"></path></svg>" ) ;
                        builder . CloseElement ( ) ;
                    }
                    builder . CloseElement ( ) ;
                    builder . CloseElement ( ) ;
                }

                // Form
                builder . OpenElement ( 133 , "div" ) ;
                builder . AddAttribute ( 134 , "class" , "tw-bg-white tw-border tw-border-gray-200 tw-rounded-lg tw-p-6 tw-space-y-6" ) ;
                builder . OpenElement ( 135 , "div" ) ;
                builder . AddAttribute ( 136 , "class" , "tw-grid tw-grid-cols-2 tw-gap-6" ) ;

                // Process type
                builder . OpenElement ( 137 , "div" ) ;
                builder . OpenElement ( 138 , "label" ) ;
                builder . AddAttribute ( 139 , "class" , LabelClass ) ;
                builder . AddContent ( 140 , L [ "Wizard.ProcessInfo.ProcessType" ] . Value ) ;
                // The badge depends only on the AI flags and on the field being non-empty, so it
                // stays after the user edits the value by hand.
                if ( AiCallCompleted && ! AiCallFailed && ! string . IsNullOrEmpty ( ProcessType ) )
                {
                    builder . OpenElement ( 141 , "span" ) ;
                    builder . AddAttribute ( 142 , "class" , AiBadgeClass ) ;
                    builder . AddContent ( 143 , L [ "Wizard.ProcessInfo.AiDetected" ] . Value ) ;
                    builder . CloseElement ( ) ;
                }
                builder . CloseElement ( ) ;
                // The value is written from ProcessType on each render and read back through
                // onchange.
                builder . OpenElement ( 144 , "input" ) ;
                builder . AddAttribute ( 145 , "type" , "text" ) ;
                builder . AddAttribute ( 146 , "value" , ProcessType ) ;
                builder . AddAttribute ( 147 , "onchange" , EventCallback . Factory . Create<ChangeEventArgs> ( this , OnProcessTypeChanged ) ) ;
                builder . AddAttribute ( 148 , "placeholder" , L [ "Wizard.ProcessInfo.ProcessTypePlaceholder" ] . Value ) ;
                builder . AddAttribute ( 149 , "class" , InputClass ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;

                // Industry
                builder . OpenElement ( 150 , "div" ) ;
                builder . OpenElement ( 151 , "label" ) ;
                builder . AddAttribute ( 152 , "class" , LabelClass ) ;
                builder . AddContent ( 153 , L [ "Wizard.ProcessInfo.Industry" ] . Value ) ;
                if ( AiCallCompleted && ! AiCallFailed && ! string . IsNullOrEmpty ( Industry ) )
                {
                    builder . OpenElement ( 154 , "span" ) ;
                    builder . AddAttribute ( 155 , "class" , AiBadgeClass ) ;
                    builder . AddContent ( 156 , L [ "Wizard.ProcessInfo.AiDetected" ] . Value ) ;
                    builder . CloseElement ( ) ;
                }
                builder . CloseElement ( ) ;
                builder . OpenElement ( 157 , "input" ) ;
                builder . AddAttribute ( 158 , "type" , "text" ) ;
                builder . AddAttribute ( 159 , "value" , Industry ) ;
                builder . AddAttribute ( 160 , "onchange" , EventCallback . Factory . Create<ChangeEventArgs> ( this , OnIndustryChanged ) ) ;
                builder . AddAttribute ( 161 , "placeholder" , L [ "Wizard.ProcessInfo.IndustryPlaceholder" ] . Value ) ;
                builder . AddAttribute ( 162 , "class" , InputClass ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;

                // Display name
                builder . OpenElement ( 163 , "div" ) ;
                builder . OpenElement ( 164 , "label" ) ;
                builder . AddAttribute ( 165 , "class" , LabelClass ) ;
                builder . AddContent ( 166 , L [ "Wizard.ProcessInfo.DisplayName" ] . Value ) ;
                builder . AddContent ( 167 , " " ) ;
                // The asterisk matches HasValidData, which requires only the display name.
                builder . AddMarkupContent ( 168 , "<span class=\"tw-text-red-500\">*</span>" ) ;
                if ( AiCallCompleted && ! AiCallFailed && ! string . IsNullOrEmpty ( DisplayName ) )
                {
                    builder . OpenElement ( 169 , "span" ) ;
                    builder . AddAttribute ( 170 , "class" , AiBadgeClass ) ;
                    builder . AddContent ( 171 , L [ "Wizard.ProcessInfo.AiSuggested" ] . Value ) ;
                    builder . CloseElement ( ) ;
                }
                builder . CloseElement ( ) ;
                builder . OpenElement ( 172 , "input" ) ;
                builder . AddAttribute ( 173 , "type" , "text" ) ;
                builder . AddAttribute ( 174 , "value" , DisplayName ) ;
                builder . AddAttribute ( 175 , "onchange" , EventCallback . Factory . Create<ChangeEventArgs> ( this , OnDisplayNameChanged ) ) ;
                builder . AddAttribute ( 176 , "placeholder" , L [ "Wizard.ProcessInfo.DisplayNamePlaceholder" ] . Value ) ;
                builder . AddAttribute ( 177 , "class" , InputClass ) ;
                builder . CloseElement ( ) ;
                builder . OpenElement ( 178 , "p" ) ;
                builder . AddAttribute ( 179 , "class" , "tw-mt-1 tw-text-xs tw-text-gray-500" ) ;
                builder . AddContent ( 180 , L [ "Wizard.ProcessInfo.DisplayNameHint" ] . Value ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;

                // Description
                builder . OpenElement ( 181 , "div" ) ;
                builder . OpenElement ( 182 , "label" ) ;
                builder . AddAttribute ( 183 , "class" , LabelClass ) ;
                builder . AddContent ( 184 , L [ "Label.Description" ] . Value ) ;
                if ( AiCallCompleted && ! AiCallFailed && ! string . IsNullOrEmpty ( Description ) )
                {
                    builder . OpenElement ( 185 , "span" ) ;
                    builder . AddAttribute ( 186 , "class" , AiBadgeClass ) ;
                    builder . AddContent ( 187 , L [ "Wizard.ProcessInfo.AiSuggested" ] . Value ) ;
                    builder . CloseElement ( ) ;
                }
                builder . CloseElement ( ) ;
                // Descriptions get three rows; the same one-way value and onchange pattern as the
                // inputs applies.
                builder . OpenElement ( 188 , "textarea" ) ;
                builder . AddAttribute ( 189 , "value" , Description ) ;
                builder . AddAttribute ( 190 , "onchange" , EventCallback . Factory . Create<ChangeEventArgs> ( this , OnDescriptionChanged ) ) ;
                builder . AddAttribute ( 191 , "rows" , "3" ) ;
                builder . AddAttribute ( 192 , "placeholder" , L [ "Wizard.ProcessInfo.DescriptionPlaceholder" ] . Value ) ;
                builder . AddAttribute ( 193 , "class" , InputClass ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;

                // Advanced settings
                builder . OpenElement ( 194 , "div" ) ;
                builder . AddAttribute ( 195 , "class" , "tw-border-t tw-border-gray-200 tw-pt-4" ) ;
                builder . OpenElement ( 196 , "button" ) ;
                builder . AddAttribute ( 197 , "onclick" , EventCallback . Factory . Create<MouseEventArgs> ( this , ToggleAdvancedSettings ) ) ;
                builder . AddAttribute ( 198 , "class" , "tw-flex tw-items-center tw-text-sm tw-font-medium tw-text-gray-700 hover:tw-text-gray-900" ) ;
                builder . OpenElement ( 199 , "svg" ) ;
                // The chevron turns while the advanced section is open.
                builder . AddAttribute ( 200 , "class" , "tw-w-4 tw-h-4 tw-mr-2 tw-transition-transform " + ( ShowAdvancedSettings ? "tw-rotate-90" : "" ) ) ;
                builder . AddAttribute ( 201 , "fill" , "none" ) ;
                builder . AddAttribute ( 202 , "stroke" , "currentColor" ) ;
                builder . AddAttribute ( 203 , "viewBox" , "0 0 24 24" ) ;
                builder . AddMarkupContent ( 204 , "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9 5l7 7-7 7\"></path>" ) ;
                builder . CloseElement ( ) ;
                builder . AddContent ( 205 , L [ "Wizard.ProcessInfo.AdvancedSettings" ] . Value ) ;
                builder . CloseElement ( ) ;
                // When collapsed, the notes and instructions fields are not rendered at all, but
                // their values are kept in state.
                if ( ShowAdvancedSettings )
                {
                    builder . OpenElement ( 206 , "div" ) ;
                    builder . AddAttribute ( 207 , "class" , "tw-mt-4 tw-space-y-4 tw-pl-6" ) ;

                    // Notes
                    builder . OpenElement ( 208 , "div" ) ;
                    builder . OpenElement ( 209 , "label" ) ;
                    builder . AddAttribute ( 210 , "class" , LabelClass ) ;
                    builder . AddContent ( 211 , L [ "Wizard.ProcessInfo.Notes" ] . Value ) ;
                    builder . CloseElement ( ) ;
                    builder . OpenElement ( 212 , "textarea" ) ;
                    builder . AddAttribute ( 213 , "value" , Notes ) ;
                    builder . AddAttribute ( 214 , "onchange" , EventCallback . Factory . Create<ChangeEventArgs> ( this , OnNotesChanged ) ) ;
                    builder . AddAttribute ( 215 , "rows" , "2" ) ;
                    builder . AddAttribute ( 216 , "placeholder" , L [ "Wizard.ProcessInfo.NotesPlaceholder" ] . Value ) ;
                    builder . AddAttribute ( 217 , "class" , InputClass ) ;
                    builder . CloseElement ( ) ;
                    builder . CloseElement ( ) ;

                    // LLM instructions
                    builder . OpenElement ( 218 , "div" ) ;
                    builder . OpenElement ( 219 , "label" ) ;
                    builder . AddAttribute ( 220 , "class" , LabelClass ) ;
                    builder . AddContent ( 221 , L [ "Wizard.ProcessInfo.LlmInstructions" ] . Value ) ;
                    builder . AddContent ( 222 , " " ) ;
                    builder . OpenElement ( 223 , "span" ) ;
                    builder . AddAttribute ( 224 , "class" , "tw-ml-1 tw-text-xs tw-text-gray-500" ) ;
                    builder . AddContent ( 225 , L [ "Wizard.ProcessInfo.Optional" ] . Value ) ;
                    builder . CloseElement ( ) ;
                    builder . CloseElement ( ) ;
                    builder . OpenElement ( 226 , "textarea" ) ;
                    builder . AddAttribute ( 227 , "value" , LlmInstructions ) ;
                    builder . AddAttribute ( 228 , "onchange" , EventCallback . Factory . Create<ChangeEventArgs> ( this , OnLlmInstructionsChanged ) ) ;
                    builder . AddAttribute ( 229 , "rows" , "4" ) ;
                    builder . AddAttribute ( 230 , "placeholder" , L [ "Wizard.ProcessInfo.LlmInstructionsPlaceholder" ] . Value ) ;
                    // The monospace font suits the free-form instructions text.
                    builder . AddAttribute ( 231 , "class" , InputClass + " tw-font-mono tw-text-sm" ) ;
                    builder . CloseElement ( ) ;
                    builder . OpenElement ( 232 , "p" ) ;
                    builder . AddAttribute ( 233 , "class" , "tw-mt-1 tw-text-xs tw-text-gray-500" ) ;
                    builder . AddContent ( 234 , L [ "Wizard.ProcessInfo.LlmInstructionsHint" ] . Value ) ;
                    builder . CloseElement ( ) ;
                    builder . CloseElement ( ) ;
                    builder . CloseElement ( ) ;
                }
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;

                // Display name required warning
                if ( string . IsNullOrWhiteSpace ( DisplayName ) && ! IsLoadingAiSuggestion )
                {
                    // Hidden while the AI overlay is up, so the warning does not flash before a
                    // suggested name arrives.
                    builder . OpenElement ( 235 , "div" ) ;
                    builder . AddAttribute ( 236 , "class" , "tw-bg-amber-50 tw-border tw-border-amber-200 tw-rounded-lg tw-p-4 tw-mt-6" ) ;
                    builder . OpenElement ( 237 , "div" ) ;
                    builder . AddAttribute ( 238 , "class" , "tw-flex tw-items-center" ) ;
                    builder . AddMarkupContent ( 239 , "<svg class=\"tw-w-5 tw-h-5 tw-text-amber-500 tw-mr-3\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M8.257 3.099c.765-1.36 2.722-1.36 3.486 0l5.58 9.92c.75 1.334-.213 2.98-1.742 2.98H4.42c-1.53 0-2.493-1.646-1.743-2.98l5.58-9.92zM11 13a1 1 0 11-2 0 1 1 0 012 0zm-1-8a1 1 0 00-1 1v3a1 1 0 002 0V6a1 1 0 00-1-1z\" clip-rule=\"evenodd\"></path></svg>" ) ;
                    builder . OpenElement ( 240 , "div" ) ;
                    builder . OpenElement ( 241 , "p" ) ;
                    builder . AddAttribute ( 242 , "class" , "tw-font-medium tw-text-amber-800" ) ;
                    builder . AddContent ( 243 , L [ "Wizard.ProcessInfo.DisplayNameRequired" ] . Value ) ;
                    builder . CloseElement ( ) ;
                    builder . OpenElement ( 244 , "p" ) ;
                    builder . AddAttribute ( 245 , "class" , "tw-text-sm tw-text-amber-700" ) ;
                    builder . AddContent ( 246 , L [ "Wizard.ProcessInfo.DisplayNameRequiredHint" ] . Value ) ;
                    builder . CloseElement ( ) ;
                    builder . CloseElement ( ) ;
                    builder . CloseElement ( ) ;
                    builder . CloseElement ( ) ;
                }

                // Data summary
                builder . OpenElement ( 247 , "div" ) ;
                builder . AddAttribute ( 248 , "class" , "tw-mt-6 tw-text-sm tw-text-gray-500" ) ;
                builder . OpenElement ( 249 , "p" ) ;
                // The localized format string receives both counts as arguments; it shows zero
                // counts when loading failed or found nothing.
                builder . AddContent ( 250 , L [ "Wizard.ProcessInfo.DataSummary" , Activities . Count , Attributes . Count ] . Value ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;
                builder . CloseElement ( ) ;
            }

            // Closes the outer container opened at the top, whichever panel was built.
            builder . CloseElement ( ) ;

            // Disable confirmation dialog
            if ( ShowDisableDialog )
            {
                // Rendered after the outer container and outside the panel choice, so it can
                // appear whichever panel is showing.
                builder . OpenComponent<SuperConfirmationDialog> ( 251 ) ;
                builder . AddComponentParameter ( 252 , "Title" , L [ "Wizard.ProcessInfo.DisableTitle" ] . Value ) ;
                builder . AddComponentParameter ( 253 , "Text" , L [ "Wizard.ProcessInfo.DisableConfirmation" ] . Value ) ;
                // Always true here, since the dialog is only rendered while ShowDisableDialog is
                // set.
                builder . AddComponentParameter ( 254 , "IsDialogShown" , ShowDisableDialog ) ;
                builder . AddComponentParameter ( 255 , "Width" , "30%" ) ;
                builder . AddComponentParameter ( 256 , "YesText" , L [ "Wizard.ProcessInfo.Disable" ] . Value ) ;
                builder . AddComponentParameter ( 257 , "NoText" , L [ "Action.Cancel" ] . Value ) ;
                // Confirming runs DisableFeature, which closes the dialog in its finally block.
                builder . AddComponentParameter ( 258 , "OnConfirmClick" , EventCallback . Factory . Create ( this , DisableFeature ) ) ;
                // Closing and cancelling only hide the dialog and leave the configuration
                // untouched.
                builder . AddComponentParameter ( 259 , "OnCloseDialog" , EventCallback . Factory . Create ( this , ( ) => { ShowDisableDialog = false ; } ) ) ;
                builder . AddComponentParameter ( 260 , "OnCancelClick" , EventCallback . Factory . Create ( this , ( ) => { ShowDisableDialog = false ; } ) ) ;
                builder . CloseComponent ( ) ;
            }
        }

        #endregion
    }
}
