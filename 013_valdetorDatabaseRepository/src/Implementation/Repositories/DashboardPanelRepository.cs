/*
 * Stores, reads and removes dashboard panel rows through the EF Core context held by the
 * permissioned base class. Each add or update tracks the entity, then loads its creator or
 * modifier user navigation, then saves. The NoSave variants leave the pending change in the
 * context for a later SaveChanges call on this repository. Deletes look rows up first and skip ids
 * that match nothing. CopyDashboardPanel builds a new panel from a source and saves it through
 * Add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class DashboardPanelRepository : RepositoryPermissioned<TblDashboardPanel>
    {
        public DashboardPanelRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions) { }

        /// <summary>
        /// Filters by dashboard id and includes the creator and modifier users. A dashboard with no
        /// panels yields an empty array, which the two dashboard-wide delete methods test before
        /// removing.
        /// </summary>
        public TblDashboardPanel[] GetDashBoardsPanels(Guid dashboardId)
        {
            return Context.TblDashboardPanels.Where(p => p.DashboardId == dashboardId).Include(p => p.CreatedByNavigation).Include(p => p.ModifiedByNavigation).ToArray<TblDashboardPanel>();
        }

        public async Task<TblDashboardPanel> AddAsync(TblDashboardPanel tblPanel)
        {
            // An empty id means the repository assigns one. A non-empty id from the caller is kept
            // as is.
            if (tblPanel.DashboardPanelId == Guid.Empty)
                tblPanel.DashboardPanelId = Guid.NewGuid();

            Context.TblDashboardPanels.Add(tblPanel);
            // Once Add has the entity tracked, Load fills CreatedByNavigation from the database
            // using the CreatedBy key, so the returned panel carries its creator.
            Context.Entry(tblPanel).Reference(n => n.CreatedByNavigation).Load();
            await Context.SaveChangesAsync();
            return tblPanel;
        }

        public TblDashboardPanel Add(TblDashboardPanel tblPanel)
        {
            if (tblPanel.DashboardPanelId == Guid.Empty)
                tblPanel.DashboardPanelId = Guid.NewGuid();

            Context.TblDashboardPanels.Add(tblPanel);
            Context.Entry(tblPanel).Reference(n => n.CreatedByNavigation).Load();
            Context.SaveChanges();
            return tblPanel;
        }

        /// <summary>
        /// Nothing is written here. The panel stays pending in the context until SaveChanges on
        /// this repository, or another save on the same context.
        /// </summary>
        public TblDashboardPanel AddNoSave(TblDashboardPanel tblPanel)
        {
            if (tblPanel.DashboardPanelId == Guid.Empty)
                tblPanel.DashboardPanelId = Guid.NewGuid();
            Context.TblDashboardPanels.Add(tblPanel);
            Context.Entry(tblPanel).Reference(n => n.CreatedByNavigation).Load();
            return tblPanel;
        }

        public IEnumerable<TblDashboardPanel> AddAll(IEnumerable<TblDashboardPanel> tblPanels)
        {
            foreach (var panel in tblPanels)
            {
                if (panel.DashboardPanelId == Guid.Empty)
                    panel.DashboardPanelId = Guid.NewGuid();
                // Of the add paths, only this batch stamps DateCreated, using UTC time and
                // overwriting any value the caller set.
                panel.DateCreated = DateTime.UtcNow;
                Context.TblDashboardPanels.Add(panel);
                Context.Entry(panel).Reference(n => n.CreatedByNavigation).Load();
            }
            // One SaveChanges covers the whole batch. The same sequence is returned, with ids now
            // filled in.
            Context.SaveChanges();
            return tblPanels;
        }

        public async Task<IEnumerable<TblDashboardPanel>> AddAllAsync(IEnumerable<TblDashboardPanel> tblPanels)
        {
            foreach (var panel in tblPanels)
            {
                if (panel.DashboardPanelId == Guid.Empty)
                    panel.DashboardPanelId = Guid.NewGuid();
            }
            // Ids are assigned in a first pass, so every panel has a key before AddRange tracks
            // them.
            Context.TblDashboardPanels.AddRange(tblPanels);
            foreach (var panel in tblPanels)
                Context.Entry(panel).Reference(n => n.CreatedByNavigation).Load();
            await Context.SaveChangesAsync();
            return tblPanels;
        }

        public TblDashboardPanel Find(Guid panelGuid)
        {
             return Context.TblDashboardPanels.Include(d => d.CreatedByNavigation).Include(d => d.ModifiedByNavigation).FirstOrDefault(p => p.DashboardPanelId == panelGuid);
        }

        public async Task UpdateAsync(TblDashboardPanel panel)
        {
            // Update marks the whole entity as modified, so every column is written, not only the
            // changed ones. The modifier user is then loaded for the caller.
            Context.TblDashboardPanels.Update(panel);
            Context.Entry(panel).Reference(n => n.ModifiedByNavigation).Load();
            await Context.SaveChangesAsync();
        }

        public void Update(TblDashboardPanel panel)
        {
            Context.TblDashboardPanels.Update(panel);
            Context.Entry(panel).Reference(n => n.ModifiedByNavigation).Load();
            Context.SaveChanges();
        }

        public void UpdateNoSave(TblDashboardPanel panel)
        {
            Context.TblDashboardPanels.Update(panel);
            Context.Entry(panel).Reference(n => n.ModifiedByNavigation).Load();
        }

        /// <summary>
        /// Marks every panel modified and loads each modifier, then saves all of them in a single
        /// call.
        /// </summary>
        public async Task<IEnumerable<TblDashboardPanel>> UpdateAll(IEnumerable<TblDashboardPanel> panels)
        {
            Context.TblDashboardPanels.UpdateRange(panels);
            foreach (var panel in panels)
                Context.Entry(panel).Reference(n => n.ModifiedByNavigation).Load();
            await Context.SaveChangesAsync();
            return panels;
        }

        public async Task Delete(Guid panelGuid)
        {
            // Find includes both user navigations. An unknown id makes this method a no-op that
            // does not save.
            var panel = Find(panelGuid);
            if (panel != null)
            {
                Context.TblDashboardPanels.Remove(panel);
                await Context.SaveChangesAsync();
            }
        }

        public void SaveChanges()
        {
            Context.SaveChanges();
        }

        public async Task DeleteAllInDashboard(Guid dashboardId)
        {
            var panels = GetDashBoardsPanels(dashboardId);
            // SaveChanges is skipped when the dashboard has no panels.
            if (panels.Any())
            {
                Context.TblDashboardPanels.RemoveRange(panels);
                await Context.SaveChangesAsync();
            }
        }

        public void DeleteDashboardPanels(Guid dashboardId)
        {
            var panels = GetDashBoardsPanels(dashboardId);
            if (panels.Length > 0)
            {
                Context.TblDashboardPanels.RemoveRange(panels);
                Context.SaveChanges();
            }
        }

        public void CopyDashboardPanel(TblDashboardPanel tblSourcePanel, Guid destinationDashboardId, Guid destinationBlockId, Guid? createdBy)
        {
            if (tblSourcePanel == null)
                throw new ArgumentNullException(nameof(tblSourcePanel));

            // Column, Row, SizeX, SizeY, Title, Descrition, class name and SpecialSettings are
            // copied. A new id, the destination dashboard and block, and createdBy replace the
            // source values, and modified fields are left unset.
            var tblDestinationPanel = new TblDashboardPanel()
            {                
                BlockId = destinationBlockId,
                Column = tblSourcePanel.Column,
                CreatedBy = createdBy,
                DashboardId = destinationDashboardId,
                DashboardPanelClassname = tblSourcePanel.DashboardPanelClassname,
                DashboardPanelId = Guid.NewGuid(),
                Descrition = tblSourcePanel.Descrition,
                Row = tblSourcePanel.Row,
                SizeX = tblSourcePanel.SizeX,
                SizeY = tblSourcePanel.SizeY,
                SpecialSettings = tblSourcePanel.SpecialSettings,
                Title = tblSourcePanel.Title
            };
            // Add saves immediately and loads the creator, so each copy is one round of writes.
            Add(tblDestinationPanel);
        }

        public async Task DeletePanels(List<Guid> panelIds)
        {
            foreach (var panelId in panelIds) {
                // Runs one query per id and ignores ids that match nothing. A single SaveChanges
                // runs at the end, even when nothing was removed.
                var panel = Context.TblDashboardPanels.FirstOrDefault(x => x.DashboardPanelId == panelId);
                if (panel != null)
                    Context.TblDashboardPanels.Remove(panel);
            }
            await Context.SaveChangesAsync();
        }
    }
}
