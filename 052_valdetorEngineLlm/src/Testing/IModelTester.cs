using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Llm.Models;

namespace valdetor.Engine.Llm.Testing
{
    /// <summary>
    /// Result status of an individual test
    /// </summary>
    public enum TestStatus
    {
        /// <summary>Test passed successfully</summary>
        Passed,

        /// <summary>Test failed</summary>
        Failed,

        /// <summary>Test was skipped</summary>
        Skipped,

        /// <summary>Test completed with warnings</summary>
        Warning
    }

    /// <summary>
    /// Interface for detecting LLM model capabilities through automated testing
    /// </summary>
    public interface IModelTester
    {
        /// <summary>
        /// Tests a specific model against all basic capabilities
        /// </summary>
        /// <param name="modelId">The model ID to test</param>
        /// <param name="options">Optional test configuration</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Test report with detected capabilities</returns>
        Task<BasicModelTestReport> TestModelAsync(
            string modelId,
            BasicTestOptions options = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Tests a single capability for a model
        /// </summary>
        /// <param name="modelId">The model ID to test</param>
        /// <param name="testName">Name of the test to run</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Test result</returns>
        Task<TestResult> RunSingleTestAsync(
            string modelId,
            string testName,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Detects which capabilities a model supports
        /// </summary>
        /// <param name="modelId">The model ID to test</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Detected capabilities</returns>
        Task<ModelCapabilities> DetectCapabilitiesAsync(
            string modelId,
            CancellationToken cancellationToken = default);
    }
}
