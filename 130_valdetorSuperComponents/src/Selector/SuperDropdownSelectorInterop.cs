/*
 * Connects a SuperDropdownSelector to a JavaScript module that positions its list, gives it focus
 * and tears it down. The module is imported once, on the first call that needs it, and each call
 * then runs a named JS function with the selector's element ids. Errors are passed to the
 * selector's OnExceptionThrown callback instead of being thrown. Close and DisposeAsync skip
 * JSDisconnectedException, and DisposeAsync runs Close before it releases the module.
 */
using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using valdetor.Types;

namespace valdetor.Super.Components.Selector
{
    public class SuperDropdownSelectorInterop : IAsyncDisposable
    {
        private readonly Lazy<Task<IJSObjectReference>> moduleTask;

        public IJSRuntime JsRuntime { get; }

        public SuperDropdownSelector SelectorInstance { get; }

        public SuperDropdownSelectorInterop(IJSRuntime jsRuntime, SuperDropdownSelector selectorInstance)
        {
            JsRuntime = jsRuntime;
            SelectorInstance = selectorInstance;

            // Lazy puts off the import until first use, and every later call awaits the same task.
            // The URL is built from the navigator's base URI, so it resolves under the app's base
            // path.
            moduleTask = new Lazy<Task<IJSObjectReference>>(() => jsRuntime.InvokeAsync<IJSObjectReference>(
              "import", "" + selectorInstance.Navigator.BaseUri + "_content/valdetor/Super.Components/js/superdropdownselector.js").AsTask());
        }

        public async ValueTask Position()
        {
            try
            {
                var module = await moduleTask.Value;
                await module.InvokeVoidAsync("positionSelectorList", SelectorInstance.SelectorId, SelectorInstance.ListId, SelectorInstance.ContainerId);
            }
            catch (Exception ex)
            {
                await SelectorInstance.OnExceptionThrown.InvokeAsync(ex);
            }
        }

        public async ValueTask Close()
        {
            try
            {
                var module = await moduleTask.Value;
                // The argument order here is container then selector, the reverse of the order
                // passed to positionSelectorList.
                await module.InvokeVoidAsync("disposeSelectorContainer", SelectorInstance.ContainerId, SelectorInstance.SelectorId);
            }
            catch (Exception ex)
            {
                // A disconnected circuit is ignored during close because the browser side is
                // already gone.
                if (!(ex is JSDisconnectedException))
                {
                    await SelectorInstance.OnExceptionThrown.InvokeAsync(ex);
                }
            }
        }

        public async ValueTask DisposeAsync()
        {
            try
            {
                // Runs the JS teardown first, while the module reference is still usable.
                await Close();

                if (moduleTask.IsValueCreated)
                {
                    var module = await moduleTask.Value;
                    await module.DisposeAsync();
                }
            }
            catch (Exception ex)
            {
                if (!(ex is JSDisconnectedException))
                {
                    await SelectorInstance.OnExceptionThrown.InvokeAsync(ex);
                }
            }
        }

        public async ValueTask SetFocus()
        {
            try
            {
                var module = await moduleTask.Value;
                await module.InvokeVoidAsync("setSelectorFocus", SelectorInstance.SelectorId);
            }
            catch (Exception ex)
            {
                await SelectorInstance.OnExceptionThrown.InvokeAsync(ex);
            }
        }
    }
}
