using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using StandIns;
using Xunit;
using ZALRILIO.Cardiograph.Core;
using ZALRILIO.SqlTools.ChainStoredProcedures.Common;
using ZALRILIO.SqlTools.ChainStoredProcedures.Models;
using ZALRILIO.SqlTools.ChainStoredProcedures.Services;
using Program = ZALRILIO.SqlTools.ChainStoredProcedures.Program;

namespace ZALRILIO.Tests
{
    public class WorkerTests : IDisposable
    {
        private readonly CardiographStandIn _cardiograph;
        private readonly SqlServerStandIn _sqlServer;
        private readonly Dictionary<string, string?> _settings;

        public WorkerTests()
        {
            int cardiographPort = Ports.Free();
            _cardiograph = new CardiographStandIn(cardiographPort);
            // Port 0 lets the system choose, and the bound port is read back through Port for the
            // connection string.
            _sqlServer = new SqlServerStandIn(0, File.ReadAllText("procedures.sql"));
            _settings = new Dictionary<string, string?>
            {
                ["DatabaseConnection"] = $"Server=127.0.0.1,{_sqlServer.Port};User Id=test;Password=test;Encrypt=False",
                ["CardiographUrl"] = $"http://127.0.0.1:{cardiographPort}",
                ["RunEveryXMinutes"] = "5",
                ["IsDebug"] = "false",
            };
        }

        public void Dispose()
        {
            _cardiograph.Dispose();
            _sqlServer.Dispose();
            StatsContext.Endpoint = null;
        }

        [Fact]
        public void ShippedSettingsLoadAtStartUp()
        {
            // Building the host from the output folder, without starting it, is enough for the
            // asserts below to find appsettings.json loaded into Constants and StatsContext.
            Program.CreateHostBuilder(new[] { "--contentRoot", AppContext.BaseDirectory }).Build();

            var shipped = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")))!;
            Assert.Equal((int)shipped["RunEveryXMinutes"]!, Constants.RunEveryXMinutes);
            Assert.Equal((bool)shipped["IsDebug"]!, Constants.IsDebug);
            Assert.Equal((string?)shipped["DatabaseConnection"], Constants.DatabaseConnection);
            Assert.Equal(shipped["ProceduresToRun"]!.AsArray().Select(profile => (string?)profile!["ProcedureName"]),
                Constants.ExecutionProfiles.Select(profile => profile.ProcedureName));
            Assert.Equal((string?)shipped["CardiographUrl"] + "/sysstats", StatsContext.Endpoint);
        }

        [Fact]
        public async Task CycleReportsNumericResultsPastAFailedProcedure()
        {
            string[] procedures = { "dbo.OpenOrderCount", "dbo.Missing", "OpenOrderTotal" };
            var args = new List<string> { "--contentRoot", Directory.CreateTempSubdirectory().FullName };
            // Settings go in as --key=value arguments and each profile as
            // --ProceduresToRun:index:field, the configuration form for array entries.
            args.AddRange(_settings.Select(setting => $"--{setting.Key}={setting.Value}"));
            for (int index = 0; index < procedures.Length; index++)
            {
                args.Add($"--ProceduresToRun:{index}:ProcedureName={procedures[index]}");
                args.Add($"--ProceduresToRun:{index}:EnableCardiograph=true");
                args.Add($"--ProceduresToRun:{index}:CardiographClientIdentifier=WORKER-TEST");
            }

            using (IHost host = Program.CreateHostBuilder(args.ToArray()).Build())
            {
                await host.StartAsync();
                // Polls up to 300 times at 100 ms, about 30 seconds, until two metrics arrive,
                // then stops the host.
                for (int wait = 0; wait < 300 && _cardiograph.Received.Count < 2; wait++)
                {
                    await Task.Delay(100);
                }
                await host.StopAsync();
            }

            // Only two metrics are expected, in profile order and named as configured, so the call
            // of dbo.Missing reports nothing and does not keep the third profile from running.
            Assert.Equal(new[] { ("dbo.OpenOrderCount", 3.0), ("OpenOrderTotal", 510.75) },
                _cardiograph.Received.Select(metric => ((string)metric.Body["MetricName"]!, (double)metric.Body["MetricValue"]!)));
            // Each metric is expected to carry the application name DataSync and the profile's
            // client identifier.
            Assert.All(_cardiograph.Received, metric => Assert.Equal(("DataSync", "WORKER-TEST"), ((string?)metric.Body["ApplicationName"], (string?)metric.Body["ClientId"])));
        }

        /// <summary>
        /// Each row is a case that sends no metric: debug mode skips the call, a disabled
        /// Cardiograph still logs the result, and a text result such as a customer name is logged
        /// but not reported. A blank procedure name or a stopped database is logged as a failure.
        /// </summary>
        [Theory]
        [InlineData(true, "dbo.OpenOrderCount", true, "Information: Skipping execution due to debug mode")]
        [InlineData(false, "dbo.OpenOrderCount", false, "Information: Result: 3")]
        [InlineData(false, "dbo.LargestCustomer", true, "Information: Result: Contoso Ltd")]
        [InlineData(false, " ", true, "Error: Failure running query")]
        [InlineData(false, "dbo.OpenOrderCount", true, "Error: Failure running query", true)]
        public async Task ProfileReportsNothing(bool isDebug, string procedure, bool enableCardiograph, string expectedLog, bool databaseDown = false)
        {
            if (databaseDown)
            {
                _sqlServer.Dispose();
            }
            _settings["IsDebug"] = isDebug.ToString();
            // Constants and StatsContext are static, so these tests load them from their own
            // settings before calling the service.
            Constants.Load(new ConfigurationBuilder().AddInMemoryCollection(_settings).Build());
            StatsContext.Endpoint = _settings["CardiographUrl"];
            var logger = new ListLogger();

            await new QueryRunnerService(logger).RunQuery(new ExecutionProfile { ProcedureName = procedure, EnableCardiograph = enableCardiograph });

            Assert.Contains(expectedLog, logger.Lines);
            Assert.Empty(_cardiograph.Received);
        }

        /// <summary>
        /// A timeout of 30 or less is replaced and logged while 31 is kept, and either way the call
        /// still logs a result of 3.
        /// </summary>
        [Theory]
        [InlineData(30, true)]
        [InlineData(31, false)]
        public async Task TimeoutAtOrBelowThirtyBecomesThirty(int timeout, bool overridden)
        {
            Constants.Load(new ConfigurationBuilder().AddInMemoryCollection(_settings).Build());
            var logger = new ListLogger();

            await new QueryRunnerService(logger).RunQuery(new ExecutionProfile { ProcedureName = "OpenOrderCount", CommandTimeoutSeconds = timeout });

            Assert.Equal(overridden, logger.Lines.Contains("Information: Overriding command timeout to default of 30 seconds"));
            Assert.Contains("Information: Result: 3", logger.Lines);
        }

        /// <summary>
        /// Records every entry whatever its level as "Level: message", the form the assertions
        /// match; scopes are not tracked.
        /// </summary>
        private class ListLogger : ILogger<QueryRunnerService>
        {
            public List<string> Lines { get; } = new List<string>();

            public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
            {
                Lines.Add($"{logLevel}: {formatter(state, exception)}");
            }
        }
    }
}
