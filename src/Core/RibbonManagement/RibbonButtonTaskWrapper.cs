/*
 * Ties a pooled Revit ribbon item to whichever task it currently shows. The static helpers work on
 * the shared wrapper list in RevitState. A wrapper whose TaskCommand is null counts as free for
 * reuse, and a task's wrapper is found by its Guid. Hiding resets the item to a hidden placeholder
 * and clears the command, which frees it again. Renaming sets both tooltip and label from the
 * split name.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Glyph.Core.State;
using RalveZo.Revit.Application.Ribbon;

namespace RalveZo.Glyph.Core.RibbonManagement;

public class RibbonButtonTaskWrapper
{

    public string UserPushButtonName
    {
        get; set;
    }

    public string NonUserPushButtonName
    {
        get; set;
    }

    public GlyphExternalCommand TaskCommand { get; set; }

    public Guid TaskGuid
    {
        get; set;
    }

    public RibbonItem RibbonItem
    {
        get; set;
    }

    public RibbonButtonTaskWrapper(RibbonItem ribbonItem)
    {
        RibbonItem = ribbonItem;
    }

    /// <summary>
    /// Returns null when every wrapper already holds a command.
    /// </summary>
    public static RibbonButtonTaskWrapper FindAvailableRibbonButton()
    {
        var taskWrappers = RevitState.RibbonButtonsTaskWrappers;

        //Register the first ribbon button avaialble that is not visible
        var availableRibbonTask = taskWrappers
            .FirstOrDefault(x => x.TaskCommand == null);

        return availableRibbonTask;
    }

    public static RibbonButtonTaskWrapper FindExistingRibbonButton(Guid taskGuid)
    {
        var taskWrappers = RevitState.RibbonButtonsTaskWrappers;

        // With no registered wrapper list, no task can be found and null is returned.
        if (taskWrappers == null)
        {
            return null;
        }

        //Find the wrapper for this task
        return RevitState.RibbonButtonsTaskWrappers
            .FirstOrDefault(x => x.TaskGuid.Equals(taskGuid));
    }

    public static void HideRibbonTaskWrapper(RibbonButtonTaskWrapper taskWrapper)
    {
        taskWrapper.TaskGuid = new Guid();
        taskWrapper.RibbonItem.ToolTip = "PlaceHolder";
        taskWrapper.RibbonItem.ItemText = "PlaceHolder";
        taskWrapper.RibbonItem.Visible = false;
        // Clearing the command is what makes FindAvailableRibbonButton treat this wrapper as free
        // again.
        taskWrapper.TaskCommand = null;
    }

    public static void UpdateRibbonTaskWrapperName(RibbonButtonTaskWrapper taskWrapper, string newTaskName)
    {
        var name = RibbonHelper.SplitButtonNameIntoTwoSentences(newTaskName);
        taskWrapper.RibbonItem.ToolTip = name;
        taskWrapper.RibbonItem.ItemText = name;
    }
}
