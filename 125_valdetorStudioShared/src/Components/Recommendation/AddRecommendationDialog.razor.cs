/*
 * Shows a dialog, built in code, that creates a new recommendation or edits an existing one and
 * ties it either to an external findings URL or to notebooks of one investigation. OnInitialized
 * fills defaults and switches to "Add" mode when no recommendation is passed in.
 * OnAfterRenderAsync then loads the existing links, or the preset notebook, sets NotebookListReady
 * and asks for a render. The inputs write straight into the Recommendation object and into
 * UseExternalUrl, TargetInvestigation, NotebookList and LinkedAnalysis, which HandleFormSubmit
 * reads to write links and the record, log the outcome and notify the parent.
 */
using System.Globalization;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Select;
using valdetor.SuperLogging;

namespace valdetor.Studio.Shared.Components.Recommendation;
public class AddRecommendationDialog : ComponentBase
{
  /// <summary>
  /// These CSS class strings are shared by most labels, inputs and form groups, so those fields
  /// render with the same styling.
  /// </summary>
  private const string LabelClass = "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary";
  private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";
  private const string FormGroupClass = "form-group tw-w-full";

  [CascadingParameter]
  public ValdetorApplicationState ApplicationState { get; set; }
  [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
  [Inject] private MessageService MessageService { get; set; }
  [Inject] private ILogger<AddRecommendationDialog> Logger { get; set; }
  [Inject] protected ActionLogScopedService ActionLogScoped { get; set; }
  [Inject] public required ValdetorDbService DbService { get; set; }

  [Parameter]
  public bool IsShownDialog { get; set; } = false;
  [Parameter]
  public EventCallback<bool> OnCloseDialog { get; set; }
  [Parameter]
  public EventCallback<(TblRecommendation, string)> OnFormSubmit { get; set; }
  /// <summary>
  /// The form edits this object in place, so a record passed in by the parent changes as the user
  /// types, even before submit; a null value is replaced by a new record in OnInitialized.
  /// </summary>
  [Parameter]
  public TblRecommendation Recommendation { get; set; }
  /// <summary>
  /// "Add" selects the create path; any other value, including null when a record is passed without
  /// it, takes the edit path.
  /// </summary>
  [Parameter]
  public string? ViewType { get; set; }
  /// <summary>
  /// Used only in Add mode: a non-empty id preselects that notebook and its investigation.
  /// </summary>
  [Parameter]
  public Guid InitialNotebookId { get; set; }
  /// <summary>
  /// Holds the notebooks of the chosen investigation that the multi-select offers; while it is
  /// empty the notebook selector is hidden.
  /// </summary>
  private List<ValdetorNotebook> NotebookList { get; set; }
  private List<ValdetorInvestigation> InvestigationList { get; set; }
  /// <summary>
  /// Notebook ids as strings, matching the option values of the multi-select, so selections and
  /// loaded links compare directly.
  /// </summary>
  private string[] LinkedAnalysis { get; set; }
  /// <summary>
  /// Holds the investigation id as a string; null or empty means none is chosen, which also hides
  /// the notebook selector.
  /// </summary>
  private string? TargetInvestigation { get; set; }
  /// <summary>
  /// Stays false until the first-render load has filled the link fields; HandleFormSubmit does
  /// nothing while it is false.
  /// </summary>
  private bool NotebookListReady { get; set; } = false;
  /// <summary>
  /// Chooses between the URL input and notebook linking; the first-render load overwrites this
  /// initial true.
  /// </summary>
  private bool UseExternalUrl { get; set; } = true;
  protected override void OnInitialized()
  {
    LinkedAnalysis = Array.Empty<string>();
    NotebookList = [];
    // ToList takes a copy, so investigations added to the project after the dialog opens do not
    // show in the selector.
    InvestigationList = ApplicationState.ApplicationStateContainer.CurrentProject.Investigations.ToList();
    UseExternalUrl = true;

    if (Recommendation == null)
    {
      // A new record gets today's local date and the value 1 for priority, type and status, and an
      // empty description.
      Recommendation = new TblRecommendation()
      {
        RecommendationDate = DateOnly.FromDateTime(DateTime.UtcNow.ToLocalTime()),
        Priority = 1,
        RecommendationType = 1,
        RecommendationStatus = 1,
        Description = string.Empty
      };
      ViewType = "Add";
    }
  }
  /// <summary>
  /// Runs its load only once, after the first render, so the dialog first appears with empty link
  /// fields and fills them in on the next render.
  /// </summary>
  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    if (firstRender)
    {
      // Loading runs on the renderer's context, so the fields below are written where the renderer reads them.
      // The render after the load picks them up through InvokeAsync.
      await InvokeAsync(async () =>
      {
        // Get existing links
        if (ViewType != "Add")
        {
          // Only the target ids are kept, turned into strings so they match the multi-select
          // option values.
          var links = await DbService.Database.EntityLinks.GetAllLinkedEntitiesBySourceIdAsync(Recommendation.RecommendationId);
          LinkedAnalysis = links.Select(e => e.TargetObjectId.ToString()).ToArray();
          if (LinkedAnalysis.Any()) // If linked notebook exists...update component
          {
            // Only the first linked id decides which investigation's notebooks fill the selector;
            // all loaded ids stay in LinkedAnalysis.
            if (Guid.TryParse(LinkedAnalysis.First(), out var guid))
            {
              var targetNotebook = ApplicationState.ApplicationStateContainer.CurrentProject.FindInvestigationFromNotebook(guid);
              if (targetNotebook != null)
              {
                NotebookList = targetNotebook.NotebookList;
                TargetInvestigation = targetNotebook.InvestigationId.ToString();
              }
              else
              {
                // When the first notebook belongs to no known investigation, the selector stays
                // hidden but LinkedAnalysis still holds the links, so a save without changes keeps
                // them.
                TargetInvestigation = string.Empty;
              }
            }

          }
          else
          {
            TargetInvestigation = string.Empty;
          }
          // For example, a record with two notebook links opens with the switch off; one with no
          // links and a FindingsUrl opens with it on; one with neither also opens with it off, so
          // saving then needs notebooks chosen.
          UseExternalUrl = !LinkedAnalysis.Any() && !string.IsNullOrEmpty(Recommendation.FindingsUrl);
        }
        else
        {
          // Without a preset notebook the Add form starts with no investigation chosen.
          if (InitialNotebookId != Guid.Empty)
          {
            var targetNotebook = ApplicationState.ApplicationStateContainer.CurrentProject.FindInvestigationFromNotebook(InitialNotebookId);
            if (targetNotebook != null)
            {
              NotebookList = targetNotebook.NotebookList;
              TargetInvestigation = targetNotebook.InvestigationId.ToString();
              // The preset notebook is selected only when its investigation was found.
              LinkedAnalysis = [InitialNotebookId.ToString()];
            }
            else
            {
              TargetInvestigation = string.Empty;
            }
          }
          // New recommendations start in notebook-linking mode, whatever the preset gave.
          UseExternalUrl = false;
        }
        return;
      });
      // Set only after the awaited load has finished, so submit is unlocked once the fields are
      // filled.
      NotebookListReady = true;

      // OnAfterRenderAsync does not trigger a render by itself, so this explicit StateHasChanged
      // is what shows the loaded fields.
      await Task.Delay(1);
      await InvokeAsync(StateHasChanged);
    }
  }
  /// <summary>
  /// Validates, then writes the links and the recommendation for Add or edit mode inside one try
  /// block, so any failure is logged, recorded in the action log and shown to the user instead of
  /// escaping.
  /// </summary>
  public async void HandleFormSubmit()
  {
    // Validation runs before the action log starts, so a rejected submit leaves no log entry.
    // A submit before the first-render load finishes is ignored, since the switch and links are
    // not yet known.
    if (!NotebookListReady)
    {
      return;
    }
    // For example, a submit with the switch off and no notebook chosen shows an error, and nothing
    // is written.
    if (!UseExternalUrl && !LinkedAnalysis.Any())
    {
      MessageService.ShowError(L["Recommendation.AnalysisSelectionRequired"]);
      return;
    }
    // ViewType is used as the action name; every entry started here ends with OutcomeSuccess or
    // OutcomeError through the try and catch below.
    ActionLogItems actionItems = ActionLogScoped.StartLogAction(ViewType, $"HandleFormSubmit", $"Recommendation");
    try
    {
      // Only the Add path sets the project, creation time and id; an edit keeps the ones already
      // stored.
      if (ViewType == "Add")
      {
        Recommendation.AlertBlockId = null;
        Recommendation.DateCreated = DateTime.UtcNow;
        Recommendation.ProjectId = ApplicationState.GetCurrentProjectId();
        // The id is made here so the entity links below can point at the recommendation before it
        // is added.
        Recommendation.RecommendationId = Guid.NewGuid();
        Recommendation.RecommendationSource = null;

        if (!UseExternalUrl)
        {
          // The URL is cleared when notebooks are linked, so the saved record holds one kind of
          // reference; ids that fail to parse are skipped.
          Recommendation.FindingsUrl = string.Empty;
          foreach (string link in LinkedAnalysis)
          {
            if (Guid.TryParse(link, out var linkGuid))
            {
              TblEntityLink tblEntityLink = new TblEntityLink()
              {
                DateCreated = DateTime.UtcNow,
                SourceEntityType = EntityTypeEnum.Recommendation.ToString(),
                SourceObjectId = Recommendation.RecommendationId,
                TargetEntityType = EntityTypeEnum.Notebook.ToString(),
                TargetObjectId = linkGuid
              };
              // Each link is written one at a time, and all of them before the recommendation row
              // is added.
              await DbService.Database.EntityLinks.AddEntityLinkAsync(tblEntityLink);
            }
          }
        }
        DbService.Database.Recommendations.AddRecommendations(Recommendation);
      }
      else
      {
        // With the switch on, every notebook link of the record is removed and the typed
        // FindingsUrl is kept.
        if (UseExternalUrl)
        {
          // Deletion
          await DbService.Database.EntityLinks.DeleteAllLinkedEntitiesBySourceIdAsync(Recommendation.RecommendationId);
        }
        else
        {
          // Edit mode with notebooks computes a difference between the stored links and the
          // current selection.
          Recommendation.FindingsUrl = string.Empty;
          var links = await DbService.Database.EntityLinks.GetAllLinkedEntitiesBySourceIdAsync(Recommendation.RecommendationId);

          // For example, stored {A, B} and selected {B, C} delete A and add C, while B stays
          // untouched.
          var existingEntityIds = links.Select(e => e.TargetObjectId).ToList();
          // This query is deferred, so the strings are parsed again each time it is enumerated; a
          // string that is not a Guid makes Guid.Parse throw, which the catch reports.
          var entityLinks = LinkedAnalysis.Select(l => Guid.Parse(l));
          // Deletion of Analysis
          var entitiesToDelete = existingEntityIds.Where(e => !entityLinks.Contains(e)).ToList();
          // Called even when the list of links to delete is empty.
          await DbService.Database.EntityLinks.DeleteLinkedEntitiesByIdAsync(Recommendation.RecommendationId, entitiesToDelete);

          var entitiesToAdd = entityLinks.Where(e => !existingEntityIds.Contains(e)).ToList();
          if (entitiesToAdd.Any())
          {
            foreach (Guid guid in entitiesToAdd)
            {
              TblEntityLink tblEntityLink = new TblEntityLink()
              {
                DateCreated = DateTime.UtcNow,
                SourceEntityType = EntityTypeEnum.Recommendation.ToString(),
                SourceObjectId = Recommendation.RecommendationId,
                TargetEntityType = EntityTypeEnum.Notebook.ToString(),
                TargetObjectId = guid
              };
              await DbService.Database.EntityLinks.AddEntityLinkAsync(tblEntityLink);
            }

          }
        }

        // The record is updated after its links have been brought in line with the selection.
        DbService.Database.Recommendations.UpdateRecommendation(Recommendation);
      }
      // The log entry gets the id and title only after the writes above have succeeded.
      actionItems.EntityId = Recommendation.RecommendationId;
      actionItems.EntityName = Recommendation.Title;
      ActionLogScoped.OutcomeSuccess(actionItems);
      // The parent hears about the save only on success; on failure the dialog stays as it is with
      // the error shown.
      await OnFormSubmit.InvokeAsync((Recommendation, ViewType));
    }
    catch (Exception error)
    {
      Logger.LogError(error, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
      ActionLogScoped.OutcomeError(actionItems, error);
      MessageService.ShowError(error);
    }
  }

  /// <summary>
  /// Sends false to the parent; the returned task is not awaited.
  /// </summary>
  public void HandleOnCloseNewDialog()
  {
    OnCloseDialog.InvokeAsync(false);
  }

  /// <summary>
  /// Maps a stored priority to the enum for the select. A numeric string parses to the member with
  /// that number, so priority 2 gives whichever member has value 2; High is returned only when
  /// parsing fails.
  /// </summary>
  private RecommendationLevel GetRecommendationPriority(int priority)
  {
    if (System.Enum.TryParse(typeof(RecommendationLevel), priority.ToString(), out object value)) {
      return (RecommendationLevel)value;
    }
    else {
      return RecommendationLevel.High;
    }
  }
  /// <summary>
  /// The options carry member names, so the select sends a name such as "High", which is parsed and
  /// stored as its number; a null or unparsable value leaves Priority unchanged.
  /// </summary>
  private void HandleOnPriorityChanged(ChangeEventArgs args)
  {
    if (args != null && args.Value != null && Enum.TryParse(typeof(RecommendationLevel), args.Value.ToString(), out var result))
    {
      Recommendation.Priority = (int)result;
    }
  }

  /// <summary>
  /// An empty selection is ignored. The notebook list and the chosen notebooks are cleared and
  /// rendered first, so the old investigation's multi-select goes away before the new
  /// investigation's notebooks fill it again.
  /// </summary>
  private void HandleOnInvestigationChange(string args)
  {
    if (!string.IsNullOrEmpty(args))
    {
      TargetInvestigation = args;
      NotebookList = new List<ValdetorNotebook>();
      LinkedAnalysis = Array.Empty<string>();

      StateHasChanged();
      if (Guid.TryParse(TargetInvestigation, out var guid))
      {
        var investigation = ApplicationState.ApplicationStateContainer.CurrentProject.FindInvestigationById(guid);
        NotebookList = investigation.NotebookList;
      }
      StateHasChanged();
    }
  }

  /// <summary>
  /// The dialog gets its header, body and footer as render fragments; each fragment method uses its
  /// own fixed range of sequence numbers, so the renderer can match elements between renders.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<SuperDialog>(0);
    builder.AddComponentParameter(1, "Width", "60%");
    builder.AddComponentParameter(2, "IsDialogShown", IsShownDialog);
    builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnCloseNewDialog));
    builder.AddAttribute(4, "Header", new RenderFragment(RenderHeader));
    builder.AddAttribute(8, "Body", new RenderFragment(RenderBody));
    builder.AddAttribute(135, "Footer", new RenderFragment(RenderFooter));
    builder.CloseComponent();
  }

  private void RenderHeader(RenderTreeBuilder builder)
  {
    builder.OpenElement(5, "div");
    builder.AddAttribute(6, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
    builder.AddContent(7, L["Recommendation.ViewTypeHeader", ViewType].Value);
    builder.CloseElement();
  }

  private void RenderBody(RenderTreeBuilder builder)
  {
    // Nothing is drawn in the body until a recommendation exists.
    if (Recommendation == null)
    {
      return;
    }

    builder.OpenElement(9, "div");
    builder.AddAttribute(10, "class", "tw-flex tw-flex-col tw-h-full");

    // Title
    builder.OpenElement(11, "div");
    builder.AddAttribute(12, "class", FormGroupClass);
    builder.OpenElement(13, "label");
    builder.AddAttribute(14, "class", LabelClass);
    builder.AddAttribute(15, "for", "investigationName");
    builder.AddContent(16, L["Recommendation.Title"].Value);
    builder.CloseElement();
    builder.OpenElement(18, "input");
    builder.AddAttribute(19, "id", "recommendationTitle");
    builder.AddAttribute(20, "class", InputClass);
    builder.AddAttribute(21, "type", "text");
    builder.AddAttribute(22, "placeholder", L["Recommendation.EnterTextPlaceholder"].Value);
    // Value, the onchange binder and SetUpdatesAttributeName together form a two-way binding that
    // writes Title when the field changes, not on each keystroke.
    builder.AddAttribute(23, "value", BindConverter.FormatValue(Recommendation.Title));
    builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Recommendation.Title = value, Recommendation.Title));
    builder.SetUpdatesAttributeName("value");
    builder.CloseElement();
    builder.CloseElement();

    // Description
    builder.OpenElement(26, "div");
    builder.AddAttribute(27, "class", "tw-mb-6");
    builder.OpenElement(28, "div");
    builder.AddAttribute(29, "class", "tw-flex tw-h-5/6");
    builder.OpenElement(30, "div");
    builder.AddAttribute(31, "class", "tw-w-full");
    builder.OpenElement(32, "label");
    builder.AddAttribute(33, "class", "tw-font-Poppins tw-font-medium tw-text-sm");
    builder.AddAttribute(34, "for", "investigationDescription");
    builder.AddContent(35, L["Label.Description"].Value);
    builder.CloseElement();
    builder.OpenElement(37, "textarea");
    builder.AddAttribute(38, "type", "text");
    builder.AddAttribute(39, "class", InputClass + " tw-resize-none");
    builder.AddAttribute(40, "id", "recommendationDescription");
    builder.AddAttribute(41, "placeholder", L["Recommendation.EnterDescriptionPlaceholder"].Value);
    builder.AddAttribute(42, "rows", "4");
    builder.AddAttribute(43, "value", BindConverter.FormatValue(Recommendation.Description));
    builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Recommendation.Description = value, Recommendation.Description));
    builder.SetUpdatesAttributeName("value");
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();

    // Date and priority
    builder.OpenElement(46, "div");
    builder.AddAttribute(47, "class", "tw-grid tw-grid-cols-2 tw-gap-4");
    builder.OpenElement(48, "div");
    builder.AddAttribute(49, "class", FormGroupClass);
    builder.OpenElement(50, "label");
    builder.AddAttribute(51, "class", LabelClass);
    builder.AddAttribute(52, "for", "investigationName");
    builder.AddContent(53, L["Recommendation.Date"].Value);
    builder.CloseElement();
    builder.OpenElement(55, "input");
    builder.AddAttribute(56, "id", "recommendation");
    builder.AddAttribute(57, "class", InputClass);
    builder.AddAttribute(58, "type", "date");
    builder.AddAttribute(59, "placeholder", L["Recommendation.EnterTextPlaceholder"].Value);
    // The yyyy-MM-dd invariant format is the one a browser's HTML date input reads and sends.
    builder.AddAttribute(60, "value", BindConverter.FormatValue(Recommendation.RecommendationDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
    builder.AddAttribute(61, "onchange", EventCallback.Factory.CreateBinder(this, (DateOnly value) => Recommendation.RecommendationDate = value, Recommendation.RecommendationDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
    builder.SetUpdatesAttributeName("value");
    builder.CloseElement();
    builder.CloseElement();

    builder.OpenElement(63, "div");
    builder.AddAttribute(64, "class", FormGroupClass);
    builder.OpenElement(65, "label");
    builder.AddAttribute(66, "class", LabelClass);
    builder.AddAttribute(67, "for", "investigationName");
    builder.AddContent(68, L["Recommendation.Priority"].Value);
    builder.CloseElement();
    builder.OpenElement(70, "select");
    builder.AddAttribute(71, "id", "alretFrequency");
    builder.AddAttribute(72, "class", InputClass);
    // The enum value renders as its member name, which matches one of the option values below.
    builder.AddAttribute(73, "value", (object)GetRecommendationPriority(Recommendation.Priority));
    builder.AddAttribute(74, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnPriorityChanged));
    // Adds one option per enum member, using the member name as both value and label.
    foreach (object level in Enum.GetValues(typeof(RecommendationLevel)))
    {
      builder.OpenElement(75, "option");
      builder.AddAttribute(76, "value", level);
      builder.AddContent(77, level);
      builder.CloseElement();
    }
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();

    // External url switch
    builder.OpenElement(79, "div");
    builder.OpenElement(80, "input");
    builder.AddAttribute(81, "type", "checkbox");
    builder.AddAttribute(82, "id", "useExternal");
    // Toggling the box writes UseExternalUrl, and the next render swaps between the URL input and
    // the investigation selector.
    builder.AddAttribute(83, "checked", UseExternalUrl);
    builder.AddAttribute(84, "value", BindConverter.FormatValue(UseExternalUrl));
    builder.AddAttribute(85, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => UseExternalUrl = value, UseExternalUrl));
    builder.SetUpdatesAttributeName("value");
    builder.CloseElement();
    builder.OpenElement(87, "label");
    builder.AddAttribute(88, "class", "form-check-label " + LabelClass);
    builder.AddAttribute(89, "for", "useExternal");
    builder.AddContent(90, L["Recommendation.UseExternalUrl"].Value);
    builder.CloseElement();
    builder.CloseElement();

    if (UseExternalUrl)
    {
      builder.OpenElement(91, "div");
      builder.AddAttribute(92, "class", FormGroupClass);
      builder.OpenElement(93, "label");
      builder.AddAttribute(94, "class", LabelClass);
      builder.AddAttribute(95, "for", "investigationName");
      builder.AddContent(96, L["Recommendation.ExternalUrl"].Value);
      builder.CloseElement();
      builder.OpenElement(98, "input");
      builder.AddAttribute(99, "id", "investigationName");
      builder.AddAttribute(100, "class", InputClass);
      builder.AddAttribute(101, "type", "text");
      builder.AddAttribute(102, "placeholder", L["Recommendation.EnterTextPlaceholder"].Value);
      builder.AddAttribute(103, "value", BindConverter.FormatValue(Recommendation.FindingsUrl));
      builder.AddAttribute(104, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Recommendation.FindingsUrl = value, Recommendation.FindingsUrl));
      builder.SetUpdatesAttributeName("value");
      builder.CloseElement();
      builder.CloseElement();
    }
    else
    {
      builder.OpenElement(105, "div");
      builder.AddAttribute(106, "class", FormGroupClass);
      builder.OpenElement(107, "label");
      builder.AddAttribute(108, "class", LabelClass);
      builder.AddAttribute(109, "for", "investigationName");
      builder.AddContent(110, L["Recommendation.Investigation"].Value);
      builder.CloseElement();
      // Choosing an investigation calls HandleOnInvestigationChange, which reloads the notebook
      // list.
      builder.OpenComponent<SuperSelect<string>>(112);
      builder.AddComponentParameter(113, "Value", TargetInvestigation);
      builder.AddComponentParameter(114, "ValueField", "value");
      builder.AddComponentParameter(115, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnInvestigationChange));
      builder.AddAttribute(116, "ChildContent", new RenderFragment(options =>
      {
        foreach (ValdetorInvestigation investigation in InvestigationList)
        {
          options.OpenElement(117, "option");
          options.AddAttribute(118, "value", investigation.InvestigationId.ToString());
          options.AddContent(119, investigation.Name);
          options.CloseElement();
        }
      }));
      builder.CloseComponent();
      builder.CloseElement();

      // The multi-select appears only when an investigation is chosen and has notebooks; otherwise
      // LinkedAnalysis cannot be changed here.
      if (NotebookList.Any() && !string.IsNullOrEmpty(TargetInvestigation))
      {
        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "class", FormGroupClass);
        builder.OpenElement(122, "label");
        builder.AddAttribute(123, "class", LabelClass);
        builder.AddAttribute(124, "for", "investigationName");
        builder.AddContent(125, L["Recommendation.LinkedAnalysis"].Value);
        builder.CloseElement();
        builder.OpenComponent<SuperMultiSelect<string>>(127);
        builder.AddComponentParameter(128, "ValueField", "value");
        builder.AddComponentParameter(129, "Values", LinkedAnalysis);
        // The array is replaced on each change, and HandleFormSubmit reads it as the set of
        // notebooks to link.
        builder.AddComponentParameter(130, "ValuesChanged", EventCallback.Factory.Create<string[]>(this, (string[] values) => LinkedAnalysis = values));
        builder.AddAttribute(131, "ChildContent", new RenderFragment(options =>
        {
          foreach (ValdetorNotebook notebook in NotebookList)
          {
            options.OpenElement(132, "option");
            options.AddAttribute(133, "value", notebook.NotebookId.ToString());
            options.AddContent(134, notebook.Name);
            options.CloseElement();
          }
        }));
        builder.CloseComponent();
        builder.CloseElement();
      }
    }

    builder.CloseElement();
  }

  /// <summary>
  /// The button label reads Create in Add mode and Save otherwise; both call HandleFormSubmit.
  /// </summary>
  private void RenderFooter(RenderTreeBuilder builder)
  {
    builder.OpenElement(136, "div");
    builder.AddAttribute(137, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
    builder.OpenComponent<SuperButton>(138);
    builder.AddComponentParameter(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleFormSubmit));
    builder.AddAttribute(140, "ChildContent", new RenderFragment(content =>
    {
      if (ViewType == "Add")
      {
        content.OpenElement(141, "span");
        content.AddContent(142, L["Action.Create"].Value);
        content.CloseElement();
        return;
      }
      content.OpenElement(143, "span");
      content.AddContent(144, L["Action.Save"].Value);
      content.CloseElement();
    }));
    builder.CloseComponent();
    builder.CloseElement();
  }
}
