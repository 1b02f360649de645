/*
 * Startup helpers run once while the web host is built: they set up Serilog, copy app settings
 * into the static CyraNexStaticInfo, check the license, register authentication and record which
 * runtimes are present. Most of them read or write CyraNexStaticInfo, so the order of calls
 * matters. GetAppSettingsIntoValdetorStatic should run before InitializeSerilog so the logged
 * vault name, level and API URL are filled. The license result and product version are pushed to
 * GlobalLogContext, so log events written after those calls carry them. ServeStaticPage is a
 * separate path: it starts a bare host that only returns one HTML file, for when normal startup
 * cannot continue.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using valdetor.Api.Dto;
using valdetor.Authorization;
using valdetor.DatabaseRepository.Implementation;
using valdetor.IdentityAuthentication.Models;
using valdetor.Blazor.Configuration;
using valdetor.Engine.Licensing;
using valdetor.Engine.Python;
using valdetor.SecretsVault;
using valdetor.Studio.Helpers;
using valdetor.Studio.Types;
using Serilog;
using Serilog.Context;
using Serilog.Core.Enrichers;
using Serilog.Events;
using Serilog.Filters;

namespace valdetor.Blazor.Configuration
{
    public partial class ConfigurationStartupHelper
    {
        /// <summary>
        /// Builds the global Log.Logger with every event sent to the console, a JSON file, a text
        /// file and a GlobalLogSink bound to the given server connection. Every sink is set to
        /// Verbose, so only the logger's minimum level below decides what gets written.
        /// </summary>
        public static void InitializeSerilog(string logDirectory, string logLevel, ServerConnectionService serverConnectionService)
        {
            string logJsonFormat = "weblog-.json";
            string logTextFormat = "weblog-.txt";
            string logDir;
            // In desktop mode the folder is fixed and logDirectory is not used for the path; it
            // still appears in the first log message.
            if (CyraNexStaticInfo.IsDesktop)
            {
                logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "valdetor", "galviZa", "logs", "cyranex");
            }
            else
            {
                logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "valdetor\\" + logDirectory);
            }
            // CreateDirectory also builds missing parent folders, so a first run on a clean
            // machine gets the whole chain.
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }
            // Each file and console sink is wrapped in Async with a buffer of 10000 events, so
            // writing to disk does not block request threads. Both files roll daily, with the date
            // inserted before the extension, and keep at most 31 files or 30 days, whichever
            // removes a file first. The limit of 1073741824 bytes is 1 GiB; with
            // rollOnFileSizeLimit false, a day's file stops growing at that size instead of
            // starting a new file. shared: true lets more than one process write to the same file.
            var config = new LoggerConfiguration()
                            .Enrich.FromLogContext()
                                .Enrich.WithClientIp("x-forwarded-for")
                                .Enrich.WithRequestHeader("User-Agent")
                                .Enrich.WithCorrelationId(addValueIfHeaderAbsence: false, headerName: "x-correlation-id")
                                .Enrich.WithMachineName()
                            .Enrich.FromGlobalLogContext()
                            .WriteTo.Async(logger => logger.Console(), 10000)
                            .WriteTo.Async(logger => logger.File(
                                formatter: new Serilog.Formatting.Compact.RenderedCompactJsonFormatter(),
                                path: Path.Combine(logDir, logJsonFormat),
                                restrictedToMinimumLevel: LogEventLevel.Verbose,
                                rollingInterval: RollingInterval.Day,
                                fileSizeLimitBytes: 1073741824,
                                retainedFileCountLimit: 31,
                                shared: true,
                                rollOnFileSizeLimit: false,
                                retainedFileTimeLimit: TimeSpan.FromDays(30)), 10000)
                            .WriteTo.Async(logger => logger.File(
                                    path: Path.Combine(logDir, logTextFormat),
                                    restrictedToMinimumLevel: LogEventLevel.Verbose,
                                    fileSizeLimitBytes: 1073741824,
                                    rollOnFileSizeLimit: false,
                                    retainedFileTimeLimit: TimeSpan.FromDays(30),
                                    rollingInterval: RollingInterval.Day,
                                    retainedFileCountLimit: 31,
                                    shared: true,
                                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}"), 10000)
                            .WriteTo.Sink(new GlobalLogSink(serverConnectionService), LogEventLevel.Verbose)
                            .Filter.ByExcluding(Matching.FromSource("Microsoft.AspNetCore.Authorization.DefaultAuthorizationService"));
            // Information is the default. Only "debug" or "error", in any letter case, change it,
            // so a value such as "warning" leaves the level at Information.
            config.MinimumLevel.Is(Serilog.Events.LogEventLevel.Information);
            if (!string.IsNullOrEmpty(logLevel))
            {
                if (logLevel.ToLower() == "debug")
                {
                    config.MinimumLevel.Is(Serilog.Events.LogEventLevel.Debug);
                }
                else if (logLevel.ToLower() == "error")
                {
                    config.MinimumLevel.Is(Serilog.Events.LogEventLevel.Error);
                }
            }
            // Assigning Log.Logger replaces the global logger, so log calls made before this point
            // do not reach these sinks.
            Log.Logger = config.CreateLogger();
            Log.Information(logDirectory + " logging initialized");
            Log.Information("VaultName: " + CyraNexStaticInfo.VaultName);
            Log.Information("DefaultLoggingLevel: " + CyraNexStaticInfo.DefaultLoggingLevel);
            Log.Information("ApiBaseUrl: " + CyraNexStaticInfo.ApiBaseUrl);
        }

        /// <summary>
        /// Copies three app settings into CyraNexStaticInfo and fills in defaults for any that are
        /// blank.
        /// </summary>
        public static void GetAppSettingsIntoValdetorStatic(WebApplicationBuilder builder, bool isDesktop)
        {
            CyraNexStaticInfo.VaultName = builder.Configuration["ValdetorVaultName"];
            // Desktop always gets the vault name "Desktop" and ignores the configured value.
            // Otherwise a missing or empty setting falls back to "Enterprise".
            if (isDesktop)
            {
                CyraNexStaticInfo.VaultName = "Desktop";
            }
            else if (string.IsNullOrEmpty(CyraNexStaticInfo.VaultName))
            {
                CyraNexStaticInfo.VaultName = "Enterprise";
            }

            CyraNexStaticInfo.ApiBaseUrl = builder.Configuration["ApiUrl"];
            if (string.IsNullOrEmpty(CyraNexStaticInfo.ApiBaseUrl))
            {
                CyraNexStaticInfo.ApiBaseUrl = "https://api.service.example";
            }
            // Stored as text, not checked here. InitializeSerilog reads a separate logLevel
            // argument and only logs this value.
            string appsettingLoggingLevel = builder.Configuration["DefaultLoggingLevel"];
            if (string.IsNullOrEmpty(appsettingLoggingLevel))
            {
                CyraNexStaticInfo.DefaultLoggingLevel = "Information";
            }
            else
            {
                CyraNexStaticInfo.DefaultLoggingLevel = appsettingLoggingLevel;
            }
        }

        /// <summary>
        /// Both wrappers pass a path under wwwroot to ServeStaticPage, which blocks until that host
        /// stops.
        /// </summary>
        public static void ServeStaticErrorPage(string[] args)
        {
            ServeStaticPage(args, "wwwroot/Error.html");
        }
        public static void ServeStaticLicenseErrorPage(string[] args)
        {
            ServeStaticPage(args, "wwwroot/LicenseError.html");
        }
        /// <summary>
        /// Builds a second, minimal web application from the same args. UseStaticFiles first serves
        /// any wwwroot file that matches the request, such as a stylesheet the page links to. Every
        /// other request reaches the terminal delegate and gets the given page.
        /// </summary>
        public static void ServeStaticPage(string[] args, string staticErrorPagePath)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            app.UseStaticFiles();
            app.Run(async context =>
            {
                context.Response.ContentType = "text/html";
                // Send the file to the client
                await context.Response.SendFileAsync(staticErrorPagePath);
            });
            // Run blocks the calling thread until the host shuts down.
            app.Run();
        }

        /// <summary>
        /// True only when a "--producttype=..." argument has the value "desktop" in any letter
        /// case. A missing argument gives null, which becomes an empty string and so returns false.
        /// </summary>
        public static bool IsDesktop(string[] args)
        {
            string appProductType = GetProductType(args) ?? string.Empty;
            if (appProductType.ToLower() == "desktop")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the text after the first '=' of the first argument that starts with
        /// "--producttype", ignoring case. For example, "--ProductType=Desktop" gives "Desktop" and
        /// "--producttype=a=b" gives "a". An argument that matches but has no '=' is skipped and
        /// the search goes on.
        /// </summary>
        private static string GetProductType(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToLower().StartsWith("--producttype"))
                {
                    string[] parts = args[i].Split('=');
                    if (parts.Length > 1)
                    {
                        return parts[1];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sets up the license for the current product type and returns whether it is valid. On
        /// success it also pushes license details to the global log context and sets MaxLogCases
        /// and IsDemo.
        /// </summary>
        public static bool CheckLicence(bool isDesktop)
        {
            if (isDesktop)
            {
                LicenseHelper.InitializeStudioDesktop(false);
                Log.Information("LicenseHelper.InitializeDesktop");
            }
            else
            {
                LicenseHelper.InitializeStudioEnterprise(false);
                Log.Information("LicenseHelper.InitializeEnterprise");
            }

            // Only update license in connected mode (not in offline mode)
            if (!isDesktop && !CyraNexStaticInfo.IsOfflineMode)
            {
                LicenseHelper.UpdateLicenseAsNeeded();
            }
            LicenseCheckResult isValid = LicenseHelper.IsLicenseValid();
            Log.Information($"IsLicenseValid = {isValid.Success}");
            // On an invalid license the method returns before any log properties are pushed or
            // MaxLogCases and IsDemo are set, so those keep their earlier values.
            if (!isValid.Success)
            {
                return false;
            }

            var currentLicense = LicenseHelper.GetCurrentLicense();
            // The null-conditional calls let a missing license, owner or email push a null value
            // instead of throwing.
            GlobalLogContext.PushProperty("LicenseKey", currentLicense?.Key());
            GlobalLogContext.PushProperty("LicenseEmail", currentLicense?.Owner()?.Email);
            Log.Information("License Location: " + LicenseHelper.LicenseLocation);
            // A missing custom field falls back to 1000. Any value of 1000 or less counts as a
            // demo: a missing field or 1000 gives demo, and 5000 gives a full license.
            CyraNexStaticInfo.MaxLogCases = LicenseHelper.GetCustomFieldAsInt("MaxLogCases") ?? 1000;
            if (CyraNexStaticInfo.MaxLogCases <= 1000)
            {
                CyraNexStaticInfo.IsDemo = true;
            }
            else
            {
                CyraNexStaticInfo.IsDemo = false;
            }

            return true;
        }

        /// <summary>
        /// Records the product version and pushes it to the global log context. If reading it
        /// fails, "-" is stored, so the property is pushed in every case and later code always
        /// finds a non-null value.
        /// </summary>
        public static void SetProductVersion()
        {
            try
            {
                CyraNexStaticInfo.SetProductVersion();
                Log.Information("ProductVersion = " + CyraNexStaticInfo.ProductVersion);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error getting product version");
                CyraNexStaticInfo.ProductVersion = "-";
            }
            GlobalLogContext.PushProperty("ProductVersion", CyraNexStaticInfo.ProductVersion);
        }

        /// <summary>
        /// Registers authorization policies, the custom ValdetorUIAuthentication scheme and its
        /// state provider, then one sign-in mechanism: a cookie scheme for desktop or ASP.NET Core
        /// Identity otherwise. cookieVersion is used only on the Identity path.
        /// </summary>
        public static void ConfigureAuthenticationMode(WebApplicationBuilder builder, string cookieVersion)
        {
            builder.Services.AddCascadingAuthenticationState();

            // Each policy is added under its dictionary key. Two entries with the same name would
            // make AddPolicy overwrite the earlier one.
            var policies = Policies.GetAllPolicies();
            builder.Services.AddAuthorization(config =>
            {
                foreach (var p in policies)
                {
                    config.AddPolicy(p.Key, p.Value);
                }
            });
            Log.Information("AddAuthorization");

            string authenticationMethod;
            if (CyraNexStaticInfo.IsDesktop)
            {
                CyraNexStaticInfo.AuthenticationMethod = AuthenticationType.Desktop;
            }
            else
            {
                // The environment variable overrides the vault secret when it is not blank. Only
                // the vault value is lowercased. Any non-blank value leads to
                // AuthenticationType.Identity; the value is never compared against named options.
                authenticationMethod = ValdetorSecrets.Instance.GetSecretValue("AuthenticationMethod")?.ToLower();
                string environmentAuthenticationMethod = Environment.GetEnvironmentVariable("CYRANEX_AUTHENTICATION_METHOD");
                if (!string.IsNullOrWhiteSpace(environmentAuthenticationMethod))
                {
                    authenticationMethod = environmentAuthenticationMethod; // From environment variables
                }
                // A blank value from both the vault and the environment variable stops startup
                // with an exception, after the error has been logged.
                if (string.IsNullOrWhiteSpace(authenticationMethod))
                {
                    string message = $"Unable to load authentication method \"{authenticationMethod}\". Ensure AuthenticationMethod is set in vault.";
                    Log.Error(message);
                    throw new ArgumentNullException(message);
                }
                CyraNexStaticInfo.AuthenticationMethod = AuthenticationType.Identity;
            }
            builder.Services.AddHttpContextAccessor();
            // The custom scheme and the scoped AuthenticationStateProvider are registered in both
            // modes. The switch below adds the scheme that actually signs users in.
            builder.Services.AddAuthentication()
.AddScheme<ValdetorUIAuthenticationOptions, ValdetorUIAuthenticationHandler>
("ValdetorUIAuthentication", options =>
{
});
            builder.Services.AddScoped<Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider, ValdetorUIAuthenticationProvider>();
            Log.Information("Authentication State Provider: ValdetorUIAuthenticationHandler");

            switch (CyraNexStaticInfo.AuthenticationMethod)
            {
                case AuthenticationType.Desktop:
                    // The login path "/login" is the endpoint mapped by MapDesktopLogin, so the
                    // two must be kept in step.
                    builder.Services.AddAuthentication("Cookies")
                    .AddCookie(x =>
                    {
                        x.LoginPath = "/login";
                        x.AccessDeniedPath = "/unauthorized";   // a page the user's role may not open shows the refusal page
                    });
                    Log.Information("AuthenticationType.Desktop");
                    break;
                case AuthenticationType.Identity:
                    CyraNexStaticInfo.AuthenticationMethod = AuthenticationType.Identity;
                    // Reassigning Identity here does not change the value; the case only calls
                    // ConfigureIdentity.
                    ConfigureIdentity(builder.Services, cookieVersion);
                    Log.Information("AuthenticationType.Identity: Adding Identity");
                    break;
                default:
                    // This default can only be hit if AuthenticationMethod was set to some other
                    // value, since both branches above assign Desktop or Identity.
                    throw new ArgumentNullException("Unable to load authentication method. Ensure AuthenticationMethod is set in vault if not desktop.");
            }
            Log.Information($"AuthenticationMethod : {CyraNexStaticInfo.AuthenticationMethod}");
        }

        /// <summary>
        /// The Desktop cookie scheme's login path: signs the desktop user in with the cookie and
        /// returns to the page asked for (ReturnUrl, else the site's root).
        /// </summary>
        public static void MapDesktopLogin(WebApplication app)
        {
            // Builds the desktop user through ValdetorUIAuthenticationProvider with the request's
            // IHttpContextAccessor and signs it in under the "Cookies" scheme. LocalRedirect only
            // accepts local URLs, so a ReturnUrl that points to another site is rejected instead
            // of followed.
            app.MapGet("/login", async (HttpContext context, [Microsoft.AspNetCore.Mvc.FromQuery(Name = "ReturnUrl")] string? returnUrl) =>
            {
                var desktopUser = new ValdetorUIAuthenticationProvider(context.RequestServices.GetRequiredService<IHttpContextAccessor>()).GetDesktopUser();
                await Microsoft.AspNetCore.Authentication.AuthenticationHttpContextExtensions.SignInAsync(context, CookieAuthenticationDefaults.AuthenticationScheme, desktopUser);
                return Results.LocalRedirect(string.IsNullOrEmpty(returnUrl) ? "/" : returnUrl);
            });
        }

        /// <summary>
        /// Registers ASP.NET Core Identity for the web site's own accounts: the Identity cookies
        /// (named through ValdetorCookieManager with the given version prefix), UserManager and
        /// SignInManager of ApplicationUser, stored in the valdetor database's AspNet tables.
        /// </summary>
        private static void ConfigureIdentity(IServiceCollection services, string cookieVersion)
        {
            // DefaultScheme makes the Identity application cookie authenticate requests.
            // DefaultSignInScheme points external logins at the external cookie.
            // AddIdentityCookies registers both cookies.
            services.AddAuthentication(options =>
            {
                options.DefaultScheme = IdentityConstants.ApplicationScheme;
                options.DefaultSignInScheme = IdentityConstants.ExternalScheme;
            })
            .AddIdentityCookies();
            // The application and external cookies use the same versioned ValdetorCookieManager.
            // An unauthenticated request to a protected page is sent to "/Account/Login".
            services.ConfigureApplicationCookie(options =>
            {
                options.CookieManager = new ValdetorCookieManager(cookieVersion);
                options.LoginPath = "/Account/Login";
            });
            services.ConfigureExternalCookie(options => options.CookieManager = new ValdetorCookieManager(cookieVersion));

            // The connection string is read from ValdetorDatabase.StaticConnectionString when the
            // context's options are built. EnableRetryOnFailure(10) retries transient SQL Server
            // failures up to 10 times.
            services.AddDbContext<ApplicationDbContext>(options =>
                options.UseSqlServer(ValdetorDatabase.StaticConnectionString, x => x.EnableRetryOnFailure(10)));
            // Roles use Guid keys, so ApplicationDbContext's Identity tables must use Guid role
            // ids.
            services.AddIdentityCore<ApplicationUser>()
                .AddRoles<IdentityRole<Guid>>()
                .AddEntityFrameworkStores<ApplicationDbContext>()
                .AddSignInManager()
                .AddDefaultTokenProviders();
        }

        /// <summary>
        /// Adds middleware that reads client IP and User-Agent values for each request, pushes them
        /// onto the Serilog LogContext, and writes them to the console. The request then continues
        /// down the pipeline.
        /// </summary>
        public static void ConfigureLoggingParameters(WebApplication app)
        {
            app.Use(async (context, next) =>
            {
                // Starts as null so that an exception before Push still reaches the finally block.
                // A using statement on a null reference skips Dispose, so the request still goes
                // on.
                IDisposable requestLogContext = null;
                try
                {
                    IPAddress externalIP = context.Connection.RemoteIpAddress;
                    IPAddress clientIP = GetRemoteHostIpAddressUsingXRealIp(context);
                    IPAddress xForwardedFor = GetRemoteHostIpAddressUsingXForwardedFor(context);
                    string userAgent = context.Request.Headers.UserAgent.ToString();
                    // These properties go on the log context for this request only, so log events
                    // written while handling it carry this request's values.
                    requestLogContext = LogContext.Push(
                        new PropertyEnricher("RemoteIP", externalIP),
                        new PropertyEnricher("X-Real-IP", clientIP),
                        new PropertyEnricher("X-Forwarded-For", xForwardedFor),
                        new PropertyEnricher("User-Agent", userAgent));
                    Console.WriteLine($"X-Real-IP: {clientIP}, X-Forwarded-For: {xForwardedFor}, RemoteIP: {externalIP}");
                    Console.WriteLine("User-Agent: " + userAgent);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Cannot get client IP address");
                }
                finally
                {
                    // Disposing after next completes removes the properties only after the rest of
                    // the pipeline has run, so events logged deeper in the request still carry
                    // them.
                    using (requestLogContext)
                    {
                        await next.Invoke(context);
                    }
                }
            });
        }
        
        public static IPAddress GetRemoteHostIpAddressUsingXForwardedFor(HttpContext httpContext)
        {
            IPAddress remoteIp = null;
            string forwardedFor = httpContext.Request.Headers["X-Forwarded-For"].FirstOrDefault();
            if (!string.IsNullOrEmpty(forwardedFor))
            {
                foreach (var s in forwardedFor.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()))
                {
                    bool isValidIP = IPAddress.TryParse(s, out var tempIp) && (tempIp.AddressFamily == AddressFamily.InterNetwork || tempIp.AddressFamily == AddressFamily.InterNetworkV6);
                    if (isValidIP)
                    {
                        remoteIp = tempIp;
                        break;
                    }
                }
            }
            return remoteIp;
        }

        /// <summary>
        /// Returns null when X-Real-IP is absent, does not parse or is not IPv4 or IPv6. Otherwise
        /// it returns the parsed address. The StringValues header is turned into one string before
        /// parsing.
        /// </summary>
        public static IPAddress GetRemoteHostIpAddressUsingXRealIp(HttpContext httpContext)
        {
            IPAddress remoteIp = null;
            if (httpContext.Request.Headers.TryGetValue("X-Real-IP", out StringValues header))
            {
                if (!IPAddress.TryParse(header, out IPAddress xRealIP))
                {
                    return remoteIp;
                }
                if (xRealIP.AddressFamily == AddressFamily.InterNetwork || xRealIP.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    remoteIp = xRealIP;
                }
                return remoteIp;
            }
            return remoteIp;
        }

        /// <summary>
        /// Writes "ServerStarted" to ServerStarted.txt next to the running executable, replacing
        /// any earlier copy. A null process path or folder skips the write. Any failure is only
        /// logged, so startup goes on.
        /// </summary>
        public static void CreateServerStartedFile()
        {
            // Create the ServerStarted.txt file to indicate that the server has started
            try
            {
                // Despite its name, this holds the executable's full file path; its folder is
                // taken on the next lines.
                string directoryName = Process.GetCurrentProcess()?.MainModule?.FileName;
                if (directoryName != null)
                {
                    string wwwRootDirectory = Path.GetDirectoryName(directoryName);
                    if (wwwRootDirectory != null)
                    {
                        string filePath = Path.Combine(wwwRootDirectory, "ServerStarted.txt");
                        File.WriteAllText(filePath, contents: "ServerStarted");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error creating ServerStarted.txt file");
            }
        }

        /// <summary>
        /// Reads two flags from ServerSettingsHelper into CyraNexStaticInfo. If the first read
        /// throws, the second flag is not set and keeps its earlier value.
        /// </summary>
        public static void PopulateAdvanceUploaderSetting()
        {
            try
            {
                ServerSettingsHelper serverSettings = new ServerSettingsHelper();
                CyraNexStaticInfo.AdvanceUploaderDisabled = serverSettings.GetAdvanceUploaderDisabled();
                CyraNexStaticInfo.LocalLlmDisabled = serverSettings.GetLocalLlmDisabled();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error setting AdvanceUploaderDisabled settings");
            }
        }

        /// <summary>
        /// Records whether DockerPythonRunner finds a usable container setup, with its image list,
        /// and whether LocalPythonRunner finds an installed Python. Each check has its own try
        /// block, so a failure in one does not stop the other. A failed check leaves its static
        /// values unchanged.
        /// </summary>
        public static void FillPythonInstalledOptions()
        {
            // Check Docker availability
            try
            {
                var (isAvailable, images, error) = DockerPythonRunner.CheckDockerStatus();
                CyraNexStaticInfo.IsDockerAvailable = isAvailable;
                // The images are copied into an array, so later changes to the returned collection
                // do not show in CyraNexStaticInfo.
                CyraNexStaticInfo.DockerImages = images.ToArray();
                Log.Information($"Docker is available: {isAvailable}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error checking Docker status");
            }

            // Check local Python availability
            try
            {
                var pythonInfo = LocalPythonRunner.GetPythonInfo();
                // Version, exit code and error message are logged before the installed check, so a
                // failed detection still leaves its details in the log.
                Log.Information($"Python info - Version: {pythonInfo.Version}, ExitCode: {pythonInfo.ExitCode}, {pythonInfo.ErrorMessage}");
                if (pythonInfo.IsInstalled)
                {
                    CyraNexStaticInfo.IsLocalPythonAvailable = true;
                    Log.Information("Local Python is available");
                }
                else
                {
                    CyraNexStaticInfo.IsLocalPythonAvailable = false;
                    Log.Information("Local Python is NOT available");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error checking local Python status");
            }
        }
    }
}
