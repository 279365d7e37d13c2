/*
 * Builds and runs a host that can run as a Windows service. While services are configured it sets
 * up the global Serilog logger, loads the static settings, optionally sets the Cardiograph
 * endpoint, and registers the query runner and the background worker that calls it.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using System;
using System.IO;
using ZALRILIO.SqlTools.ChainStoredProcedures.Common;
using ZALRILIO.SqlTools.ChainStoredProcedures.Interfaces;

namespace ZALRILIO.SqlTools.ChainStoredProcedures
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
            .UseWindowsService()
            .ConfigureServices((hostContext, services) =>
            {
                ConfigureLogging(hostContext.Configuration);
                // Settings are loaded during service configuration, so they are populated before
                // the Worker's ExecuteAsync reads Constants.
                Constants.Load(hostContext.Configuration);

                if (!string.IsNullOrEmpty(hostContext.Configuration["CardiographUrl"]))
                {
                    Cardiograph.Core.StatsContext.Endpoint = hostContext.Configuration["CardiographUrl"];
                }

                // Registered as transient, but Worker receives one instance in its constructor and
                // reuses it for every run.
                services.AddTransient<IQueryRunnerService, Services.QueryRunnerService>();
                services.AddHostedService<Worker>();
            })
            .UseSerilog();

        private static void ConfigureLogging(IConfiguration configuration)
        {

            // Everything is logged at Verbose except sources under Microsoft, which are held at
            // Information and above; each line carries a correlation id.
            var loggerConfiguration = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Information)
                .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {CorrelationId} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .Enrich.WithCorrelationId();

            // A file sink is added only when a folder is configured; the file is named after the
            // assembly with a _log.txt suffix and rolls over daily.
            if (!string.IsNullOrEmpty(configuration["Logging:FileStorageFolder"]))
            {
                var loggingFolder = configuration["Logging:FileStorageFolder"] ?? "";
                var logPath = Path.Combine(loggingFolder, $"{typeof(Program).Assembly.GetName().Name}_log.txt");
                loggerConfiguration.WriteTo.File(logPath,
                    outputTemplate: "[{Timestamp:HH:mm:ss} {CorrelationId} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                    rollingInterval: RollingInterval.Day).Enrich.WithCorrelationId();
            }

            // UseSerilog with no arguments hands this static logger to the host, so it must be
            // assigned here.
            Log.Logger = loggerConfiguration.CreateLogger();
        }
    }
}
