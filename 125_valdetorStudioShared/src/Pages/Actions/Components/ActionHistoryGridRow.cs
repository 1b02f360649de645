/*
 * Holds one row of an action execution history grid: a parent log entry and its step entries, plus
 * UI state for selection and for collapse, which starts collapsed.
 */
using valdetor.DatabaseRepository.Models;
using System;
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Pages.Actions.Components
{
    public record ActionHistoryGridRow
    {
        public ActionHistoryGridRow()
        {
            // Each row gets a fresh random Id that is unrelated to the logs it holds.
            Id = System.Guid.NewGuid();
        }

        public Guid Id { get; private set; }

        public bool Collapsed { get; set; } = true;

        public bool Selected { get; set; } = false;

        public TblActionExecutionLog ParentLog { get; set; } = null;

        public List<TblActionExecutionLog> LogSteps { get; set; } = new();
    }
}
