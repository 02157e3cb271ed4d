using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Selection;
using RalveZo.Glyph.Model.Task;
using RalveZo.Glyph.Revit.Core.Commands;

namespace RalveZo.Glyph.Revit.Revit.RevitBlazorConnectors
{
    public partial class TaskBundleExecuteHelper
    {
        /// <summary>
        /// The command object that runs the task.
        /// </summary>
        public static GlyphExternalCommand FindCommandBasedOnGlyphTask(GlyphTask glyphTask) =>
            glyphTask?.Command as GlyphExternalCommand;

        /// <summary>Runs the task on its own settings, the elements its selections give (see <see cref="GetTaskInputUnits"/>) and its dimension groups.</summary>
        public static List<GlyphElementUnit> ExecuteTask(GlyphTask glyphTask) =>
            ExecuteCommandBasedOnGlyphTask(glyphTask, glyphTask.Settings, GetTaskInputUnits(glyphTask, null), GetGlyphElementUnitsFromDimensionGroupLists(glyphTask), null);

        /// <summary>
        /// Runs the task's command on the settings and element units, in a task log of its own, and gives back the units it made.
        /// </summary>
        public static List<GlyphElementUnit> ExecuteCommandBasedOnGlyphTask(GlyphTask glyphTask, IGlyphTaskSettings settings,
            List<GlyphElementUnit> glyphElementUnits, GlyphGroupElementUnits groupElementUnits, Action<int> updateProgressBar)
        {
            GlyphLogger.CurrentTaskLogId = (glyphTask.GlyphItemId.ToString(), DateTime.Now);
            GlyphLogger.CurrentItemName = glyphTask.Name;
            var command = FindCommandBasedOnGlyphTask(glyphTask);
            if (command == null)
            {
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = $"The task '{glyphTask.Name}' has no command to run." });
                throw new GlyphException($"The task '{glyphTask.Name}' has no command to run.");
            }
            return command.Execute(settings ?? glyphTask.Settings, glyphElementUnits ?? new List<GlyphElementUnit>(),
                groupElementUnits, updateProgressBar ?? (_ => { }));
        }

        /// <summary>
        /// The task's dimension groups: per group name, one element unit for each selection list inside the group.
        /// </summary>
        public static GlyphGroupElementUnits GetGlyphElementUnitsFromDimensionGroupLists(GlyphTask glyphTask)
        {
            var groupUnits = new GlyphGroupElementUnits();
            foreach (var group in glyphTask.GroupedElementSelectionLists ?? new List<GroupedElementSelectionLists>())
            {
                groupUnits.GroupElementUnits[group.GroupName ?? string.Empty] =
                    group.ElementSelectionListInsideGroup.Select(ToElementUnit).ToList();
            }
            return groupUnits;
        }

        /// <summary>
        /// Runs the bundle's tasks in order. A selection that asks for ElementsPreviousTask takes the units of an earlier task
        /// (each its source elements and what was made from them; see <see cref="GetTaskInputUnits"/>);
        /// the others take the elements saved in the task's selection lists.
        /// </summary>
        public static List<GlyphElementUnit> ExecuteBundle(GlyphBundle glyphBundle, Action<int> updateProgressBar)
        {
            var earlierOutputs = new List<List<GlyphElementUnit>>();
            for (var i = 0; i < glyphBundle.Tasks.Count; i++)
            {
                var task = glyphBundle.Tasks[i];
                var inputs = GetTaskInputUnits(task, earlierOutputs);
                var done = i;
                earlierOutputs.Add(ExecuteCommandBasedOnGlyphTask(task, task.Settings, inputs, GetGlyphElementUnitsFromDimensionGroupLists(task),
                    p => updateProgressBar?.Invoke((done * 100 + p) / glyphBundle.Tasks.Count)));
            }
            return earlierOutputs.LastOrDefault() ?? new List<GlyphElementUnit>();
        }

        /// <summary>
        /// A task's input units: for each selection, the elements saved in it, or, where it asks for ElementsPreviousTask, the units of
        /// the latest earlier task that made elements of the kind the selection takes (else that took them; else the task just before).
        /// A task that creates takes its project element (rooms for sheets by room); the others take what they act on, and a second
        /// selection the project element (views, then the sheets to place them on).
        /// </summary>
        public static List<GlyphElementUnit> GetTaskInputUnits(GlyphTask task, List<List<GlyphElementUnit>> earlierOutputs)
        {
            var inputs = new List<GlyphElementUnit>();
            var count = Math.Max(task.ElementSelectionOptions.Count, task.ElementSelectionLists.Count);
            for (var i = 0; i < count; i++)
            {
                var option = i < task.ElementSelectionOptions.Count ? task.ElementSelectionOptions[i] : ElementSelectionOption.ExistingElements;
                if (option == ElementSelectionOption.ElementsPreviousTask)
                {
                    if (earlierOutputs != null && earlierOutputs.Any())
                        inputs.AddRange(UnitsOfKind(earlierOutputs, task.Action == ItemAction.Create || i > 0 ? task.ProjectElement : task.ActionObject));
                }
                else if (i < task.ElementSelectionLists.Count)
                {
                    inputs.Add(ToElementUnit(task.ElementSelectionLists[i]));
                }
            }
            return inputs;
        }

        private static List<GlyphElementUnit> UnitsOfKind(List<List<GlyphElementUnit>> earlierOutputs, TaskObject kind)
        {
            bool Has(List<GlyphElementUnit> units, Func<GlyphElementUnit, List<string>> ids) =>
                units.SelectMany(ids).Select(RevitState.Document.GetElement).Any(e => e != null && IsOfKind(e, kind));
            var latestFirst = Enumerable.Reverse(earlierOutputs).ToList();
            return latestFirst.FirstOrDefault(units => Has(units, u => u.OutputUniqueIds))
                   ?? latestFirst.FirstOrDefault(units => Has(units, u => u.InputUniqueIds))
                   ?? latestFirst.First();
        }

        private static bool IsOfKind(Element element, TaskObject kind)
        {
            switch (kind)
            {
                case TaskObject.View: return element is View && !(element is ViewSheet);
                case TaskObject.Sheet: return element is ViewSheet;
                case TaskObject.Level: return element is Level;
                case TaskObject.Room: return element is Room;
                case TaskObject.ScopeBox: return element.Category?.Id.Value == (long)BuiltInCategory.OST_VolumeOfInterest;
                default: return !(element is View) && !(element is ElementType) && element.Category != null;
            }
        }

        private static GlyphElementUnit ToElementUnit(ElementSelectionList list) => new GlyphElementUnit
        {
            InputUniqueIds = (list.SelectedFilteredElements ?? new List<string>())
                .Concat(list.ElementsSelectedManually ?? new List<string>()).Distinct().ToList()
        };
    }
}
