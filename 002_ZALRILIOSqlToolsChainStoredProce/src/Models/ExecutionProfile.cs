/*
 * Describes one stored procedure to run: its name, a command timeout that defaults to the shared
 * constant, and whether its result is submitted to Cardiograph.
 */
using ZALRILIO.SqlTools.ChainStoredProcedures.Common;

namespace ZALRILIO.SqlTools.ChainStoredProcedures.Models
{
    public class ExecutionProfile
    {
        public string? ProcedureName { get; set; }
        public int CommandTimeoutSeconds { get; set; } = Constants.DefaultCommandTimeoutSeconds;

        public bool EnableCardiograph { get; set; } = false;
        public string? CardiographClientIdentifier { get; set; }
    }
}
