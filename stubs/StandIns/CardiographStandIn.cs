// Stand-in for the Cardiograph stats server: it keeps every event and metric posted to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace StandIns
{
    /// <summary>
    /// Answers POST /sysstats/event and /sysstats/metric with a JSON object body.
    /// </summary>
    public class CardiographStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public CardiographStandIn(int port)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// Route ("event" or "metric") and body of each accepted post, in arrival order.
        /// </summary>
        public List<(string Route, JsonObject Body)> Received { get; } = new List<(string, JsonObject)>();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                context.Response.StatusCode = Handle(context.Request);
                context.Response.Close();
            }
        }

        private int Handle(HttpListenerRequest request)
        {
            string path = request.Url!.AbsolutePath;
            if (request.HttpMethod != "POST" || (path != "/sysstats/event" && path != "/sysstats/metric"))
            {
                return 404;
            }
            string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            JsonObject? body;
            try
            {
                body = JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
                body = null;
            }
            if (body == null)
            {
                return 400;
            }
            string route = path.Substring("/sysstats/".Length);
            lock (Received)
            {
                Received.Add((route, body));
            }
            Console.WriteLine($"{route}: {text}");
            return 200;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
