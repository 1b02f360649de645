using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.DatasetAttributeView.Components
{
    public partial class ColumnOptionSearchInput : ComponentBase
    {
        private CancellationTokenSource _tokenSource;
        private async Task HandleOnSearch(string args)
        {
            // With null or empty options, no search is started and any pending search is left as
            // it is.
            if (ColumnOptions is not null && ColumnOptions.Any())
            {
                if (_tokenSource is not null)
                {
                    _tokenSource.Cancel();
                }

                // A fresh source per keystroke means only the latest input can reach OnSearch.
                _tokenSource = new();

                try
                {
                    // Each keystroke waits 500 ms before filtering. If a newer keystroke cancels
                    // the token during the wait, the delay throws OperationCanceledException,
                    // which is caught below, and the search never runs.
                    await Task.Delay(500, _tokenSource.Token);
                    await OnSearch.InvokeAsync(
                        ColumnOptions.Where(
                            c => c.Contains(args, StringComparison.CurrentCultureIgnoreCase)));
                }
                catch (OperationCanceledException)
                {
                    // A newer search replaced this one.
                }
            }
        }

        [Parameter]
        public IEnumerable<string> ColumnOptions { get; set; }

        [Parameter]
        public EventCallback<IEnumerable<string>> OnSearch { get; set; }
    }
}
