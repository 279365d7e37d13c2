/*
 * Runs a document through the Cardiograph library from the command line. It points the shared
 * endpoint at the first argument and sends a NEW and then a COMPLETE event under one correlation
 * id. It then checks that an ERROR event without a SubType fails validation and sends a
 * KilobytesPerSecond metric, printing each validation and submit result. An ArgumentException,
 * such as the one an empty client id raises, is printed instead of ending the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRILIO.Cardiograph.Core;
using ZALRILIO.Cardiograph.Core.Helper;
using ZALRILIO.Cardiograph.Core.Models;

namespace CardiographExample
{
    /// <summary>
    /// Sends a document's NEW and COMPLETE events and a metric, as a caller of the library would.
    /// Arguments: the Cardiograph endpoint base, then the client id.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            StatsContext.Endpoint = args[0];
            // StoreNewDate keeps its marker as Data/<correlation id>.txt under the current
            // directory, as the tests show, so the folder is created before it is called.
            Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "Data"));
            string correlationId = Guid.NewGuid().ToString();
            try
            {
                var created = new EventEntry(args[1])
                {
                    ApplicationName = "CardiographExample",
                    Type = EventType.NEW,
                    CorrelationId = correlationId,
                };
                created.AdditionalFields.User = "jane.doe";
                created.MachineId = Environment.MachineName;
                created.AdditionalFields.BatchName = "Batch-42";
                created.AdditionalFields.DocumentNumber = "INV-1001";
                created.AdditionalFields.InvoiceLines = new List<EventInvoiceLine> { new EventInvoiceLine { IsFullyMatched = true }, new EventInvoiceLine() };
                created.StoreNewDate();
                Console.WriteLine($"NEW valid: {created.Validate()}, submit: {created.Submit()}");
                // Per the tests, 10:06:59 rounds to 10:00 while 10:07:00 rounds to 10:15.
                Console.WriteLine($"Event date to the quarter hour: {created.EventDate.RoundToNearestFifteen():yyyy-MM-dd HH:mm}");

                var completed = new EventEntry(args[1])
                {
                    ApplicationName = "CardiographExample",
                    Type = EventType.COMPLETE,
                    CorrelationId = correlationId,
                };
                // After these two calls the NEW marker file is gone, as the tests check, and
                // TimeFromNew holds the minutes since StoreNewDate.
                completed.SetTimeFromNew();
                completed.HandleCompleted();
                Console.WriteLine($"COMPLETE valid: {completed.Validate()}, minutes from NEW: {completed.TimeFromNew:0.000}, submit: {completed.Submit()}");

                // An ERROR event needs a SubType to validate, so this prints False.
                var error = new EventEntry(args[1]) { Type = EventType.ERROR };
                Console.WriteLine($"ERROR without SubType valid: {error.Validate()}");

                var metric = new Metric(args[1], "CardiographExample", "UploadSpeed", 512.5, MetricUnit.KilobytesPerSecond);
                Console.WriteLine($"Metric in {metric.ParsedMetricUnit} valid: {metric.Validate()}, submit: {metric.Submit()}");
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
