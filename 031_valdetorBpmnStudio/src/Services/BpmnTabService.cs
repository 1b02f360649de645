using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.BpmnStudio.Services
{
    /// <summary>
    /// The diagrams open as tabs in the BPMN editor for one user session (registered scoped), at
    /// most MaxTabs of them, and which one is active.
    /// </summary>
    public class BpmnTabService
    {
        public const int MaxTabs = 12;

        private readonly List<BpmnTab> _tabs = new List<BpmnTab>();

        public IReadOnlyList<BpmnTab> Tabs => _tabs;

        public Guid? ActiveTabId { get; private set; }

        public BpmnTab? ActiveTab => _tabs.FirstOrDefault(t => t.TabId == ActiveTabId);

        /// <summary>Raised whenever a tab is opened, closed, activated or its details change.</summary>
        public event Action? Changed;

        /// <summary>
        /// Activates the diagram's tab, opening one when it has none. Returns null, opening nothing,
        /// when MaxTabs tabs are already open.
        /// </summary>
        public BpmnTab? OpenOrFocus(Guid diagramId, string name, int revisionNumber, string lifecycleState)
        {
            var tab = _tabs.FirstOrDefault(t => t.DiagramId == diagramId);
            if (tab == null)
            {
                if (_tabs.Count >= MaxTabs)
                {
                    return null;
                }
                tab = new BpmnTab { DiagramId = diagramId, Name = name, RevisionNumber = revisionNumber, LifecycleState = lifecycleState };
                _tabs.Add(tab);
            }
            ActiveTabId = tab.TabId;
            Changed?.Invoke();
            return tab;
        }

        public void SetActive(Guid tabId)
        {
            if (_tabs.Any(t => t.TabId == tabId))
            {
                ActiveTabId = tabId;
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// Closes the tab and returns the id of the tab that is active afterwards (the right
        /// neighbour of a closed active tab, else its left one), or null when no tab is left.
        /// </summary>
        public Guid? CloseTab(Guid tabId)
        {
            var index = _tabs.FindIndex(t => t.TabId == tabId);
            if (index >= 0)
            {
                _tabs.RemoveAt(index);
                if (ActiveTabId == tabId)
                {
                    ActiveTabId = _tabs.Count == 0 ? null : _tabs[Math.Min(index, _tabs.Count - 1)].TabId;
                }
                Changed?.Invoke();
            }
            return ActiveTabId;
        }

        /// <summary>Updates the details given (the others stay as they are).</summary>
        public void UpdateTabMetadata(Guid tabId, string? diagramName = null, int? revisionNumber = null, string? lifecycleState = null)
        {
            var tab = _tabs.FirstOrDefault(t => t.TabId == tabId);
            if (tab == null) return;
            if (diagramName != null) tab.Name = diagramName;
            if (revisionNumber != null) tab.RevisionNumber = revisionNumber.Value;
            if (lifecycleState != null) tab.LifecycleState = lifecycleState;
            Changed?.Invoke();
        }

        public void MarkDirty(Guid tabId, bool isDirty)
        {
            var tab = _tabs.FirstOrDefault(t => t.TabId == tabId);
            if (tab == null || tab.IsDirty == isDirty) return;
            tab.IsDirty = isDirty;
            Changed?.Invoke();
        }
    }
}
