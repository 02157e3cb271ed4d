using System;
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// Runs the task's command on the settings and element units, in a task log of its own, and gives back the units it made.
        /// </summary>
        public static List<GlyphElementUnit> ExecuteCommandBasedOnGlyphTask(GlyphTask glyphTask, IGlyphTaskSettings settings,
            List<GlyphElementUnit> glyphElementUnits, GlyphGroupElementUnits groupElementUnits, Action<int> updateProgressBar)
        {
            var command = FindCommandBasedOnGlyphTask(glyphTask)
                          ?? throw new GlyphException($"The task '{glyphTask?.Name}' has no command to run.");
            GlyphLogger.CurrentTaskLogId = (glyphTask.GlyphItemId.ToString(), DateTime.Now);
            GlyphLogger.CurrentItemName = glyphTask.Name;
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
        /// Runs the bundle's tasks in order. A selection that asks for ElementsPreviousTask takes the units the task before gave back
        /// (each its source elements and what was made from them);
        /// the others take the elements saved in the task's selection lists.
        /// </summary>
        public static List<GlyphElementUnit> ExecuteBundle(GlyphBundle glyphBundle, Action<int> updateProgressBar)
        {
            List<GlyphElementUnit> previousOutput = null;
            for (var i = 0; i < glyphBundle.Tasks.Count; i++)
            {
                var task = glyphBundle.Tasks[i];
                var inputs = GetTaskInputUnits(task, previousOutput);
                var done = i;
                previousOutput = ExecuteCommandBasedOnGlyphTask(task, task.Settings, inputs, GetGlyphElementUnitsFromDimensionGroupLists(task),
                    p => updateProgressBar?.Invoke((done * 100 + p) / glyphBundle.Tasks.Count));
            }
            return previousOutput ?? new List<GlyphElementUnit>();
        }

        /// <summary>
        /// A task's input units: for each selection, the elements saved in it, or, where it asks for ElementsPreviousTask, the units given.
        /// </summary>
        public static List<GlyphElementUnit> GetTaskInputUnits(GlyphTask task, List<GlyphElementUnit> previousOutput)
        {
            var inputs = new List<GlyphElementUnit>();
            var count = Math.Max(task.ElementSelectionOptions.Count, task.ElementSelectionLists.Count);
            for (var i = 0; i < count; i++)
            {
                var option = i < task.ElementSelectionOptions.Count ? task.ElementSelectionOptions[i] : ElementSelectionOption.ExistingElements;
                if (option == ElementSelectionOption.ElementsPreviousTask)
                {
                    if (previousOutput != null)
                        inputs.AddRange(previousOutput);
                }
                else if (i < task.ElementSelectionLists.Count)
                {
                    inputs.Add(ToElementUnit(task.ElementSelectionLists[i]));
                }
            }
            return inputs;
        }

        private static GlyphElementUnit ToElementUnit(ElementSelectionList list) => new GlyphElementUnit
        {
            InputUniqueIds = (list.SelectedFilteredElements ?? new List<string>())
                .Concat(list.ElementsSelectedManually ?? new List<string>()).Distinct().ToList()
        };
    }
}
