using System;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.Blocks;
using valdetor.Engine.Storage;

namespace valdetor.Services.Thumbnails
{
	/// <summary>
	/// Keeps the screenshots of notebooks and dashboards in the tenant's storage as JPEG files:
	/// thumbnails/{investigationId}/{notebookId}{suffix}.jpg and
	/// thumbnails/dashboards/{dashboardId}{suffix}.jpg. The suffix tells sizes apart ("-400" for the
	/// small image, none for the full one).
	/// </summary>
	public class ThumbnailService
	{
		private const string ThumbnailDirectory = "thumbnails";

		public static string GetNotebookFilename(Guid investigationId, Guid notebookId, string suffix)
		{
			return $"{ThumbnailDirectory}/{investigationId}/{notebookId}{suffix}.jpg";
		}

		public static string GetDashboardFilename(Guid dashboardId, string suffix)
		{
			return $"{ThumbnailDirectory}/dashboards/{dashboardId}{suffix}.jpg";
		}

		/// <summary>Saves an image given as a data URL or as bare base64 text.</summary>
		public Task SaveThumbnailToBlob(string imageUrl, ValdetorNotebook notebook, ValdetorInvestigation investigation, string tenantName, string suffix)
		{
			return SaveImageAsync(tenantName, GetNotebookFilename(investigation.InvestigationId, notebook.NotebookId, suffix), imageUrl);
		}

		public Task SaveDashboardThumbnailToBlob(string imageUrl, Guid dashboardId, string tenantName, string suffix)
		{
			return SaveImageAsync(tenantName, GetDashboardFilename(dashboardId, suffix), imageUrl);
		}

		/// <summary>Removes the full-size image and the one with the given suffix.</summary>
		public void DeleteNotebookThumbnail(ValdetorNotebook notebook, ValdetorInvestigation investigation, string tenantName, string suffix)
		{
			var storage = ValdetorStorageHelper.GetTenantStorage();
			storage.DeleteIfExists(tenantName.ToLowerInvariant(), GetNotebookFilename(investigation.InvestigationId, notebook.NotebookId, null));
			storage.DeleteIfExists(tenantName.ToLowerInvariant(), GetNotebookFilename(investigation.InvestigationId, notebook.NotebookId, suffix));
		}

		public void DeleteDashboardThumbnail(Guid dashboardId, string tenantName, string suffix)
		{
			var storage = ValdetorStorageHelper.GetTenantStorage();
			storage.DeleteIfExists(tenantName.ToLowerInvariant(), GetDashboardFilename(dashboardId, null));
			storage.DeleteIfExists(tenantName.ToLowerInvariant(), GetDashboardFilename(dashboardId, suffix));
		}

		/// <summary>Removes the images of every notebook of the investigation.</summary>
		public Task DeleteInvestigationThumbnails(Guid investigationId, string tenantName)
		{
			ValdetorStorageHelper.GetTenantStorage().DeleteDirectoryIfExists(tenantName.ToLowerInvariant(), $"{ThumbnailDirectory}/{investigationId}");
			return Task.CompletedTask;
		}

		/// <summary>The stored image as a data URL, or null when the notebook has none.</summary>
		public string GetAnalysisThumbnailUrl(string tenantName, Guid investigationId, Guid notebookId, string suffix)
		{
			return GetImageUrl(tenantName, GetNotebookFilename(investigationId, notebookId, suffix));
		}

		/// <summary>The stored image as a data URL, or null when the dashboard has none.</summary>
		public string GetDashboardThumbnailUrl(string tenantName, Guid dashboardId, string suffix)
		{
			return GetImageUrl(tenantName, GetDashboardFilename(dashboardId, suffix));
		}

		private static string GetImageUrl(string tenantName, string filename)
		{
			var storage = ValdetorStorageHelper.GetTenantStorage();
			if (!storage.FileExists(tenantName.ToLowerInvariant(), filename))
			{
				return null;
			}

			return "data:image/jpeg;base64," + Convert.ToBase64String(storage.ReadAllBytes(tenantName.ToLowerInvariant(), filename));
		}

		private static Task SaveImageAsync(string tenantName, string filename, string imageUrl)
		{
			var bytes = Convert.FromBase64String(imageUrl.Split(',').Last());
			return ValdetorStorageHelper.GetTenantStorage().SaveBytesAsync(tenantName.ToLowerInvariant(), filename, bytes);
		}
	}
}
