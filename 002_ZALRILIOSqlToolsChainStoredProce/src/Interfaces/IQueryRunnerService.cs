/*
 * Declares the single asynchronous operation that runs one execution profile against the database.
 */
using System.Threading.Tasks;
using ZALRILIO.SqlTools.ChainStoredProcedures.Models;

namespace ZALRILIO.SqlTools.ChainStoredProcedures.Interfaces
{
    public interface IQueryRunnerService
    {
        Task RunQuery(ExecutionProfile profile);
    }
}
