/*
 * Plain record that carries an analysis, dashboard and dataset through the actions pages: their
 * names, ids, creator and loaded objects. It has no logic, so callers fill and read its settable
 * properties directly.
 */
namespace valdetor.Studio.Shared.Pages.Actions.Components
{
    using valdetor.DatabaseRepository.Models;
    using valdetor.Engine.Blocks;
    using System;
    
    public record ActionsData
    {
        #region Properties

        public string AnalysisName { get; set; }

        public string DashboardName { get; set; }

        public string DatasetName { get; set; }

        public string InvestigationName { get; set; }

        public string CreatedBy { get; set; }

        public Guid AnalysisId { get; set; }

        public Guid DashboardId { get; set; }

        public Guid DatasetId { get; set; }

        /// <summary>
        /// Unlike the other ids, Id is nullable, so an unset value stays null rather than
        /// Guid.Empty.
        /// </summary>
        public Guid? Id { get; set; }

        public ValdetorNotebook Notebook { get; set; }

        public ValdetorDashboard Dashboard { get; set; }

        public TblDataset Dataset { get; set; }

        #endregion
    }
}
