/*
 * Holds the settings for placing a group of views inside a draw box: the anchor corner, the sort
 * style, the horizontal and vertical spacing and the view type to gather. By default it sorts by
 * columns and uses a spacing of half an inch passed through InToFt and rounded to two decimals.
 * CreateGroupFromUI overrides all five values at once.
 */
namespace RalveZo.Revit.Sheets.SchemaDesign;
using Common.Enums.Geometry;
using Common.Enums.Revit;
using RalveZo.Common.Enums.FilterSort;
using RalveZo.Revit.Sheets.SchemaDesign.Base;
using Newtonsoft.Json;
using static Common.Math.Math;

[JsonObject]
public class SchemaViewGroup : ISchemaViewItem
{
    public AnchorPoint AnchorPoint { get; set; }
    public SortStyle SortStyle { get; set; } = SortStyle.Columns;
    public double SpacingHorizontal { get; set; } = System.Math.Round(InToFt(.5), 2);
    public double SpacingVertical { get; set; } = System.Math.Round(InToFt(.5), 2);
    public ViewType ViewType { get; set; }

    [JsonConstructor]
    public SchemaViewGroup() { }

    public static SchemaViewGroup CreateGroupFromUI(AnchorPoint pt, SortStyle sortStlye, double horizontalSpacing, double verticalSpacing, ViewType viewTypeSelected)
    {
        var returnVal = new SchemaViewGroup()
        {
            AnchorPoint = pt,
            SortStyle = sortStlye,
            SpacingHorizontal = horizontalSpacing,
            SpacingVertical = verticalSpacing,
            ViewType = viewTypeSelected

        };
        return returnVal;
    }
}
