/*
 * Wraps a JavaScript object reference returned by the select script. Destroy, Disable and Enable
 * each call the script's method of the same lowercase name, and each task completes when that
 * JavaScript call returns. Dispose releases the reference when it is not null.
 */
using Microsoft.JSInterop;

namespace valdetor.Super.Components.Select
{
    public class Selectize: IDisposable
    {
        private readonly IJSObjectReference _objectReference;

        public Selectize(IJSObjectReference objectReference)
        {
            _objectReference = objectReference;
        }

        public async Task Destroy()
        {
            await _objectReference.InvokeVoidAsync("destroy");
        }

        public async Task Disable()
        {
            await _objectReference.InvokeVoidAsync("disable");
        }

        public async Task Enable()
        {
            await _objectReference.InvokeVoidAsync("enable");
        }

        public void Dispose()
        {
            _objectReference?.DisposeAsync();
        }
    }
}
