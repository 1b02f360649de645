using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DataDesigner.Blazor.Models;

namespace valdetor.DataDesigner.Blazor.Services
{
    /// <summary>
    /// The open editor tabs of one user session (registered scoped): which tabs are open, which is
    /// active, which hold unsaved edits, and saving them to their files.
    /// </summary>
    public class MddTabService
    {
        private readonly List<MddTab> _tabs = new List<MddTab>();

        public IReadOnlyList<MddTab> Tabs => _tabs;

        public MddTab? ActiveTab { get; private set; }

        /// <summary>Raised when tabs are opened, closed, activated, marked dirty or saved.</summary>
        public event Action? OnTabsChanged;

        /// <summary>Raised with the tab that became active.</summary>
        public event Action<MddTab>? OnTabActivated;

        /// <summary>Opens a tab for the file, or activates the tab that already shows it.</summary>
        public MddTab OpenFileTab(MddProjectFile projectFile)
        {
            var path = projectFile.FullPath;
            var tab = _tabs.FirstOrDefault(t => t.TabType == MddTabType.File && t.Path == path);
            if (tab == null)
            {
                tab = new MddTab(path, projectFile.Name, MddTabType.File, path) { ProjectFile = projectFile };
                _tabs.Add(tab);
            }
            SetActiveTab(tab);
            return tab;
        }

        /// <summary>Opens the special page under its key, or activates it when already open.</summary>
        public MddTab OpenSpecialTab(string title, string key, MddTabType tabType)
        {
            var tab = _tabs.FirstOrDefault(t => t.TabType == tabType && t.Id == key);
            if (tab == null)
            {
                tab = new MddTab(key, title, tabType);
                _tabs.Add(tab);
            }
            SetActiveTab(tab);
            return tab;
        }

        public void SetActiveTab(MddTab tab)
        {
            ActiveTab = tab;
            OnTabActivated?.Invoke(tab);
            OnTabsChanged?.Invoke();
        }

        /// <summary>
        /// Closes the tab without saving. When it was the active tab, its right neighbour (or else
        /// its left one) becomes active.
        /// </summary>
        public void CloseTab(MddTab tab)
        {
            var index = _tabs.IndexOf(tab);
            if (index < 0) return;
            _tabs.RemoveAt(index);
            if (ActiveTab == tab)
            {
                if (_tabs.Count == 0)
                {
                    ActiveTab = null;
                }
                else
                {
                    SetActiveTab(_tabs[Math.Min(index, _tabs.Count - 1)]);
                    return;
                }
            }
            OnTabsChanged?.Invoke();
        }

        public void CloseAllTabs()
        {
            _tabs.Clear();
            ActiveTab = null;
            OnTabsChanged?.Invoke();
        }

        public void MarkDirty(MddTab tab)
        {
            tab.SetHasChanges(true);
            OnTabsChanged?.Invoke();
        }

        public bool HasDirtyTabs() => _tabs.Any(t => t.HasChanges);

        /// <summary>Writes the tab's text to its file and clears its unsaved flag.</summary>
        public async Task SaveFileAsync(MddTab tab)
        {
            if (tab.ProjectFile == null) return;
            await File.WriteAllTextAsync(tab.ProjectFile.FullPath, tab.ProjectFile.Content ?? "");
            if (tab.HasChanges)
            {
                tab.SetHasChanges(false);
                OnTabsChanged?.Invoke();
            }
        }

        public async Task SaveActiveTabAsync()
        {
            if (ActiveTab != null)
            {
                await SaveFileAsync(ActiveTab);
            }
        }

        public async Task SaveAllAsync()
        {
            foreach (var tab in _tabs.Where(t => t.HasChanges).ToList())
            {
                await SaveFileAsync(tab);
            }
        }
    }
}
