using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services
{
	/// <summary>
	/// Service for generating investigation thumbnails; screenshot capture is currently a no-op
	/// </summary>
	public static class GenerateThumbnailService
	{
		/// <summary>
		/// Screenshot capture entry point; completes immediately without capturing anything
		/// </summary>
		/// <returns>A completed task</returns>
		public static Task CaptureScreenshot()
		{
			// Returning the cached completed task avoids allocating a new task on each call, and
			// awaiting it finishes synchronously.
			return Task.CompletedTask;
		}

		/// <summary>
		/// Private and not called by any shown member; like the capture method, it only returns an
		/// already completed task.
		/// </summary>
		private static Task CheckAndInitializeService()
		{
			return Task.CompletedTask;
		}
	}
}
