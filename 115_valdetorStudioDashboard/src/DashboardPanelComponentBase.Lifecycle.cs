using System;
using System.Collections.Generic;
using valdetor.Shared.Events;

namespace valdetor.Studio.Dashboard
{
    public abstract partial class DashboardPanelComponentBase
    {
        /// <summary>
        /// Wires the panel's event handlers, all released in Dispose: the session's chart and panel
        /// refresh events and its dashboard block's execution, which also seeds HasExecuted.
        /// </summary>
        protected override void OnInitialized()
        {
            Subscriptions?.ForEach(x => SessionBus.Unsubscribe(x));
            Subscriptions = new List<Guid>
            {
                SessionBus.Subscribe<RefreshValdetorChartsEvents>(OnRefreshChartsEvent),
                SessionBus.Subscribe<RefreshDashboardPanelEvent>(OnRefreshDashboardPanelEvent),
            };
            SubscribeToDashboardBlockExecuteEvent();
        }
    }
}
