using Serilog;
using valdetor.DatabaseRepository;
using valdetor.SecretsVault;
using valdetor.Studio.Shared.Services;

namespace valdetor.Studio.Website.Helpers
{
    /// <summary>
    /// The template synchronisation an Enterprise server runs once it has started: the global templates of the
    /// main distribution server are brought into this server's database. The main server is their source, so
    /// it syncs nothing.
    /// </summary>
    public static class TemplateStartupHelper
    {
        public static async Task SyncTemplatesOnStartupAsync(bool isMainServer)
        {
            if (isMainServer)
            {
                Log.Information("Template startup sync skipped: this is the main distribution server");
                return;
            }

            var dbService = new ValdetorDbService();
            dbService.InitFullPermissions(ValdetorSecrets.Instance.SqlConnectionString);
            var count = await new TemplateSyncService(dbService).SyncServerTemplates();
            Log.Information("Template startup sync complete - {TemplateCount} templates synchronized", count);
        }
    }
}
