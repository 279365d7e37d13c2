/*
 * Drives the scheduled runs. Until the host stops, it runs every configured execution profile in
 * list order, one at a time, and then waits RunEveryXMinutes before the next pass. Each pass
 * awaits every run before the delay starts, so the interval counts from the end of a pass, not
 * from its start.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ZALRILIO.SqlTools.ChainStoredProcedures.Common;
using ZALRILIO.SqlTools.ChainStoredProcedures.Interfaces;
using ZALRILIO.SqlTools.ChainStoredProcedures.Models;

namespace ZALRILIO.SqlTools.ChainStoredProcedures
{
    public class Worker : BackgroundService
    {
        private readonly ILogger<Worker> _logger;
        private readonly IQueryRunnerService _queryRunnerService;

        public Worker(ILogger<Worker> logger, IConfiguration configuration,
            IQueryRunnerService queryRunnerService)
        {
            _logger = logger;
            _queryRunnerService = queryRunnerService;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                _logger.LogInformation("Worker running at: {time}", DateTimeOffset.Now);

                foreach(ExecutionProfile profile in Constants.ExecutionProfiles)
                {
                    // An exception other than SqlException propagates out and ends this loop.
                    await _queryRunnerService.RunQuery(profile);
                }

                _logger.LogInformation($"Next run time: {DateTime.Now.Add(TimeSpan.FromMinutes(Constants.RunEveryXMinutes))}");

                // Cancelling the token during the delay throws OperationCanceledException, which
                // ends ExecuteAsync when the host shuts down.
                await Task.Delay(TimeSpan.FromMinutes(Constants.RunEveryXMinutes), stoppingToken);
            }
        }
    }
}
