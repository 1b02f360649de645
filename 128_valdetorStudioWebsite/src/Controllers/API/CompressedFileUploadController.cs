using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using valdetor.Blazor.Components.CompressedFileUpload.ServerAPI;

namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// The endpoints the compressed file uploader's script posts to (FileUploadComponent's "internal/CompressedFileUpload"):
    /// each chunk, then the join of the chunks into the file; both are the ChunksManager's work.
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("internal/CompressedFileUpload")]
    public class CompressedFileUploadController : ControllerBase
    {
        private readonly ChunksManager chunksManager;

        public CompressedFileUploadController(ChunksManager chunksManager)
        {
            this.chunksManager = chunksManager;
        }

        [HttpPost("ReceiveFileChunk")]
        public async Task<IActionResult> ReceiveFileChunk()
        {
            await chunksManager.ReceiveFileChunkAsync(Request);
            return Ok();
        }

        [HttpPost("JoinChunks")]
        public IActionResult JoinChunks()
        {
            return Ok(chunksManager.JoinChunks(Request));
        }
    }
}
