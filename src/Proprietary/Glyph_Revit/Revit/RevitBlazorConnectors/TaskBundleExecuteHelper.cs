namespace RalveZo.Glyph.Revit.Revit.RevitBlazorConnectors;

public partial class TaskBundleExecuteHelper
{
}
