/*
 * Builds and runs the web host. It sets up a console logger, a default listening address, the
 * desktop vault path, Autofac registrations, JWT bearer authentication with an admin policy, the
 * controllers and the hub endpoint. Most services are Autofac singletons. The hub and the
 * messaging service are added to the service collection, which the Autofac factory brings into the
 * same container. Code that reaches services through Program.Container works only after the build
 * callback has set it.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using BusinessLogic;
using BusinessLogic.BusinessObjects;
using BusinessLogic.Features;
using BusinessLogic.Services;
using BusinessLogic.Services.Settings;
using BusinessLogic.Repo;
using BusinessLogic.Services.Spending;
using BusinessObjects;
using DallaVik.Controllers;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using Serilog;

namespace DallaVik;

/// <summary>
/// Starts the back end: Serilog, Autofac as the service provider, the JWT bearer scheme, the
/// controllers and the desktop startup sequence. Listens on port 2020 unless --urls says otherwise.
/// </summary>
public class Program
{
    /// <summary>The Autofac root, set once the container is built; null before.</summary>
    public static ILifetimeScope Container { get; private set; }

    /// <summary>The vault file in DALLAVIK_DATA_DIR; empty outside desktop mode.</summary>
    public static string DesktopVaultPath { get; private set; } = "";

    public static void Main(string[] args)
    {
        // The console logger is set first, so every later startup step can log.
        Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
        var builder = WebApplication.CreateBuilder(args);
        // The "urls" key also picks up --urls and ASPNETCORE_URLS, so the default applies only
        // when neither is given.
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://localhost:2020");

        var dataDir = Environment.GetEnvironmentVariable("DALLAVIK_DATA_DIR");
        // For example, DALLAVIK_DATA_DIR=/data gives /data/vault.db, and an unset variable gives
        // "".
        DesktopVaultPath = string.IsNullOrEmpty(dataDir) ? "" : Path.Combine(dataDir, "vault.db");
        ConnectionHelper.Configure(builder.Configuration);
        // Stays null when --ParentPid is not given.
        SidecarLifetime.ParentPid = builder.Configuration.GetValue<int?>("ParentPid");

        var jwt = JwtSettings.From(builder.Configuration);
        builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
        builder.Host.ConfigureContainer<ContainerBuilder>(container =>
        {
            container.RegisterInstance(jwt);
            // A single MainService instance answers both IMainService and IDataService.
            container.RegisterType<MainService>().As<IMainService>().As<IDataService>().SingleInstance();
            container.RegisterType<LicenseService>().As<ILicenseService>().SingleInstance();
            container.RegisterType<SettingsService>().AsSelf().SingleInstance();
            container.RegisterType<XTradeConfig>().AsSelf().SingleInstance();
            container.RegisterType<FeatureService>().As<IFeatureService>().SingleInstance();
            container.RegisterType<BugReportService>().AsSelf().SingleInstance();
            container.RegisterType<UpdateCheckService>().AsSelf().SingleInstance();
            container.RegisterType<TransactionService>().As<ITransactionService>().SingleInstance();
            container.RegisterType<CategoryService>().As<ICategoryService>().SingleInstance();
            container.RegisterModule<MainServerModule>();
            container.RegisterType<DataService>().SingleInstance();
            container.RegisterType<RatesService>().SingleInstance();
            container.RegisterType<SignalHandler>().As<ISignalHandler>().SingleInstance();
            // Runs once the container is built, before any request. Until then Container is null,
            // which is why XTradeConfig.Self returns null.
            container.RegisterBuildCallback(scope => Container = scope);
        });
        builder.Services.AddSerilog();
        // Tokens must match the configured issuer and audience and be signed with the symmetric
        // key. The other checks keep their defaults.
        builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
            .AddJwtBearer(JwtBearerDefaults.AuthenticationScheme, options => options.TokenValidationParameters = new TokenValidationParameters
            {
                ValidIssuer = jwt.Issuer,
                ValidAudience = jwt.Audience,
                IssuerSigningKey = new SymmetricSecurityKey(jwt.Key)
            });
        // RequestOrigin.IsAdmin reads the same claim.
        builder.Services.AddAuthorization(options => options.AddPolicy("admin", policy => policy.RequireClaim("can_delete", "true")));
        // A reference left out of a request binds to null (the actions leave missing values to their
        // services), so MVC is not to treat non-nullable references as required.
        builder.Services.AddControllers(options =>
        {
            // The filter applies to every controller action.
            options.Filters.Add<ApiExceptionFilter>();
            options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
        }).AddNewtonsoftJson();
        builder.Services.AddHostedService<DesktopStartupHostedService>();
        // As a singleton, the same hub instance serves both the endpoint mapped below and
        // MessagingService.
        builder.Services.AddSingleton<HubMessagingServer>();
        builder.Services.AddSingleton<IMessagingService, MessagingService>();

        var app = builder.Build();
        // Authentication has to run before authorization so that the admin policy can see the
        // caller's claims.
        app.UseAuthentication();
        app.UseAuthorization();
        app.MapControllers();
        // Each request on the hub path is handed to the singleton hub, which then manages that
        // connection.
        app.Map(HubMessagingServer.Path, context => context.RequestServices.GetRequiredService<HubMessagingServer>().HandleAsync(context));
        app.Run();
    }
}
