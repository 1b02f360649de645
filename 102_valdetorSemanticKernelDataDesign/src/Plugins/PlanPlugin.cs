using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.DataDesigner.Context;
using System;

namespace valdetor.SemanticKernel.DataDesigner.Plugins
{
    /// <summary>
    /// Plugin providing plan management capabilities for the DataDesigner agent.
    /// Allows the agent to create, read, update, and approve implementation plans.
    /// </summary>
    public partial class PlanPlugin
    {
        private readonly IDataDesignerContext _context;
        private const string PlanFileName = "ImplementationPlan.md";
        private const string DocumentationFolder = "Documentation";

        /// <summary>
        /// Initializes a new instance of the PlanPlugin class.
        /// </summary>
        /// <param name="context">The DataDesigner context for file operations</param>
        public PlanPlugin(IDataDesignerContext context)
        {
            // Every tool dereferences _context without a check, so a null context is rejected
            // here.
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Gets the path to the implementation plan file.
        /// </summary>
        private string? GetPlanPath()
        {
            // A null result means no open project; every caller turns it into an error or status
            // message.
            if (_context.ProjectHelper == null)
            {
                return null;
            }

            // Yields <project dir>/Documentation/ImplementationPlan.md; for example, C:\Proj gives
            // C:\Proj\Documentation\ImplementationPlan.md on Windows.
            return System.IO.Path.Combine(
                System.IO.Path.Combine(_context.ProjectHelper.CurrentProjectDirectoryPath, DocumentationFolder),
                PlanFileName
            );
        }
    }
}
