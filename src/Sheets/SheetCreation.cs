using System.Collections.Generic;
using Autodesk.Revit.DB;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Sheets.SheetPackElements;

namespace RalveZo.Revit.Sheets;

public static class SheetCreation
{
    /// <summary>
    /// Creates a new SheetTracker for a given sheet, automatically calculating available drawing area and origin point.
    /// </summary>
    /// <param name="newSheet"></param>
    /// <returns></returns>
    public static SheetTracker CreateNewSheetTracker( ViewSheet newSheet )
    {
        // The origin is the inner top-left corner, inside the title block border.
        XYZ startPos = CalcDrawingAreaTopLeftCorner( newSheet );
        var bbox = SheetUtil.GetTitleblockDrawingArea( newSheet, out bool isConfident );
        double availWidth = bbox.GetWidth();
        double availHeight = bbox.GetHeight();
        var newSt = new SheetTracker( newSheet, availWidth, availHeight, startPos );
        return newSt;
    }


    /// <summary>
    /// Returns the XYZ point for the top left of the title block border, adjusted by the padding you specify.
    /// </summary>
    /// <param name="sheet"></param>
    /// <param name="leftPadding"></param>
    /// <param name="topPadding"></param>
    /// <returns></returns>
    public static XYZ CalcDrawingAreaTopLeftCorner( ViewSheet sheet, double leftPadding, double topPadding )
    {
        XYZ originalPoint = CalcDrawingAreaTopLeftCorner( sheet );
        // Sheet Y grows upward, so top padding is subtracted. For example, topPadding 0.1 moves
        // the point 0.1 down.
        XYZ padding = new XYZ( leftPadding, -topPadding, 0.0 );
        XYZ adjPoint = originalPoint + padding;
        return adjPoint;
    }


    public static XYZ CalcDrawingAreaTopLeftCorner( ViewSheet sheet )
    {
        Document? doc = sheet.Document;
        var linedColl = new List<Element>();
        FilteredElementCollector col = new FilteredElementCollector( doc )
            .OwnedByView( sheet.Id )
            .OfCategory( BuiltInCategory.OST_TitleBlocks )
            .OfClass( typeof( FamilyInstance ) );

        foreach ( Element e in col )
        {
            linedColl.Add( e );
        }

        // Uses the first title block found. A sheet with none throws here.
        var eaId = linedColl[ 0 ].Id;
        var ea = doc.GetElement( eaId );
        SheetUtil.GetTitleBlockBorderWidths( sheet, out double rightWidth, out double topPad,
            out double leftWidth, out double bottomWidth );
        // The bounding box is in sheet view coordinates, so the top-left corner is min X and max
        // Y.
        var eaBox = ea.get_BoundingBox( sheet );
        var topLeft = new XYZ( eaBox.Min.X, eaBox.Max.Y, 0.0 );
        // Steps inward past the border. For example, min X 0 and max Y 2 with leftWidth 0.1 and
        // topPad 0.05 give (0.1, 1.95, 0).
        var diffPt = new XYZ( leftWidth, -topPad, 0.0 );
        return topLeft + diffPt;
    }
}
