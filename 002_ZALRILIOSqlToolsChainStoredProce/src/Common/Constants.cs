/*
 * Holds process-wide settings read once from configuration: Load binds the ProceduresToRun section
 * into a list of execution profiles and reads the connection string, run interval and debug flag,
 * which the worker and query runner then read statically.
 */
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using ZALRILIO.SqlTools.ChainStoredProcedures.Models;

namespace ZALRILIO.SqlTools.ChainStoredProcedures.Common
{
    public static class Constants
    {
        public static bool IsDebug { get; private set; }
        public static string? DatabaseConnection { get; private set; }
        public static List<ExecutionProfile> ExecutionProfiles { get; private set; }
        public static int RunEveryXMinutes { get; private set; }

        public const int DefaultCommandTimeoutSeconds = 30;

        public static void Load(IConfiguration configuration)
        {
            ExecutionProfiles = new List<ExecutionProfile>();
            configuration.Bind("ProceduresToRun", ExecutionProfiles);
            DatabaseConnection = configuration["DatabaseConnection"];
            // int.Parse and bool.Parse throw when a key is missing or malformed, so bad
            // configuration stops the host during startup.
            RunEveryXMinutes = int.Parse(configuration["RunEveryXMinutes"]);
            IsDebug = bool.Parse(configuration["IsDebug"]);
        }
    }
}
