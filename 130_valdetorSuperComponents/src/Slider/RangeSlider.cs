/*
 * Wraps a JavaScript object reference and forwards a destroy call to it; Dispose releases the
 * reference when it is not null.
 */
using Microsoft.JSInterop;

namespace valdetor.Super.Components.Slider
{
    public class RangeSlider : IDisposable
    {
        private readonly IJSObjectReference _objectReference;

        public RangeSlider(IJSObjectReference objectReference)
        {
            _objectReference = objectReference;
        }

        public async Task Destroy()
        {
            await _objectReference.InvokeVoidAsync("destroy");
        }

        public void Dispose()
        {
            _objectReference?.DisposeAsync();
        }
    }
}
