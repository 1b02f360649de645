using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    /// <summary>
    /// The current tenant's API keys (Settings &gt; API Keys): lists them, creates one under a new
    /// name and shows its secret once (the repository hides it on every later read), and deletes
    /// one.
    /// </summary>
    public class APIKeyComponent : ComponentBase
    {
        [CascadingParameter] public ValdetorApplicationState? ApplicationState { get; set; }
        [Inject] public required ValdetorDbService DbService { get; set; }
        [Inject] public required MessageService MessageService { get; set; }

        protected virtual string Title => "API Keys";
        protected TblApiKey[] Keys { get; private set; } = [];
        protected string? NewKeyName { get; set; }
        protected string? CreatedKey { get; private set; }

        protected override void OnInitialized() => LoadKeys();

        protected virtual TblApiKey[] GetKeys() => DbService.Database.ApiKeys.GetAll(ApplicationState?.GetCurrentTenantId() ?? Guid.Empty);

        protected virtual TblApiKey AddKey(string name) =>
            DbService.Database.ApiKeys.CreateAndAddKey(name, ApplicationState?.GetCurrentTenantId() ?? Guid.Empty, ApplicationState?.GetCurrentUserId());

        private void LoadKeys()
        {
            try
            {
                Keys = GetKeys().OrderBy(k => k.Name).ToArray();
            }
            catch (Exception ex)
            {
                MessageService.ShowError("Unable to load API keys.", ex);
            }
        }

        /// <summary>The repository refuses an empty or repeated name; its message is shown.</summary>
        public void CreateKey()
        {
            try
            {
                CreatedKey = AddKey(NewKeyName ?? string.Empty).Key;
                NewKeyName = null;
                LoadKeys();
            }
            catch (ArgumentException ex)
            {
                MessageService.ShowError(ex.Message);
            }
        }

        public void DeleteKey(Guid apiKeyId)
        {
            DbService.Database.ApiKeys.Delete(apiKeyId);
            CreatedKey = null;
            LoadKeys();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");
            builder.OpenElement(2, "h2");
            builder.AddAttribute(3, "class", "tw-py-4 tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(4, Title);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex tw-space-x-2 tw-mb-4");
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "placeholder", "Key name");
            builder.AddAttribute(9, "class", "tw-border tw-border-gray-300 tw-rounded tw-px-2 tw-py-1");
            builder.AddAttribute(10, "value", NewKeyName);
            builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, value => NewKeyName = value, NewKeyName));
            builder.CloseElement();
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "create-key tw-bg-primary tw-text-white tw-rounded tw-px-4 tw-py-1");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateKey));
            builder.AddContent(15, "Create key");
            builder.CloseElement();
            builder.CloseElement();

            if (CreatedKey != null)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "created-key tw-p-3 tw-mb-4 tw-bg-green-50 tw-border tw-border-green-200 tw-rounded tw-text-sm");
                builder.AddContent(18, $"Copy the new key now, it will not be shown again: {CreatedKey}");
                builder.CloseElement();
            }

            builder.OpenElement(19, "table");
            builder.AddAttribute(20, "class", "tw-w-full tw-text-sm");
            builder.AddMarkupContent(21, "<tr><th>Name</th><th>Created</th><th>Last used</th><th></th></tr>");
            foreach (var key in Keys)
            {
                builder.OpenElement(22, "tr");
                builder.SetKey(key.ApiKeyId);
                builder.OpenElement(23, "td");
                builder.AddContent(24, key.Name);
                builder.CloseElement();
                builder.OpenElement(25, "td");
                builder.AddContent(26, key.DateCreated.ToString("g"));
                builder.CloseElement();
                builder.OpenElement(27, "td");
                builder.AddContent(28, key.LastUsed?.ToString("g") ?? "Never");
                builder.CloseElement();
                builder.OpenElement(29, "td");
                builder.OpenElement(30, "button");
                builder.AddAttribute(31, "class", "tw-text-danger");
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteKey(key.ApiKeyId)));
                builder.AddContent(33, "Delete");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
