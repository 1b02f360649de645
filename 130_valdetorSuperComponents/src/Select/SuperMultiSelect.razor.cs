/*
 * Renders a select element and turns it into a searchable multi-select through a JavaScript
 * module, keeping the chosen values in step with the parent. OnInitialized fills in defaults. The
 * first OnAfterRenderAsync imports the module and calls searchSelect with the field names, current
 * values and a .NET reference, then wraps the returned object in Selectize for enable, disable and
 * destroy. The script calls back into OnChange when the selection changes and into LoadData when
 * text is typed, and LoadData runs SearchFunction. Disposal destroys the widget and releases every
 * JavaScript reference it holds.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Json;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Super.Components.Select
{
    public class SuperMultiSelect<TItem> : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Caches the import task so the module is requested only once; JSModule fills it on first
        /// use.
        /// </summary>
        private Task<IJSObjectReference>? _jsModule;

        /// <summary>
        /// The same object that Selectize wraps, kept here so DisposeAsync can release it after
        /// destroy has run.
        /// </summary>
        private IJSObjectReference? _selectizeRef;

        [Inject] public required IJSRuntime JSRuntime { get; set; }

        [Parameter] public List<TItem> Data { get; set; }

        [Parameter] public string Id { get; set; }

        [Parameter] public string[] Values { get; set; }

        [Parameter] public EventCallback<string[]> ValuesChanged { get; set; }

        [Parameter] public RenderFragment ChildContent { get; set; }

        [Parameter] public int? MaxResult { get; set; }

        [Parameter] public string CssClass { get; set; }

        [Parameter] public string LabelField { get; set; }

        [Parameter] public string ValueField { get; set; }

        [Parameter] public string SortField { get; set; }

        [Parameter] public string SearchField { get; set; }

        [Parameter] public Func<string, Task<List<TItem>>> SearchFunction { get; set; }

        [Parameter] public bool AddBlankOption { get; set; } = false;

        [Parameter] public string BlankOptionLabel { get; set; }

        [Parameter] public bool Disable { get; set; } = false;

        private DotNetObjectReference<SuperMultiSelect<TItem>> ObjectRef { get; set; }

        /// <summary>
        /// The first read starts the dynamic import and stores the task, so later awaits reuse the
        /// same module.
        /// </summary>
        private Task<IJSObjectReference> JSModule =>
           _jsModule ??= JSRuntime.InvokeAsync<IJSObjectReference>(
               "import", "./_content/valdetor/Super.Components/js/components.js").AsTask();

        private Selectize? Selectize { get; set; }

        protected override void OnInitialized()
        {
            // A generated id is needed because the script finds the element through the CSS
            // selector "#" + Id.
            if (string.IsNullOrEmpty(Id))
                Id = $"select-{Guid.NewGuid()}";

            if (Data == null)
                Data = new List<TItem>();

            if (Values == null)
                Values = Array.Empty<string>();

            InitializeFields();
        }

        /// <summary>
        /// Runs on every parameter update. Once the widget exists, the Disable value is pushed to
        /// it. Before the first render Selectize is null, so only the rendered disabled attribute
        /// applies.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (Values == null)
                Values = Array.Empty<string>();

            if (Data == null)
                Data = new List<TItem>();

            if (Selectize != null)
            {
                if (Disable)
                    await Selectize.Disable();
                else
                    await Selectize.Enable();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                ObjectRef = DotNetObjectReference.Create(this);
                // The field array order is label, value, sort, search. ObjectRef lets the script
                // reach the JSInvokable methods.
                var module = _selectizeRef = await (await JSModule).InvokeAsync<IJSObjectReference>(
                      "searchSelect", "#" + Id, new[] { LabelField, ValueField, SortField, SearchField }, Values, ObjectRef, AddBlankOption, BlankOptionLabel, null);
                Selectize = new Selectize(module);
            }
        }

        private void InitializeFields()
        {
            // ValueField, SortField and SearchField fall back to LabelField, so when none are set
            // all four become "Name".
            if (string.IsNullOrEmpty(LabelField))
                LabelField = "Name";

            if (string.IsNullOrEmpty(ValueField))
                ValueField = LabelField;

            if (string.IsNullOrEmpty(SortField))
                SortField = LabelField;

            if (string.IsNullOrEmpty(SearchField))
                SearchField = LabelField;
        }

        [JSInvokable]
        public async void OnChange(string[] values)
        {
            // Entries equal to BlankOptionLabel become null before the parent is told; for
            // example, ["None","3"] with label "None" becomes [null,"3"].
            if (values.Contains(BlankOptionLabel))
                values = values.Select(v => v.Equals(BlankOptionLabel) ? null : v).ToArray();

            Values = values;

            await ValuesChanged.InvokeAsync(Values);
        }

        [JSInvokable]
        public async Task<string?> LoadData(string text)
        {
            // When Data is empty this returns null without searching. Otherwise the filtered list
            // is serialized to JSON for the script.
            if (Data.Any())
                return JsonSerializer.Serialize(await FilterDataAsync(text));

            return null;
        }

        private async Task<List<TItem>?> FilterDataAsync(string text)
        {
            if (Data.Any())
            {
                var r = await SearchFunction(text);
                if (r is not null)
                {
                    // MaxResult caps the list: 50 results with MaxResult 10 return the first 10. A
                    // null search result becomes an empty list.
                    if (MaxResult.HasValue)
                        return r.Take(MaxResult.Value).ToList();

                    return r;
                }

                return new List<TItem>();
            }

            return null;
        }

        async ValueTask IAsyncDisposable.DisposeAsync()
        {
            try
            {
                // Destroy runs before the reference is disposed because it needs the live object.
                // Any exception is written to the console instead of being thrown.
                if (Selectize != null)
                {
                    await Selectize.Destroy();
                }

                if (_selectizeRef is not null)
                {
                    await _selectizeRef.DisposeAsync();
                }

                if (_jsModule is not null)
                {
                    await (await _jsModule).DisposeAsync();
                }

                ObjectRef?.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error disposing select. " + ex.Message);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "select");
            __builder.AddAttribute(1, "id", Id);
            __builder.AddAttribute(2, "value", Values);
            __builder.AddAttribute(3, "class", CssClass);
            __builder.AddAttribute(4, "disabled", Disable);
            // ChildContent is rendered only while Data is empty. The "No Data" option appears only
            // when there is no child content, data, selected value or blank option.
            if (ChildContent != null && !Data.Any()) {
                __builder.AddContent(5, ChildContent);
            } else if (ChildContent == null && !Data.Any() && !Values.Any() && !AddBlankOption) {
                __builder.OpenElement(6, "option");
                __builder.AddContent(7, "No Data");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
