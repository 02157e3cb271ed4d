/*
 * Adapts Revit's external command entry point so that subclasses implement only
 * Execute(UIApplication). The message and elements arguments are ignored, and both icon paths
 * default to empty strings.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ExternalCommandData = Autodesk.Revit.UI.ExternalCommandData;

namespace RalveZo.Revit.Application
{
    public abstract class EvolveRevitCommand : IExternalCommand
    {
        public abstract Result Execute(UIApplication uiapp);
        public virtual string IconPath { get; } = "";
        public virtual string TooltipIconPath { get; } = "";

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return Execute(commandData.Application);
        }
    }
}
