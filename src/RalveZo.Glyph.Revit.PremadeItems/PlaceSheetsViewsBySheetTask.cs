/*
 * A premade task that places the selected views on the selected sheets. The constructor fixes its
 * action and object kinds, then sets its name, description, icon, SheetPackSettings from the
 * dependency injector and the SheetPackCommand that does the work.
 */
using RalveZo.Common.DependencyInjection;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Task;
using RalveZo.Glyph.Revit.Commands.Sheets;
using System;
using System.Reflection;

namespace RalveZo.Glyph.Revit.PremadeItems
{
    public class PlaceSheetsViewsBySheetTask : GlyphTask
    {
        public PlaceSheetsViewsBySheetTask() : base(ItemAction.Place, TaskObject.View, TaskObject.Sheet)
        {
            Name = $"Place Views on Sheets";

            base.Description = $"Place the views selected on the sheets selected, following the zones of the sheet layout." +
                               $"{Environment.NewLine}{Environment.NewLine}" +
                               $"Use the task settings to choose the sheet layout and how its zones take the views.";
            // The icon path is resolved against the calling assembly's resources and stored as an
            // absolute URI string.
            IconPath = ResourceHelper.GetLocationUri($"Resources/TaskIcon_CreateSheet_48px.png", Assembly.GetCallingAssembly()).AbsoluteUri;

            // user selection settings
            base.Settings = DependencyInjector.Instance.DynamicConstruct<SheetPackSettings>();

            // command
            base.Command = new SheetPackCommand();
        }
    }
}
