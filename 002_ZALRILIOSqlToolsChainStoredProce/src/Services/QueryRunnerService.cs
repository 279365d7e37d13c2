/*
 * Runs one stored procedure per call and optionally reports its first value as a metric. Each call
 * opens its own connection, and it returns early when the open fails, in debug mode, or when the
 * procedure name is blank. Otherwise it runs the procedure with a timeout of at least the default
 * and reads the first column of the first row. It submits that value to Cardiograph when the
 * profile enables it and the value parses as a number. SqlExceptions are logged rather than
 * rethrown.
 */
using ZALRILIO.Cardiograph.Core;
using ZALRILIO.Cardiograph.Core.Models;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Threading.Tasks;
using ZALRILIO.SqlTools.ChainStoredProcedures.Common;
using ZALRILIO.SqlTools.ChainStoredProcedures.Interfaces;
using ZALRILIO.SqlTools.ChainStoredProcedures.Models;

namespace ZALRILIO.SqlTools.ChainStoredProcedures.Services
{
    public class QueryRunnerService : IQueryRunnerService
    {
        private readonly ILogger<QueryRunnerService> _logger;

        public QueryRunnerService(ILogger<QueryRunnerService> logger)
        {
            _logger = logger;
        }

        public async Task RunQuery(ExecutionProfile profile)
        {
            // A new connection for each call, disposed when the using block ends, including on the
            // early returns.
            using (var conn = new SqlConnection(Constants.DatabaseConnection))
            {
                _logger.LogInformation("Opening database connection");
                try
                {
                    await conn.OpenAsync();
                }
                catch (SqlException sex)
                {
                    _logger.LogError(sex, "Failure running query");
                    return;
                }

                _logger.LogInformation($"Executing {profile.ProcedureName} with a timeout of {profile.CommandTimeoutSeconds}");

                // In debug mode the connection is still opened, so connectivity is checked, but
                // the procedure is never executed.
                if (Constants.IsDebug)
                {
                    _logger.LogInformation("Skipping execution due to debug mode");
                    return;
                }

                if (string.IsNullOrWhiteSpace(profile.ProcedureName))
                {
                    _logger.LogError("Failure running query");
                    return;
                }

                try
                {
                    using (var command = new SqlCommand(profile.ProcedureName, conn) { CommandType = CommandType.StoredProcedure })
                    {
                        command.CommandTimeout = profile.CommandTimeoutSeconds;
                        // Timeouts at or below the default are raised to it, so the effective
                        // value is never under 30 seconds: 10 becomes 30, while 120 stays 120.
                        if(profile.CommandTimeoutSeconds <= Constants.DefaultCommandTimeoutSeconds)
                        {
                            _logger.LogInformation($"Overriding command timeout to default of {Constants.DefaultCommandTimeoutSeconds} seconds");
                            command.CommandTimeout = Constants.DefaultCommandTimeoutSeconds;
                        }

                        SqlDataReader result = await command.ExecuteReaderAsync();
                        string metricValue = string.Empty;

                        // Only the first column of the first row is read; an empty result set
                        // leaves metricValue as an empty string.
                        while (result.Read())
                        {
                            metricValue = result[0].ToString();
                            break;
                        }

                        _logger.LogInformation("Result: " + metricValue);

                        // An empty or non-numeric result is logged but not submitted.
                        if(profile.EnableCardiograph && double.TryParse(metricValue, out var parsedMetricValue))
                        {
                            _logger.LogInformation("Submitting to Cardiograph");
                            var metric = new Metric(profile.CardiographClientIdentifier, "DataSync", profile.ProcedureName ?? "", parsedMetricValue);
                            metric.Submit();

                            _logger.LogInformation("Done");
                        }
                    }
                }
                catch (SqlException sex)
                {
                    // Only SqlException is caught here; other exceptions reach the worker loop.
                    _logger.LogError(sex, "Failure running query");
                }
            }
        }
    }
}
