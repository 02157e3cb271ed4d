using Newtonsoft.Json;

namespace RalveZo.Glyph.UI.Web2.Models
{
    /// <summary>
    /// A call from Revit to the web page: the page function's name and its payload (JSON or text).
    /// </summary>
    public class PostMessage
    {
        public PostMessage(string name, string payload)
        {
            Name = name;
            Payload = payload;
        }

        public string Name { get; }
        public string Payload { get; }

        /// <summary>The script that hands the message to the page's receiveMessage function.</summary>
        public string GetScript() => $"receiveMessage({JsonConvert.SerializeObject(Name)}, {JsonConvert.SerializeObject(Payload)});";
    }
}
