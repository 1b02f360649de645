/*
 * Renders a Blazor select element and, after the first render, hands it to the searchSelect
 * function of a JavaScript module together with the field names, the initial value, a .NET object
 * reference and the blank option settings. The script calls back into OnChange when the selection
 * changes and into LoadData when it needs options. LoadData asks SearchFunction for items, trims
 * them to MaxResult and returns them as JSON. InitializeFields fills in missing field names from
 * LabelField. Once the script wrapper exists, each parameter update forwards Disable to it, and
 * disposal tears down the wrapper, the module task and the object reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace valdetor.Super.Components.Select
{
    public class SuperSelect<TItem> : ComponentBase, IAsyncDisposable
    {
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public List<TItem> Data { get; set; }

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public string Value { get; set; }

        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public int? MaxResult { get; set; }

        [Parameter]
        public string CssClass { get; set; }

        [Parameter]
        public string LabelField { get; set; }

        [Parameter]
        public string ValueField { get; set; }

        [Parameter]
        public string SortField { get; set; }

        [Parameter]
        public bool DisableAutoSort { get; set; }

        [Parameter]
        public string SearchField { get; set; }

        [Parameter]
        public Func<string, Task<List<TItem>>> SearchFunction { get; set; }

        [Parameter]
        public bool Disable { get; set; }

        [Parameter]
        public bool AddBlankOption { get; set; }

        [Parameter]
        public string BlankOptionLabel { get; set; }

        /// <summary>
        /// Import task cached per component instance, so the module is imported at most once even
        /// if it is requested again before the import finishes.
        /// </summary>
        private Task<IJSObjectReference> _jsModule;
        private DotNetObjectReference<SuperSelect<TItem>> ObjectRef { get; set; }
        private Selectize Selectize { get; set; }

        private Task<IJSObjectReference> JSModule
        {
            get
            {
                // The ??= starts the import on first access only, and every later access awaits
                // the same task.
                return _jsModule ??= JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/valdetor/Super.Components/js/components.js").AsTask();
            }
        }

        protected override void OnInitialized()
        {
            // A generated Id keeps the "#Id" selector passed to the script unique on the page.
            if (string.IsNullOrEmpty(Id))
            {
                Id = $"select-{Guid.NewGuid()}";
            }
            if (Data == null)
            {
                Data = new List<TItem>();
            }
            if (string.IsNullOrEmpty(Value))
            {
                Value = string.Empty;
            }
            InitializeFields();
        }

        /// <summary>
        /// Runs on every parameter update, but Selectize is only set after the first render, so
        /// before that the disabled state comes from the attribute written in BuildRenderTree.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (string.IsNullOrEmpty(Value))
            {
                Value = string.Empty;
            }
            if (Data == null)
            {
                Data = new List<TItem>();
            }

            if (Selectize != null)
            {
                if (Disable)
                {
                    await Selectize.Disable();
                }
                else
                {
                    await Selectize.Enable();
                }
            }
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                ObjectRef = DotNetObjectReference.Create(this);
                // Field names go in the fixed order label, value, sort, search; with all defaults
                // and auto sort on, the array is ["Name","Name","Name","Name"]. An empty Value
                // sends an empty initial array instead of [""].
                var searchSelect = await (await JSModule).InvokeAsync<IJSObjectReference>("searchSelect", $"#{Id}", new[]
                {
                    LabelField,
                    ValueField,
                    SortField,
                    SearchField
                }, string.IsNullOrEmpty(Value) ? [] : new[]
                {
                    Value
                },ObjectRef, AddBlankOption, BlankOptionLabel);

                Selectize = new Selectize(searchSelect);
            }
        }
        private void InitializeFields()
        {
            if (string.IsNullOrEmpty(LabelField))
            {
                // ValueField, SortField and SearchField fall back to LabelField, so they are
                // assigned after this default is settled.
                LabelField = "Name";
            }
            if (string.IsNullOrEmpty(ValueField))
            {
                ValueField = LabelField;
            }
            // With DisableAutoSort set and no SortField, SortField stays null and null is sent in
            // the script's field array.
            if (string.IsNullOrEmpty(SortField) && !DisableAutoSort)
            {
                SortField = LabelField;
            }
            if (string.IsNullOrEmpty(SearchField))
            {
                SearchField = LabelField;
            }
        }

        [JSInvokable]
        public async void OnChange(string text)
        {
            // Choosing the blank option's label maps to null, so the parent receives null rather
            // than the label text.
            if (AddBlankOption && text.Equals(BlankOptionLabel))
            {
                text = null;
            }
            // Value is updated before the callback so the component and the parent agree when the
            // parent re-renders.
            Value = text;
            await ValueChanged.InvokeAsync(Value);
        }

        [JSInvokable]
        public async Task<string> LoadData(string text)
        {
            // An empty Data list acts as a switch: SearchFunction is never called and null is
            // returned to the script.
            if (Data.Any())
            {
                var data = await FilterDataAsync(text);
                return await Task.FromResult(JsonSerializer.Serialize(data));
            }
            return null;
        }
        private async Task<List<TItem>> FilterDataAsync(string text)
        {
            if (Data.Any())
            {
                // With MaxResult 10 and 25 matches, only the first 10 are returned; a null result
                // becomes an empty list, which serializes to "[]".
                var data = await SearchFunction.Invoke(text);
                if (data != null)
                {
                    if (MaxResult != null)
                    {
                        return data.Take(MaxResult.Value).ToList();
                    }
                    return data;
                }
                return new List<TItem>();
            }
            return null;
        }

        async ValueTask IAsyncDisposable.DisposeAsync()
        {
            // A failure in Destroy is written to the console so the module task and object
            // reference are still released.
            try
            {
                if (Selectize != null)
                {
                    await Selectize.Destroy();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error disposing select. {e.Message}");
            }

            if (JSModule != null)
            {
                JSModule.Dispose();
            }
            if (ObjectRef != null)
            {
                ObjectRef.Dispose();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "id", Id);
            builder.AddAttribute(2, "value", Value);
            builder.AddAttribute(3, "class", CssClass);
            builder.AddAttribute(4, "disabled", Disable);
            // Child content is shown only while Data is empty; the "No Data" option appears only
            // when there is no child content, no data and no value.
            if (ChildContent != null && !Data.Any())
            {
                builder.AddContent(5, ChildContent);
            }
            else if (ChildContent == null && !Data.Any() && string.IsNullOrEmpty(Value))
            {
                builder.OpenElement(6, "option");
                builder.AddContent(7, "No Data");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
