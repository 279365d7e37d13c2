// Starts the stand-ins for the Cardiograph stats server and for SQL Server on 127.0.0.1.
using System;
using System.IO;
using System.Threading;

namespace StandIns
{
    public static class Program
    {
        /// <summary>
        /// The only argument is the .sql script that fills the SQL Server stand-in's database.
        /// </summary>
        public static void Main(string[] args)
        {
            using (new CardiographStandIn(6578))
            using (new SqlServerStandIn(1433, File.ReadAllText(args[0])))
            {
                Console.WriteLine("Cardiograph stand-in at http://127.0.0.1:6578/sysstats, SQL Server stand-in at 127.0.0.1,1433; Ctrl+C stops them.");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
            }
        }
    }
}
