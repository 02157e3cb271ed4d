// Stand-in for the AI assistant's service: a chat-completions endpoint on localhost. It reads the last user message of the
// request GlyphCopilot sends and answers with a Glyph task list of the premade tasks and bundles whose names the request's
// words name (each selection set to take the elements of its category, as the page fills it); a request that names none
// gets an empty list. It is no language model: it matches words.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.PremadeItems;
using RalveZo.Glyph.Model.Selection;
using RalveZo.Glyph.Model.Task;

namespace AIService
{
    public sealed class TaskAssistantService : IDisposable
    {
        private static readonly HashSet<string> Filler = new HashSet<string> { "by", "on", "to", "the", "a", "of", "from" };
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        public TaskAssistantService(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = $"http://localhost:{port}";
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "Task assistant service" };
            _thread.Start();
        }

        /// <summary>Where GLYPH_AI_URL points: the service's chat-completions address.</summary>
        public string BaseUrl { get; }
        public string CompletionsUrl => BaseUrl + "/v1/chat/completions";

        public static void Main(string[] args)
        {
            using (var service = new TaskAssistantService(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                Console.WriteLine($"GLYPH_AI_URL={service.CompletionsUrl}");
                Console.WriteLine("Press Enter to stop.");
                Console.ReadLine();
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                JObject reply;
                try
                {
                    string request;
                    using (var reader = new StreamReader(context.Request.InputStream)) request = reader.ReadToEnd();
                    var prompt = (string)JObject.Parse(request)["messages"]?.LastOrDefault(m => (string)m["role"] == "user")?["content"] ?? string.Empty;
                    reply = new JObject { ["choices"] = new JArray(new JObject { ["message"] = new JObject { ["role"] = "assistant", ["content"] = Answer(prompt).ToString() } }) };
                }
                catch (Exception e)
                {
                    // not a chat-completions request: answered with the reason, as a service does
                    context.Response.StatusCode = 400;
                    reply = new JObject { ["error"] = new JObject { ["message"] = e.Message } };
                }
                var body = Encoding.UTF8.GetBytes(reply.ToString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>The premade tasks and bundles every word of whose name the request holds (plural or not, in any case).</summary>
        public static GlyphItemList Answer(string prompt)
        {
            var said = new HashSet<string>(Words(prompt));
            bool Named(string name) => Words(name).Where(w => !Filler.Contains(w)).All(said.Contains);
            var premade = GlyphTaskDocumentBuilder.BuildDefaultDocumentItems();
            var tasks = premade.Tasks.Where(t => Named(t.Name)).ToList();
            foreach (var task in tasks)
                task.ElementSelectionLists = new List<ElementSelectionList> { SelectionOf(task.Action == ItemAction.Create ? task.ProjectElement : task.ActionObject) };
            return new GlyphItemList(tasks, premade.Bundles.Where(b => Named(b.Name.Replace(" Bundle", string.Empty))).ToList());
        }

        private static IEnumerable<string> Words(string text) =>
            Regex.Matches(text.ToLowerInvariant(), "[a-z0-9]+").Cast<Match>().Select(m => m.Value.TrimEnd('s'));

        /// <summary>Every element of the object's category in the open model (no filter), as the page asks for them.</summary>
        private static ElementSelectionList SelectionOf(TaskObject taskObject)
        {
            var categories = new Dictionary<TaskObject, BuiltInCategory>
            {
                [TaskObject.Level] = BuiltInCategory.OST_Levels, [TaskObject.Room] = BuiltInCategory.OST_Rooms, [TaskObject.ScopeBox] = BuiltInCategory.OST_VolumeOfInterest,
                [TaskObject.View] = BuiltInCategory.OST_Views, [TaskObject.Sheet] = BuiltInCategory.OST_Sheets
            };
            return new ElementSelectionList
            {
                CategoryId = categories.TryGetValue(taskObject, out var category) ? (int)category : -1,
                RevitModelsSelected = new List<string> { string.Empty },
                FilterSet = new GlyphFilterSet { Filters = new List<GlyphFilter>() }
            };
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
