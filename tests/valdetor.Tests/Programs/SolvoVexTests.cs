namespace valdetor.Tests.Programs;

/// <summary>
/// solvoVex (138) as its user starts it: `--console` runs its hosted service in the foreground,
/// whose background service does one cycle of the studio's jobs at once.
/// </summary>
public class SolvoVexTests
{
    [Fact]
    public async Task Console_StartsItsService_DisablesAnExpiredTenant_AndStopsOnCtrlC()
    {
        using var run = new ProgramRun("138_solvoVex", "solvoVex");
        run.Secrets.AddOrUpdateSecret("Enterprise:OfflineMode", "true");
        var tenant = await run.Database.AsSystem().Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        tenant.ExpirationDate = DateTime.UtcNow.AddDays(-1);
        await run.Database.AsSystem().Tenants.UpdateTenantAsync(tenant);

        var process = run.Start("--console");
        Assert.True(run.WaitFor("SERVICE STARTED SUCCESSFULLY", TimeSpan.FromMinutes(1)), run.Text());
        Assert.True(run.WaitFor("Tenant expiration check: 1 tenant(s) disabled", TimeSpan.FromSeconds(30)), run.Text());
        ProgramRun.Interrupt(process);

        Assert.True(process.WaitForExit(TimeSpan.FromSeconds(30)), run.Text());
        process.WaitForExit(); // the timed wait does not wait for the last output lines to be read
        Assert.Equal(0, process.ExitCode);
        Assert.Contains("SERVICE STOPPED", run.Text());
        Assert.Contains("synchronization skipped (offline mode)", run.Text());
        Assert.True(run.Database.AsSystem().Tenants.AdminGetTenantById(tenant.TenantId).TenantDisabled);
    }

    [Fact]
    public void Console_NoVaultName_DoesNotStart()
    {
        using var run = new ProgramRun("138_solvoVex", "solvoVex", vaultName: "");

        var output = run.Run("--console");

        Assert.Contains("Unable to load vault name", output);
        Assert.DoesNotContain("SERVICE STARTED", output);
    }

    [Fact]
    public void Console_EndsItsServicesStart_SoTheHostReportsItStarted()
    {
        using var run = new ProgramRun("138_solvoVex", "solvoVex");
        run.Secrets.AddOrUpdateSecret("Enterprise:OfflineMode", "true");

        var process = run.Start("--console");
        Assert.True(run.WaitFor("Application started", TimeSpan.FromMinutes(1)), run.Text());
        ProgramRun.Interrupt(process);

        Assert.True(process.WaitForExit(TimeSpan.FromSeconds(30)), run.Text());
    }
}
