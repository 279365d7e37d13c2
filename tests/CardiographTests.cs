using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using StandIns;
using Xunit;
using ZALRILIO.Cardiograph.Core;
using ZALRILIO.Cardiograph.Core.Helper;
using ZALRILIO.Cardiograph.Core.Models;

namespace ZALRILIO.Tests
{
    public class CardiographTests : IDisposable
    {
        private readonly int _port = Ports.Free();
        private readonly CardiographStandIn _server;

        public CardiographTests()
        {
            _server = new CardiographStandIn(_port);
            StatsContext.Endpoint = $"http://127.0.0.1:{_port}";
        }

        public void Dispose()
        {
            _server.Dispose();
            StatsContext.Endpoint = null;
        }

        [Fact]
        public void SubmittedEventArrivesAsJson()
        {
            var entry = new EventEntry("CLIENT-1") { Type = EventType.NEW, MachineId = "host-1" };
            entry.AdditionalFields.User = "jane.doe";
            entry.AdditionalFields.InvoiceLines = new List<EventInvoiceLine> { new EventInvoiceLine(), new EventInvoiceLine() };

            Assert.Equal("OK", entry.Submit());

            var (route, body) = Assert.Single(_server.Received);
            Assert.Equal("event", route);
            Assert.Equal("NEW", (string?)body["EventTypeString"]);
            // User and MachineId are expected to arrive as 32 uppercase hex characters rather than
            // as set, and the two invoice lines as a LineCount of 2.
            Assert.Matches("^[0-9A-F]{32}$", (string?)body["AdditionalFields"]!["User"]);
            Assert.Matches("^[0-9A-F]{32}$", (string?)body["MachineId"]);
            Assert.Equal(2, (int)body["AdditionalFields"]!["LineCount"]!);
        }

        [Fact]
        public void SubmittedMetricGoesToMetricRoute()
        {
            var metric = new Metric("CLIENT-1", "App", "Speed", 12.5, MetricUnit.KilobytesPerSecond);

            Assert.Equal("OK", metric.Submit());

            var (route, body) = Assert.Single(_server.Received);
            Assert.Equal("metric", route);
            Assert.Equal(12.5, (double)body["MetricValue"]!);
            Assert.Equal("Kilobytes/Second", (string?)body["ParsedMetricUnit"]);
        }

        [Fact]
        public void FailedSubmitReturnsText()
        {
            StatsContext.Endpoint = $"http://127.0.0.1:{_port}/elsewhere";
            Assert.StartsWith("NotFound - ", new EventEntry("CLIENT-1").Submit());

            StatsContext.Endpoint = $"http://127.0.0.1:{Ports.Free()}";
            Assert.Contains("refused", new Metric("CLIENT-1", "App", "Speed", 1).Submit());
            Assert.Empty(_server.Received);
        }

        [Fact]
        public void ValidateRules()
        {
            Assert.Throws<ArgumentException>(() => new EventEntry(""));
            var entry = new EventEntry("CLIENT-1") { Type = EventType.ERROR };
            Assert.False(entry.Validate());
            // With SubType set, an ERROR validates even without a ClientId, yet VERIFIED with the
            // same fields does not.
            entry.SubType = "Timeout";
            entry.ClientId = null;
            Assert.True(entry.Validate());
            entry.Type = EventType.VERIFIED;
            Assert.False(entry.Validate());

            Assert.True(new Metric(null, "App", "Speed", 1).Validate());
            Assert.False(new Metric("CLIENT-1", "", "Speed", 1).Validate());
            Assert.False(new Metric("CLIENT-1", "App", null, 1).Validate());
        }

        [Fact]
        public void TimeFromNewCountsFromTheNewMarker()
        {
            Directory.CreateDirectory("Data");
            string correlationId = Guid.NewGuid().ToString();
            string marker = Path.Combine("Data", $"{correlationId}.txt");
            new EventEntry("CLIENT-1") { CorrelationId = correlationId }.StoreNewDate();
            Assert.True(File.Exists(marker));
            // A 50 ms pause is about 0.0008 minutes, inside the asserted range of 0.0005 to 1,
            // which shows TimeFromNew counts in minutes.
            Thread.Sleep(50);

            var completed = new EventEntry("CLIENT-1") { CorrelationId = correlationId };
            completed.SetTimeFromNew();
            completed.HandleCompleted();

            Assert.InRange(completed.TimeFromNew, 0.0005, 1);
            Assert.False(File.Exists(marker));
        }

        /// <summary>
        /// The cases put the cut at a whole 7 minutes past a quarter: 10:06:59 goes down to 10:00,
        /// 10:07:00 up to 10:15, and 23:55 on the last day of January rolls over into the next day
        /// and month.
        /// </summary>
        [Theory]
        [InlineData("2026-03-10 10:06:59", "2026-03-10 10:00")]
        [InlineData("2026-03-10 10:07:00", "2026-03-10 10:15")]
        [InlineData("2026-03-10 10:22:00", "2026-03-10 10:30")]
        [InlineData("2026-03-10 10:51:59", "2026-03-10 10:45")]
        [InlineData("2026-03-10 10:52:00", "2026-03-10 11:00")]
        [InlineData("2026-01-31 23:55:00", "2026-02-01 00:00")]
        public void RoundToNearestFifteen(string input, string expected)
        {
            Assert.Equal(DateTime.Parse(expected), DateTime.Parse(input).RoundToNearestFifteen());
        }

        [Fact]
        public void EndpointDefaultsAndAppendsSysstats()
        {
            // Null falls back to the localhost default, and any value set reads back with
            // /sysstats appended.
            StatsContext.Endpoint = null;
            Assert.Equal("http://localhost:6578/sysstats", StatsContext.Endpoint);
            StatsContext.Endpoint = "http://stats.example";
            Assert.Equal("http://stats.example/sysstats", StatsContext.Endpoint);
        }
    }
}
