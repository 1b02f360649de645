using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using valdetor.Engine.Actions.Package;
using valdetor.SuperLogging;

namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// Renders process map block images by calling the TypeScript server's canvas rendering API.
/// This is called after SavePackage to add rendered images to the package.
/// </summary>
public static class ProcessMapImageRenderer
{
    /// <summary>
    /// The operator name for CalculatorProcessFollows (Process Map) blocks
    /// </summary>
    private const string ProcessMapOperatorName = "CalculatorProcessFollows";

    /// <summary>
    /// The filename for the rendered image
    /// </summary>
    private const string ImageFileName = "image.png";

    /// <summary>
    /// Default image dimensions
    /// </summary>
    private const int DefaultWidth = 1200;
    private const int DefaultHeight = 900;

    /// <summary>
    /// Renders all process map blocks in the packaged notebooks and adds them to the package folder.
    /// Should be called after SaveActionDataResult succeeds.
    /// </summary>
    /// <param name="packageResult">The result from SaveActionDataResult</param>
    /// <param name="tenantId">Tenant ID for API calls</param>
    /// <param name="projectId">Project ID for API calls</param>
    /// <param name="apiKey">API key for authentication</param>
    /// <param name="baseUrl">Base URL for the TypeScript server (defaults to https://localhost:7330)</param>
    /// <returns>Number of images successfully rendered and added</returns>
    public static async Task<int> RenderProcessMapsAsync(
        SaveActionDataResult packageResult,
        Guid tenantId,
        Guid projectId,
        string apiKey,
        string baseUrl = null)
    {
        // Without a successful package, its execution info and a working folder, there is nowhere
        // to write images, so it renders nothing and returns 0.
        if (!packageResult.Success || packageResult.ActionExecutionInfo == null || packageResult.WorkingDir == null)
        {
            Log.Warning("[ProcessMapImageRenderer] Package result is not valid, skipping process map rendering");
            return 0;
        }

        if (baseUrl == null)
        {
            baseUrl = "https://localhost:7330";
        }

        int renderedCount = 0;

        Log.Information($"[ProcessMapImageRenderer] Starting process map rendering for package");

        // This client gets the header but sends nothing. All requests go through the
        // handler-backed client below.
        using var httpClient = new HttpClient();
        httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {apiKey}");

        // Create handler that accepts self-signed dev certs only from the local machine
        var handler = new HttpClientHandler()
        {
            ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
                errors == System.Net.Security.SslPolicyErrors.None ||
                (message.RequestUri != null && message.RequestUri.IsLoopback)
        };

        // The handler accepts a certificate with policy errors only when the request goes to a
        // loopback address. Any other host still needs a certificate that validates.
        using var client = new HttpClient(handler);
        client.DefaultRequestHeaders.Add("Authorization", $"Bearer {apiKey}");

        // Iterate through all notebooks in the package
        foreach (var notebook in packageResult.ActionExecutionInfo.NotebookInfoList)
        {
            // Only process-map blocks are rendered. Every other operator is skipped without a log
            // entry.
            foreach (var block in notebook.Blocks)
            {
                // Check if this is a process map block
                if (block.OperatorName != ProcessMapOperatorName)
                {
                    continue;
                }

                Log.Information($"[ProcessMapImageRenderer] Rendering process map for block '{block.BlockTitle}' ({block.BlockId})");

                // A failure on one block is logged and the loop moves on, so one bad block never
                // stops the rest. The return value counts only blocks whose image was written.
                try
                {
                    var result = await RenderBlockImageAsync(
                        client,
                        baseUrl,
                        tenantId,
                        projectId,
                        block.BlockId,
                        DefaultWidth,
                        DefaultHeight);

                    if (result.Success && result.ImageBytes != null)
                    {
                        // Create the output directory for this block
                        var blockOutputDir = Path.Combine(
                            packageResult.WorkingDir,
                            "Notebooks",
                            notebook.NotebookId.ToString(),
                            "Blocks",
                            block.BlockId.ToString());

                        // The path mirrors the package layout,
                        // Notebooks/{notebookId}/Blocks/{blockId}. CreateDirectory does nothing if
                        // the folder already exists.
                        Directory.CreateDirectory(blockOutputDir);

                        // Save the image
                        var imagePath = Path.Combine(blockOutputDir, ImageFileName);
                        // This overwrites any earlier image.png for the block, so running it twice
                        // replaces the file rather than adding a second one.
                        await File.WriteAllBytesAsync(imagePath, result.ImageBytes);

                        // Add the image filename to the block's OutputFiles list
                        if (!block.OutputFiles.Contains(ImageFileName))
                        {
                            // The filename check keeps OutputFiles free of duplicates when
                            // rendering runs more than once.
                            block.OutputFiles.Add(ImageFileName);
                        }

                        renderedCount++;
                        Log.Information($"[ProcessMapImageRenderer] Saved process map image: {imagePath} ({result.ImageBytes.Length:N0} bytes)");
                    }
                    else
                    {
                        Log.Warning($"[ProcessMapImageRenderer] Failed to render process map for block '{block.BlockTitle}': {result.Error}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"[ProcessMapImageRenderer] Error rendering process map for block '{block.BlockTitle}'");
                }
            }
        }

        Log.Information($"[ProcessMapImageRenderer] Completed - rendered {renderedCount} process map images");
        return renderedCount;
    }

    /// <summary>
    /// Renders a single block to PNG using the REST API.
    /// </summary>
    private static async Task<RenderResult> RenderBlockImageAsync(
        HttpClient client,
        string baseUrl,
        Guid tenantId,
        Guid projectId,
        Guid blockId,
        int width,
        int height)
    {
        // TrimEnd stops a double slash when baseUrl ends with '/'.
        var url = $"{baseUrl.TrimEnd('/')}/api/{tenantId}/{projectId}/render/block";

        // Only the width is sent. The height parameter never reaches the request.
        var request = new
        {
            blockId = blockId.ToString(),
            width = width
        };

        try
        {
            var response = await client.PostAsJsonAsync(url, request);
            // The body is read before the status check so that error responses can include the
            // server's text.
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                return new RenderResult
                {
                    Success = false,
                    Error = $"HTTP {(int)response.StatusCode}: {content}"
                };
            }

            // The property names are matched as written, case-sensitively, so they must match the
            // server's JSON exactly.
            var responseObj = JsonSerializer.Deserialize<RenderBlockResponse>(content);

            if (responseObj == null)
            {
                return new RenderResult
                {
                    Success = false,
                    Error = "Failed to parse response"
                };
            }

            if (!responseObj.success)
            {
                return new RenderResult
                {
                    Success = false,
                    Error = responseObj.error ?? "Unknown error"
                };
            }

            if (string.IsNullOrEmpty(responseObj.imageBase64))
            {
                return new RenderResult
                {
                    Success = false,
                    Error = "No image data in response"
                };
            }

            // Malformed base64 throws FormatException. The catch below turns it into a failed
            // result.
            var imageBytes = Convert.FromBase64String(responseObj.imageBase64);

            return new RenderResult
            {
                Success = true,
                ImageBytes = imageBytes
            };
        }
        catch (Exception ex)
        {
            // Every failure, including network errors, comes back as Success = false, so callers
            // never have to catch exceptions from this method.
            return new RenderResult
            {
                Success = false,
                Error = ex.Message
            };
        }
    }

    /// <summary>
    /// Result of a render operation
    /// </summary>
    private class RenderResult
    {
        public bool Success { get; set; }
        public byte[] ImageBytes { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Response from the render-block endpoint
    /// </summary>
    private class RenderBlockResponse
    {
        /// <summary>
        /// The lowercase names are needed because the JSON is deserialized without a naming policy.
        /// </summary>
        public bool success { get; set; }
        public string imageBase64 { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public string error { get; set; }
        public string details { get; set; }
    }
}
