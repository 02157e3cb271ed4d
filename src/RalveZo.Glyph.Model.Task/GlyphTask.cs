using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalveZo.Glyph.Model.Commands;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Selection;

namespace RalveZo.Glyph.Model.Task
{
    /// <summary>
    /// What tasks and bundles share: an id, a name, a description and an icon.
    /// </summary>
    public abstract class GlyphItem
    {
        public Guid GlyphItemId { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Description { get; set; }
        public string IconPath { get; set; }
        public string IconPathBase64 { get; set; }
        /// <summary>The UI tab the item is listed under.</summary>
        public string TabHost { get; set; }
    }

    /// <summary>
    /// A task: an action on a kind of object, with its settings, its input selections and the command that runs it.
    /// </summary>
    public class GlyphTask : GlyphItem
    {
        [JsonConstructor]
        public GlyphTask()
        {
        }

        public GlyphTask(ItemAction action, TaskObject actionObject, TaskObject projectElement)
        {
            Action = action;
            ActionObject = actionObject;
            ProjectElement = projectElement;
        }

        public ItemAction Action { get; set; }
        public TaskObject ActionObject { get; set; }
        public TaskObject ProjectElement { get; set; }
        public IGlyphTaskSettings Settings { get; set; }
        /// <summary>The command that runs the task, read from the "$type" it was written with (the page's JSON reads it without a command converter).</summary>
        [JsonConverter(typeof(RalveZo.Glyph.Core.JSON.GlyphTaskCommandJsonConverter))]
        public IGlyphExternalCommand Command { get; set; }
        public bool IsTaskInRibbon { get; set; }
        public List<ElementSelectionOption> ElementSelectionOptions { get; set; } = new List<ElementSelectionOption>();
        public List<ElementSelectionList> ElementSelectionLists { get; set; } = new List<ElementSelectionList>();
        public List<GroupedElementSelectionLists> GroupedElementSelectionLists { get; set; } = new List<GroupedElementSelectionLists>();
        public List<GlyphFilterSet> FilterSets { get; set; } = new List<GlyphFilterSet>();

        /// <summary>The categories the task's selections take elements of.</summary>
        [JsonIgnore]
        public List<int> Categories => ElementSelectionLists.Select(l => l.CategoryId).Distinct().ToList();

        /// <summary>The given icon, or the default icon of the action and object when none is given.</summary>
        public void ChangeIconPath(string iconPathBase64, ItemAction action, TaskObject actionObject) =>
            IconPathBase64 = string.IsNullOrEmpty(iconPathBase64) ? Resources.IconHelper.GetBase64IconBasedOnTask(action, actionObject) : iconPathBase64;
    }

    /// <summary>
    /// Tasks that run one after the other, each able to take the previous task's output.
    /// </summary>
    public class GlyphBundle : GlyphItem
    {
        [JsonConstructor]
        public GlyphBundle()
        {
        }

        public GlyphBundle(string iconPathBase64, List<GlyphTask> tasks)
        {
            IconPathBase64 = iconPathBase64;
            Tasks = tasks;
        }

        public List<GlyphTask> Tasks { get; set; } = new List<GlyphTask>();
    }

    /// <summary>
    /// The tasks and bundles a document keeps.
    /// </summary>
    public class GlyphItemList
    {
        private static readonly JsonSerializerSettings WriteSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.None
        };

        [JsonConstructor]
        public GlyphItemList()
        {
        }

        public GlyphItemList(List<GlyphTask> tasks, List<GlyphBundle> bundles)
        {
            Tasks = tasks;
            Bundles = bundles;
        }

        public List<GlyphTask> Tasks { get; set; } = new List<GlyphTask>();
        public List<GlyphBundle> Bundles { get; set; } = new List<GlyphBundle>();

        /// <summary>
        /// The list as JSON, with the type of every setting, naming unit and command written beside it so that the
        /// converters can read them back.
        /// </summary>
        public override string ToString() => JsonConvert.SerializeObject(this, WriteSettings);
    }
}
