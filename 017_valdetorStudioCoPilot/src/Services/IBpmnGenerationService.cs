using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.CoPilot.Services
{
    /// <summary>
    /// Service for generating BPMN diagrams using AI.
    /// </summary>
    public interface IBpmnGenerationService
    {
        /// <summary>
        /// Generates a BPMN diagram from the given request.
        /// </summary>
        /// <param name="request">The BPMN generation request containing activities, connections, and options.</param>
        /// <param name="cancellationToken">Cancellation token for the request.</param>
        /// <returns>The generation result containing the BPMN XML or an error.</returns>
        Task<BpmnGenerationResult> GenerateAsync(BpmnGenerationRequest request, CancellationToken cancellationToken = default);
    }
}
