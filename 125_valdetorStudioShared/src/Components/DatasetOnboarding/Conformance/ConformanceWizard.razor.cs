/*
 * Edits the conformance rules of a dataset enrichment as named groups in a drag-sortable list, and
 * writes them back as blocks of the enrichment's notebook named "Conformance". On first render it
 * loads the dataset's event log to fill the activity options and builds the fixed rule and
 * severity options. It then copies each existing block into a DraggableInputItem keyed by the
 * block id. Edits change the rule objects held in each group's list, removed groups are remembered
 * by id, and drag reordering arrives over the session bus and rebuilds the list in the order the
 * client reports. Submit reconciles the list against the notebook's blocks, saves the notebook and
 * raises OnSave, while Dispose drops the bus subscription taken in OnInitialized.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using valdetor.DatabaseRepository;
using valdetor.Studio.TenantCache;
using valdetor.Studio.Shared.Resources;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Types;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Enrichment;
using valdetor.Shared.Services.Sortable;
using valdetor.Shared.Services;
using valdetor.Studio.Blazor.NaturalLanguageComponents.Selector;
using valdetor.Studio.Shared.Services;


using valdetor.Shared;
using valdetor.ComponentBus;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.Conformance;

public partial class ConformanceWizard : ComponentBase, IDisposable
{
    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required ILogger<ConformanceWizard> Logger { get; set; }

    [Inject]
    public required DatasetService DatasetService { get; set; }

    [Inject]
    public required ISessionBus SessionBus { get; set; }

    [Inject]
    public required DragReorderService ReorderService { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Raised by HandleOnClose, and by submit when no notebook was ever set up.
    /// </summary>
    [Parameter]
    public required EventCallback OnClose { get; set; }
    /// <summary>
    /// Raised only after the notebook has been saved and the saving state cleared.
    /// </summary>
    [Parameter]
    public required EventCallback OnSave { get; set; }

    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// Supplies the enrichment id used to find the dataset, the existing notebook if any, and
    /// receives a newly created notebook on submit.
    /// </summary>
    [Parameter]
    public required ValdetorEnrichment Enrichment { get; set; }

    /// <summary>
    /// Null until the first render has run; then either the stored notebook or a new one not yet
    /// attached to Enrichment.
    /// </summary>
    private ValdetorEnrichmentNotebook? Notebook { get; set; }

    /// <summary>
    /// One rule group in the sortable list. For loaded groups Id is the block's id, and for new
    /// groups it is a fresh Guid, so on submit an Id with no matching block means a block must be
    /// created.
    /// </summary>
    private class DraggableInputItem
    {
        public Guid Id { get; init; }

        /// <summary>
        /// Copied from the block on load; submit ignores it and uses the group's list position
        /// instead.
        /// </summary>
        public decimal Order { get; set; }

        public string? GroupName { get; set; }

        public List<ConformanceRule>? Rules { get; set; }

        public DraggableInputItem()
        {
            Id = Guid.NewGuid();
        }
    }

    /// <summary>
    /// Group whose rules are being edited; AddNewRule and RemoveRule assume one is selected.
    /// </summary>
    private DraggableInputItem? SelectedRule { get; set; }

    private List<DraggableInputItem>? DraggableInputList { get; set; }

    /// <summary>
    /// Ids returned by SessionBus.Subscribe, kept so Dispose can unsubscribe each of them.
    /// </summary>
    public List<Guid>? SubscriptionIds { get; set; }
    
    /// <summary>
    /// Random per instance, so HandleReorderActivities can ignore reorder events raised for other
    /// sortable lists on the same session bus.
    /// </summary>
    private string? ContainerId { get; set; }

    private IEnumerable<SelectorValue>? ValidActivityNames { get; set; }

    private IEnumerable<SelectorValue>? ValidSeverities { get; set; }

    /// <summary>
    /// Guards InitializeReorder so ReorderService.Create runs once while groups exist.
    /// </summary>
    private bool IsReorderInitialized { get; set; }

    private IEnumerable<SelectorValue>? ValidConformanceRules { get; set; }

    private bool Saving { get; set; }

    private bool Loading { get; set; }

    /// <summary>
    /// True when the enrichment had no Conformance notebook; submit then skips block removal and
    /// attaches the notebook.
    /// </summary>
    private bool IsNew { get; set; }

    /// <summary>
    /// Ids of groups removed in this session, including groups never saved; submit skips ids with
    /// no matching block.
    /// </summary>
    private List<Guid>? RemovedRuleGroups { get; set; }

    /// <summary>
    /// Collections are created here, before the first render, so the markup and later handlers can
    /// use them; Loading stays true until the data load after the first render finishes.
    /// </summary>
    protected override void OnInitialized()
    {
        RemovedRuleGroups = new List<Guid>();
        ContainerId = $"{Guid.NewGuid()}";
        DraggableInputList = new List<DraggableInputItem>();
        SubscriptionIds = new List<Guid>
        {
            SessionBus.Subscribe<SortableJSEvent>(HandleReorderActivities)
        };
        Loading = true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                // GenerateLog throws when the dataset or its log is missing, so the catch below is
                // reached before the notebook is set up and Loading stays true.
                await SetDefaultValues();
                InitializeConformanceNotebook();
                Loading = false;
                // Yielding one tick before requesting a render lets the cleared Loading state be
                // drawn; the sortable is created only after that render, and only if there is at
                // least one group.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                if (ContainsRules())
                {
                    await InitializeReorder();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the class and method name and shown to the user rather
                // than rethrown.
                Logger.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex.Message);
            }
        }
    }

    private async Task SetDefaultValues()
    {
        SetValidActivityNames(await GenerateLog());
        SetValidConformanceRules();
        SetValidSeverities();
    }

    private void SetValidActivityNames(valdetor.Engine.Model.Super.SuperLog? log)
    {
        if (log is null)
        {
            return;
        }
        var activityNames = log.ActivityNames;
        // Every option list starts with a placeholder whose value is an empty string; the change
        // handlers treat that empty value as no choice.
        var selectorValues = new List<SelectorValue> {
            new SelectorValue
            {
                DisplayValue = $"(Select Activity Name)",
                Value = ""
            }
        };
        selectorValues.AddRange(activityNames.Select(activity =>
        {
            return new SelectorValue
            {
                DisplayValue = activity,
                Value = activity
            };
        }));
        ValidActivityNames = selectorValues.ToList();
    }

    private void SetValidConformanceRules()
    {
        // Values are enum members, not strings, so GetConformanceRuleValue can match a stored rule
        // with Equals.
        ValidConformanceRules = new List<SelectorValue> {
            new SelectorValue
            {
                DisplayValue = $"(Select Conformance Rule)",
                Value = ""
            },
            new SelectorValue
            {
                DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.EventuallyFollows),
                Value = ConformancRuleEnum.EventuallyFollows
            },
            new SelectorValue
            {
                DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.DirectlyFollows),
                Value = ConformancRuleEnum.DirectlyFollows
            },
            new SelectorValue
            {
                DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.Exist),
                Value = ConformancRuleEnum.Exist
            },
            new SelectorValue
            {
                DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.DoesNotExist),
                Value = ConformancRuleEnum.DoesNotExist
            },
            new SelectorValue
            {
                DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.MoreThanOnce),
                Value = ConformancRuleEnum.MoreThanOnce
            },
            new SelectorValue
            {
                DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.FirstExistSecondNot),
                Value = ConformancRuleEnum.FirstExistSecondNot
            },
            new SelectorValue
            {
                DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.ShouldStartWith),
                Value = ConformancRuleEnum.ShouldStartWith
            },
            new SelectorValue
            {
                DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.ShouldEndWith),
                Value = ConformancRuleEnum.ShouldEndWith
            }
        }.ToList();

    }

    private string GetConformanceRuleDisplayValue(ConformancRuleEnum rule)
    {
        // Any value not listed, such as Unknown, falls back to the "Eventually Follows" label.
        return rule switch
        {
            ConformancRuleEnum.EventuallyFollows => "Eventually Follows",
            ConformancRuleEnum.DirectlyFollows => "Directly Follows",
            ConformancRuleEnum.Exist => "Exist",
            ConformancRuleEnum.DoesNotExist => "Does Not Exist",
            ConformancRuleEnum.MoreThanOnce => "More Than Once",
            ConformancRuleEnum.FirstExistSecondNot => "First Exist, Second Does Not Exist",
            ConformancRuleEnum.ShouldStartWith => "Should Start With",
            ConformancRuleEnum.ShouldEndWith => "Should End With",
            _ => "Eventually Follows",
        };
    }

    private void SetValidSeverities()
    {
        ValidSeverities = new List<SelectorValue> {
            new SelectorValue
            {
                DisplayValue = $"(Select Severity)",
                Value = ""
            },
            new SelectorValue
            {
                DisplayValue = "High",
                Value = SeverityEnum.High
            },
            new SelectorValue
            {
                DisplayValue = "Medium",
                Value = SeverityEnum.Medium
            },
            new SelectorValue
            {
                DisplayValue = "Low",
                Value = SeverityEnum.Low
            },
        }.ToList();
    }

    private async Task<valdetor.Engine.Model.Super.SuperLog?> GenerateLog()
    {
        // Finds the dataset behind the enrichment and fetches its event log; either being null
        // throws, so despite the nullable return type this method does not return null.
        var tblDataset = DatasetService.GetDatasetFromEnrichment(Enrichment.EnrichmentId);
        ArgumentNullException.ThrowIfNull(tblDataset, nameof(tblDataset));
        var eventLog = await ValdetorCache.GetOrLoadLogAsync(tblDataset);
        ArgumentNullException.ThrowIfNull(eventLog, nameof(eventLog));

        return eventLog;
    }

    private void InitializeConformanceNotebook()
    {
        // Looked up by the same name given to a new notebook below, so a notebook created here is
        // found the next time the wizard opens.
        var existingNotebook = Enrichment.FindNotebook("Conformance");
        if (existingNotebook is null)
        {
            IsNew = true;
            Notebook = new ValdetorEnrichmentNotebook()
            {
                EnrichmentNotebookId = Guid.NewGuid(),
                Name = "Conformance",
                Enrichment = Enrichment,
                EngineGenerated = false,
                DateCreated = DateTime.Now
            };
        }
        else
        {
            Notebook = existingNotebook;
            if (Notebook.Blocks is not null)
            {
                foreach (var block in Notebook.Blocks)
                {
                    // A block without an id or title throws, which aborts loading through the
                    // caller's catch.
                    ArgumentNullException.ThrowIfNull(block.EnrichmentBlockId, nameof(block.EnrichmentBlockId));
                    ArgumentNullException.ThrowIfNull(block.Title, nameof(block.Title));
                    // Each block is expected to hold an OperatorConformanceRules; ToList gives the
                    // group its own list, so adding or removing rules here leaves the block's list
                    // untouched until submit replaces its contents.
                    var conformanceOperator = block.Operator as OperatorConformanceRules;

                    DraggableInputList!.Add(new DraggableInputItem
                    {
                        Id = block.EnrichmentBlockId.Value,
                        GroupName = block.Title,
                        Rules = conformanceOperator!.ConformanceRules.ToList(),
                        Order = block.Order,
                    });
                }
                // Selects the first group, or null when the notebook has no blocks.
                HandleOnRuleSelected(DraggableInputList!.FirstOrDefault());
            }
        }
    }

    /// <summary>
    /// Returns false for the single-activity rules; every other value, including DirectlyFollows,
    /// FirstExistSecondNot and Unknown, counts as needing a second activity.
    /// </summary>
    private static bool IsTwoActivityRule(ConformancRuleEnum rule)
    {
        return rule switch
        {
            ConformancRuleEnum.DoesNotExist => false,
            ConformancRuleEnum.Exist => false,
            ConformancRuleEnum.MoreThanOnce => false,
            ConformancRuleEnum.ShouldStartWith => false,
            ConformancRuleEnum.ShouldEndWith => false,
            ConformancRuleEnum.EventuallyFollows => true,
            _ => true,
        };
    }

    /// <summary>
    /// Appends a blank rule to the selected group; it has no RuleGroup until the group name is
    /// edited again.
    /// </summary>
    private void AddNewRule()
    {
        SelectedRule!.Rules!.Add(new ConformanceRule());
    }

    private void RemoveRule(ConformanceRule rule)
    {
        SelectedRule!.Rules!.Remove(rule);
    }

    private async Task InitializeReorder()
    {
        // Creation waits one tick and a render so the newly added group is drawn before
        // ReorderService.Create is given the container id.
        if (!IsReorderInitialized)
        {
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            await ReorderService.Create(ContainerId!);
            IsReorderInitialized = true;
        }
    }

    /// <summary>
    /// A new group starts with one blank rule and is selected straight away; its Order of 0 is
    /// replaced by its list index on submit. Being async void, the caller does not wait for
    /// InitializeReorder.
    /// </summary>
    private async void AddNewGroup()
    {
        var newRule = new ConformanceRule()
        {
        };
        var newItem = new DraggableInputItem()
        {
            GroupName = string.Empty,
            Rules = new List<ConformanceRule>
            {
                newRule
            },
            Order = 0,
        };
        DraggableInputList!.Add(newItem);
        HandleOnRuleSelected(newItem);
        await InitializeReorder();
    }

    private void RemoveGroup(DraggableInputItem inputItem)
    {
        // The index is taken before removal so a neighbour can be selected. With three groups,
        // removing index 2 leaves Count 2, equal to the index, so index 1 (the new last) is
        // selected; removing index 0 selects the group now at 0, formerly second.
        var indexOfRemoved = DraggableInputList!.IndexOf(inputItem);

        // Recorded even for groups never saved; submit finds no block for those and skips them.
        RemovedRuleGroups!.Add(inputItem.Id);
        DraggableInputList!.Remove(inputItem);

        if (DraggableInputList!.Any())
        {
            var nextItem = DraggableInputList.Count == indexOfRemoved
                ? DraggableInputList.ElementAt(indexOfRemoved - 1)
                : DraggableInputList.ElementAt(indexOfRemoved);

            HandleOnRuleSelected(nextItem);
        }
        else
        {
            HandleOnRuleSelected(null);
        }

        // Becomes false once the list is empty, so adding a group later makes InitializeReorder
        // create the sortable again.
        IsReorderInitialized = ContainsRules();
    }

    private bool IsSelectedRule(DraggableInputItem input)
    {
        // Groups are compared by Id, not by reference.
        return SelectedRule is not null && input is not null && SelectedRule.Id == input.Id;
    }

    private bool ContainsRules()
    {
        return DraggableInputList is not null && DraggableInputList.Any();
    }


    private SelectorValue? GetConformanceRuleValue(ConformanceRule rule)
    {
        // These lookups return null when the stored value has no option, for example an activity
        // name absent from the current log; the placeholder's empty string never equals an enum
        // value.
        return ValidConformanceRules!.FirstOrDefault(c => c.Value!.Equals(rule.Rule));
    }

    private SelectorValue? GetActivity1Name(ConformanceRule rule)
    {
        return ValidActivityNames!.FirstOrDefault(c => c.Value!.Equals(rule.Activity1Name));
    }

    private SelectorValue? GetActivity2Name(ConformanceRule rule)
    {
        return ValidActivityNames!.FirstOrDefault(c => c.Value!.Equals(rule.Activity2Name));
    }

    private SelectorValue? GetSeverityValue(ConformanceRule rule)
    {
        return ValidSeverities!.FirstOrDefault(c => c.Value!.Equals(rule.Severity));
    }

    /// <summary>
    /// The selected value is turned into a string and parsed by enum name, so "Exist" sets Exist
    /// and, being a single-activity rule, clears Activity2Name. The placeholder's empty string or
    /// an unparsable value sets Unknown; a null selection changes nothing.
    /// </summary>
    private async Task HandleOnRuleOptionChanged(ConformanceRule rule, SelectorValue? args)
    {
        try
        {
            if (args is not null && args.Value is not null)
            {
                string? value = $"{args.Value}";
                if (!string.IsNullOrEmpty(value))
                {
                    if (Enum.TryParse(value, out ConformancRuleEnum conformanceRule))
                    {
                        rule.Rule = conformanceRule;
                        if (!IsTwoActivityRule(conformanceRule))
                        {
                            rule.Activity2Name = null;
                        }
                    }
                    else
                    {
                        rule.Rule = ConformancRuleEnum.Unknown;
                    }
                }
                else
                {
                    rule.Rule = ConformancRuleEnum.Unknown;
                }
            }
            // Re-render so the view reflects the changed rule and any cleared second activity.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// Stores the value as text; picking the placeholder stores an empty string rather than null.
    /// </summary>
    private void HandleOnActivity1Changed(ConformanceRule rule, SelectorValue? args)
    {
        try
        {
            if (args is not null && args.Value is not null)
            {
                string? value = $"{args.Value}";
                rule.Activity1Name = value;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(ex.Message);
        }
    }

    private void HandleOnActivity2Changed(ConformanceRule rule, SelectorValue? args)
    {
        try
        {
            if (args is not null && args.Value is not null)
            {
                string? value = $"{args.Value}";
                rule.Activity2Name = value;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// Same parsing as the rule handler: a valid name sets that severity, an empty or unparsable
    /// value sets Unknown.
    /// </summary>
    private void HandleOnSeverityChanged(ConformanceRule rule, SelectorValue? args)
    {
        try
        {
            if (args is not null && args.Value is not null)
            {
                string? value = $"{args.Value}";
                if (!string.IsNullOrEmpty(value))
                {
                    if (Enum.TryParse(value, out SeverityEnum severity))
                    {
                        rule.Severity = severity;
                    }
                    else
                    {
                        rule.Severity = SeverityEnum.Unknown;
                    }
                }
                else
                {
                    rule.Severity = SeverityEnum.Unknown;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// The name is written to the group and to each rule it currently holds, so rules stay tagged
    /// with their group name when copied into blocks on submit.
    /// </summary>
    private void HandleOnRuleGroupChanged(DraggableInputItem item, ChangeEventArgs? args)
    {
        try
        {
            if (args is not null && args.Value is not null)
            {
                item.GroupName = $"{args.Value}";
                item.Rules!.ForEach(rule =>
                {
                    rule.RuleGroup = $"{args.Value}";
                });
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// ListData carries the group ids in their new order. Entries that do not parse as Guids or
    /// match no group are dropped, so ids ["b","a"] for groups a and b give the list [b, a].
    /// </summary>
    private void HandleReorderActivities(SortableJSEvent args)
    {
        try
        {
            if (ContainerId == args.ListId)
            {
                var newOrder = args.ListData;
                var orderedList = new List<DraggableInputItem>();
                foreach (var order in newOrder!)
                {
                    var isParsed = Guid.TryParse(order, out var id);
                    if (isParsed)
                    {
                        var draggableItem = DraggableInputList!.FirstOrDefault(c => c.Id == id);
                        if (draggableItem is not null)
                        {
                            orderedList.Add(draggableItem);
                        }
                    }
                }
                // The list is replaced rather than sorted, and no render is requested here.
                DraggableInputList = orderedList;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(ex.Message);
        }
    }

    private async Task HandleOnClose()
    {
        await OnClose.InvokeAsync();
    }

    private async Task HandleOnSubmit()
    {
        if (Notebook is not null)
        {
            // Setting Saving and rendering after a one-tick yield lets the saving state show
            // before the blocks are rebuilt.
            Saving = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            if (!IsNew)
            {
                // Only a stored notebook can hold removed blocks; each found block is taken out of
                // the notebook and deleted from the database's block set by id.
                foreach (var removed in RemovedRuleGroups!)
                {
                    var existingBlock = Notebook.Blocks!.FirstOrDefault(b => b.EnrichmentBlockId == removed);
                    if (existingBlock is not null)
                    {
                        ArgumentNullException.ThrowIfNull(existingBlock.EnrichmentBlockId, nameof(existingBlock.EnrichmentBlockId));
                        Notebook.Blocks!.Remove(existingBlock);
                        DbService.Database.EnrichmentBlocks!.Remove(existingBlock.EnrichmentBlockId.Value);
                    }
                }
            }

            foreach (var item in DraggableInputList!)
            {
                // Groups without a stored block become new blocks appended in list order. A stored
                // block gets its rules replaced wholesale and its title updated. Every block's order
                // is set from its position in the list.
                var existingBlock = Notebook.Blocks!.FirstOrDefault(b => b.EnrichmentBlockId == item.Id);
                if (existingBlock is null)
                {
                    var newOperator = new OperatorConformanceRules();
                    newOperator.ConformanceRules.AddRange(item.Rules!);

                    var newBlock = new EnrichmentBlock(newOperator)
                    {
                        Title = item.GroupName,
                        DateCreated = DateTime.UtcNow,
                    };
                    // The block's order is set after AddLast so it ends up as the group's list
                    // position.
                    Notebook.AddLast(newBlock);
                    newBlock.Order = DraggableInputList.IndexOf(item);
                }
                else
                {
#pragma warning disable IDE0019 // Use pattern matching
                    var conformanceOperator = existingBlock.Operator as OperatorConformanceRules;
#pragma warning restore IDE0019 // Use pattern matching
                    conformanceOperator!.ConformanceRules.Clear();
                    conformanceOperator!.ConformanceRules.AddRange(item.Rules!);
                    existingBlock.Title = item.GroupName;
                    existingBlock.Order = DraggableInputList.IndexOf(item);
                }
            }
            // A new notebook is attached to the enrichment only now, after all its blocks are in
            // place.
            if (IsNew)
            {
                Enrichment.AddNotebook(Notebook);
            }
            // Persists the notebook, then clears the saving state and notifies the parent.
            ApplicationState.SaveDatasetNotebook(Notebook);
            Saving = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            await OnSave.InvokeAsync();
        }
        else
        {
            // No notebook means first-render setup did not complete, so submit just closes.
            await OnClose.InvokeAsync();
        }
    }

    /// <summary>
    /// Async void, so callers continue without waiting; the selection is set at once and the render
    /// follows after a one-tick yield.
    /// </summary>
    private async void HandleOnRuleSelected(DraggableInputItem? args)
    {
        try
        {
            SelectedRule = args;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// Unsubscribes every bus subscription so reorder events stop reaching a disposed component.
    /// </summary>
    public void Dispose()
    {
        SubscriptionIds?.ForEach(x => SessionBus.Unsubscribe(x));
    }
}
