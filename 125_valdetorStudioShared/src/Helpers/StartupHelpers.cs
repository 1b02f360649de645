using System;
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using valdetor.Actions;
using valdetor.Blazor.Components.CompressedFileUpload.ServerAPI;
using valdetor.Blazor.Components.CompressedFileUploader;
using valdetor.Blazor.Components.DragDrop;
using valdetor.ComponentBus.Extensions;
using valdetor.DatabaseRepository;
using valdetor.SecretsVault;
using valdetor.Services.Thumbnails;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Bpmn;
using valdetor.Studio.ExportData;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;
using valdetor.Super.Components;

namespace valdetor.Studio.Shared.Helpers
{
	/// <summary>
	/// Start-up steps of the Studio web site that Program runs around its own service set-up.
	/// </summary>
	public static class StartupHelpers
	{
		/// <summary>
		/// Copies every secret of the vault into the configuration under its secret name, so the
		/// settings read later through IConfiguration see them. A secret replaces an app setting of
		/// the same name.
		/// </summary>
		public static void AddSecretsToConfiguation(IConfiguration configuration)
		{
			foreach (var secret in ValdetorSecrets.Instance.SecretList)
			{
				configuration[secret.SecretName] = secret.SecretValue;
			}
			Log.Information($"AddSecretsToConfiguation: {ValdetorSecrets.Instance.SecretList.Count} secrets");
		}

		/// <summary>
		/// Registers the services the shared components inject that Program does not register
		/// itself: the session and server buses, the per-circuit database service, messages,
		/// clipboard, drag and drop, uploads, exports, the BPMN editor interop, thumbnails, the dataset service, the activity-prediction training schedule and deployment, and localization.
		/// </summary>
		public static void ConfigureServices(IServiceCollection services, IConfiguration configuration)
		{
			services.AddLocalization();
			services.AddComponentBus();
			services.AddScoped<ValdetorDbService>();
			services.AddScoped<MessageService>();
			services.AddScoped<SharedComponentData>();
			services.AddScoped<ClipboardService>();
			services.AddScoped<CaptureScreenshotService>();
			services.AddScoped<DragReorderService>();
			services.AddScoped<EntityCopyService>();
			services.AddScoped<ValdetorStorageService>();
			services.AddScoped<ServerSettingsHelper>();
			services.AddScoped<ExportDataJsInterop>();
			services.AddScoped<ExportDataService>();
			services.AddScoped<BPMNIOJsInterop>();
			services.AddScoped<ValdetorBpmnEditorV2Interop>();
			services.AddScoped<DragAndDropService>();
			services.AddScoped<FileUploadService>();
			services.AddScoped<EasyValdetorService>();
			services.AddScoped<UploadTimingLogger>();
			services.AddScoped<ActionLogScopedService>();
			services.AddScoped<SuperApplicationStateContainer>();
			services.AddScoped<ChunksManager>();
			services.AddScoped<ThumbnailService>();
			services.AddScoped<DatasetService>();
			services.AddScoped<ActivityPredictionScheduleService>();
			services.AddScoped<ActivityPredictionDeploymentService>();
		}

		/// <summary>
		/// Empties the valdetor temp directory left by earlier runs. A file or folder that cannot be
		/// removed (still in use) is logged and left; the rest are removed.
		/// </summary>
		public static void CleanTempDirectory()
		{
			var tempDirectory = CyraNexStaticInfo.GetValdetorTempDirectory();
			if (!Directory.Exists(tempDirectory))
			{
				return;
			}
			foreach (var file in Directory.GetFiles(tempDirectory))
			{
				try
				{
					File.Delete(file);
				}
				catch (Exception ex)
				{
					Log.Warning(ex, $"CleanTempDirectory: cannot delete {file}");
				}
			}
			foreach (var directory in Directory.GetDirectories(tempDirectory))
			{
				try
				{
					Directory.Delete(directory, true);
				}
				catch (Exception ex)
				{
					Log.Warning(ex, $"CleanTempDirectory: cannot delete {directory}");
				}
			}
		}
	}
}
