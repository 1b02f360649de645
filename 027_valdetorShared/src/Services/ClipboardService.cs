using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace valdetor.Shared.Services
{
    /// <summary>
    /// Reads and writes the text of the browser's clipboard (navigator.clipboard) of the user's
    /// session.
    /// </summary>
    public class ClipboardService
    {
        private readonly IJSRuntime jsRuntime;

        public ClipboardService(IJSRuntime jsRuntime)
        {
            this.jsRuntime = jsRuntime;
        }

        public ValueTask<string> ReadTextAsync()
        {
            return jsRuntime.InvokeAsync<string>("navigator.clipboard.readText");
        }

        public ValueTask WriteTextAsync(string text)
        {
            return jsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", text);
        }
    }
}
