/*
 * Supplies the code-behind for a case-durations display: it forwards display errors to the view's
 * exception handling and picks a height. The height fills the container when exporting or when on
 * a dashboard, and is fixed otherwise.
 */
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using System;
using valdetor.Studio.Helpers;

namespace valdetor.CalculatorViews.Durations.CaseDurations
{
    public partial class CalculatorCaseDurationsDisplay : ValdetorViewBase, IDisposable
    {
        protected override void OnInitialized()
        {
            BaseBlock block = ExistingBlock;
        }

        #region event

        private void HandleOnDisplayException(Exception ex)
        {
            RaiseException(ex);
        }

        #endregion

        /// <summary>
        /// Example: when neither IsExportMode nor IsDisplayingOnDashboard is set, the result is
        /// "200px". Either flag gives "100%", and export mode is checked first.
        /// </summary>
        private string GetHeight()
        {
            if (IsExportMode)
            {
                return "100%";
            }

            if (IsDisplayingOnDashboard)
            {
                return "100%";
            }

            return "200px";
        }

        #region interface

        public void Dispose()
        {

        }

        #endregion
    }
}
