using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalveZo.Glyph.Core.JSON;
using RalveZo.Glyph.Model.JSON;
using RalveZo.Glyph.Model.Task;
using RalveZo.Glyph.Revit.Revit.RevitBlazorConnectors;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.Web2.Models;
using RalveZo.Revit.CommandQueue;

namespace RalveZo.Glyph.Revit
{
    /// <summary>
    /// The AI assistant: the user's request goes, with the conversation so far, to the AI service (a chat-completions endpoint at
    /// the address in GLYPH_AI_URL), which answers with the tasks that do it (a task list in JSON); the assistant runs them in Revit.
    /// </summary>
    public static class GlyphCopilot
    {
        private static readonly HttpClient Client = new HttpClient();
        private static readonly List<JObject> History = new List<JObject>();
        private static CancellationTokenSource cancellation;

        public const string Instructions = "You turn a Revit documentation request into Glyph tasks. Answer with a Glyph task list in JSON only.";

        public static string ServiceUrl => Environment.GetEnvironmentVariable("GLYPH_AI_URL");
        public static string TrialUsage { get; set; }
        public static string ActiveMode { get; set; }

        /// <summary>Asks the service for the request's tasks and runs them; the page gets the answer, or why there is none.</summary>
        public static async void Run(string prompt)
        {
            cancellation = new CancellationTokenSource();
            try
            {
                var items = await AskAsync(prompt, cancellation.Token);
                RevitExecutionQueue.Enqueue(() => RevitBlazorRevitSide.RunAndReport("Glyph AI Assistant", nameof(GlyphCopilot), () => RunItems(items)), ThreadRouter.Main);
                RevitBlazorRevitSide.SendToPage(new PostMessage(RevitToBlazorFunctions.ReceiveCopilotAnswer.ToString(), items.ToString()));
            }
            catch (Exception e)
            {
                RevitBlazorRevitSide.SendToPage(new PostMessage(RevitToBlazorFunctions.ReceiveCopilotAnswer.ToString(), JsonConvert.SerializeObject(new { error = e.Message })));
            }
        }

        /// <summary>
        /// Runs the answer's tasks and bundles. A selection the answer leaves empty takes its category's elements through its filters,
        /// as the page fills a selection (GetFilteredElements); the settings go through the task's settings view model, as a task the user runs
        /// does, so that a type, title block or phase left unset takes the saved one, else the document's first.
        /// </summary>
        public static void RunItems(GlyphItemList items)
        {
            foreach (var list in items.Tasks.Concat(items.Bundles.SelectMany(b => b.Tasks)).SelectMany(t => t.ElementSelectionLists)
                         .Where(l => !(l.SelectedFilteredElements?.Any() ?? false) && l.CategoryId != -1 && l.FilterSet != null))
                list.SelectedFilteredElements = FilterElementsHelper.GetFilterElementsBasedOnElementSelectionList(list).Select(e => e.UniqueId).ToList();
            foreach (var task in items.Tasks.Concat(items.Bundles.SelectMany(b => b.Tasks)))
                task.Settings = GlyphTaskViewModel.CreateTaskSettingsViewModel(new GlyphTaskViewModel(task), task.Settings).CommandSettings;
            foreach (var task in items.Tasks)
                TaskBundleExecuteHelper.ExecuteTask(task);
            foreach (var bundle in items.Bundles)
                TaskBundleExecuteHelper.ExecuteBundle(bundle, null);
        }

        /// <summary>The tasks the service answers the request with; the request and the answer join the conversation.</summary>
        public static async System.Threading.Tasks.Task<GlyphItemList> AskAsync(string prompt, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(ServiceUrl)) throw new InvalidOperationException("No AI service is set (GLYPH_AI_URL).");
            var user = new JObject { ["role"] = "user", ["content"] = prompt };
            var messages = new JArray(new JObject { ["role"] = "system", ["content"] = Instructions });
            foreach (var message in History.Append(user)) messages.Add(message);
            var body = new JObject { ["messages"] = messages, ["mode"] = ActiveMode };
            var response = await Client.PostAsync(ServiceUrl, new StringContent(body.ToString(), Encoding.UTF8, "application/json"), cancellationToken);
            response.EnsureSuccessStatusCode();
            var content = (string)JObject.Parse(await response.Content.ReadAsStringAsync())["choices"]?[0]?["message"]?["content"]
                          ?? throw new InvalidOperationException("The AI service gave no answer.");
            History.Add(user);
            History.Add(new JObject { ["role"] = "assistant", ["content"] = content });
            return JsonConvert.DeserializeObject<GlyphItemList>(content, new GlyphTaskSettingsJsonConverter(), new NamingUnitJsonConverter(),
                new GlyphTaskCommandJsonConverter(), new BaseDimensionCategorySettingJsonConverter()) ?? new GlyphItemList();
        }

        public static void Cancel() => cancellation?.Cancel();

        public static void ClearHistory() => History.Clear();
    }
}
