using Autodesk.Revit.DB;

using RalveZo.Revit.Extensions;
using RalveZo.Revit.Parameters.Shared;

using System;
using System.Collections.Generic;
using System.Linq;

using Math = System.Math;

namespace RalveZo.Revit.Sheets.SheetPackElements
{
  /// <summary>
  /// Holds information about all Revit elements grouped together
  /// A viewpack will always have at least one <see cref="ViewGroup"/> in it.
  /// </summary>
  public class ElementViewPack
  {
    /// <summary>
    /// Constructor for first <see cref="ViewGroup"/> in a pack (could be only one).
    /// </summary>
    /// <param name="sheetedViews"></param>
    public ElementViewPack ( List<ViewGroup> sheetedViews )
    {
      // The list is stored as given, not copied. Corners and size are computed only here and in
      // Move, so changes made to the groups elsewhere are not reflected until Move runs.
      ViewGroups = sheetedViews;
      CalcCorners ();
      // Width is taken from the top edge and height from the right edge. For example, top-left (1,
      // 6) and bottom-right (4, 2) give width 3 and height 4.
      Width = Math.Abs ( CornerTopRight.X - CornerTopLeft.X );
      Height = Math.Abs ( CornerTopRight.Y - CornerBottomRight.Y );
    }

    /// <summary>
    /// Associate element id associated with this packed value.
    /// </summary>
    public string ElementUniqueId { get; private set; }

    /// <summary>
    /// Get the <see cref="ViewGroup"/> instances that belong to this <see cref="ElementViewPack"/>
    /// </summary>
    public List<ViewGroup> ViewGroups { get; private set; }

    /// <summary>
    /// Get the width of this pack.
    /// </summary>
    public double Width { get; private set; }

    /// <summary>
    /// Get the height of this pack.
    /// </summary>
    public double Height { get; private set; }

    /// <summary>
    /// Get top left corner of the pack.
    /// </summary>
    public XYZ CornerTopLeft { get; private set; }

    /// <summary>
    /// Get top right corner of the pack.
    /// </summary>
    public XYZ CornerTopRight { get; private set; }

    /// <summary>
    /// Get bottom right corner of the pack
    /// </summary>
    public XYZ CornerBottomRight { get; private set; }

    /// <summary>
    /// Get bottom left corner of the pack.
    /// </summary>
    public XYZ CornerBottomLeft { get; private set; }

    /// <summary>
    /// Calculates the dimensions for this object.
    /// </summary>
    private void CalcCorners ()
    {
      CornerTopLeft = CalcTopLeftCorner  ();
      CornerBottomRight = CalcBottomRightCorner ();
      // The other two corners come from the two extremes, so the pack is always an axis-aligned
      // rectangle with Z of 0.
      CornerTopRight = new XYZ ( CornerBottomRight.X, CornerTopLeft.Y, 0 );
      CornerBottomLeft = new XYZ ( CornerTopLeft.X, CornerBottomRight.Y, 0 );
    }

    /// <summary>
    /// Calculate top-left corner of this group.
    /// </summary>
    /// <returns></returns>
    private XYZ CalcTopLeftCorner ()
    {
      // Y grows upward, so top means the largest Y and left the smallest X. The seeds of 1000 and
      // -1000 cap the result, and with no groups it stays (1000, -1000).
      double x = 1000;
      double y = -1000;
      foreach ( ViewGroup viewObject in ViewGroups )
      {
        if ( viewObject.CornerTopLeft.X < x ) { x = viewObject.CornerTopLeft.X; }
        if ( viewObject.CornerTopLeft.Y > y ) { y = viewObject.CornerTopLeft.Y; }
      }
      return new XYZ ( x, y, 0 );
    }

    /// <summary>
    /// Calculate bottom-right corner of this group.
    /// </summary>
    /// <returns></returns>
    private XYZ CalcBottomRightCorner ()
    {
      // With no groups this stays (-1000, 1000), which makes Width and Height both 2000.
      double x = -1000;
      double y = 1000;
      foreach ( ViewGroup viewObject in ViewGroups )
      {
        if ( viewObject.CornerBottomRight.X > x ) { x = viewObject.CornerBottomRight.X; }
        if ( viewObject.CornerBottomRight.Y < y ) { y = viewObject.CornerBottomRight.Y; }
      }
      return new XYZ ( x, y, 0 );
    }

    /// <summary>
    /// Move all the viewports for this object.
    /// </summary>
    /// <param name="movingVector"></param>
    public void Move ( XYZ movingVector )
    {
      foreach ( ViewGroup viewGroup in ViewGroups )
      {
        foreach ( ViewItem viewItem in viewGroup.ItemsInView )
        {
          // Each corner has the vector subtracted from it, so callers pass the negation to shift
          // in the positive direction.
          viewItem.CornerTopLeft     = viewItem.CornerTopLeft.Subtract ( movingVector );
          viewItem.CornerTopRight    = viewItem.CornerTopRight.Subtract ( movingVector );
          viewItem.CornerBottomLeft  = viewItem.CornerBottomLeft.Subtract ( movingVector );
          viewItem.CornerBottomRight = viewItem.CornerBottomRight.Subtract ( movingVector );
          // Recalculate bottom-up: item centres, then group corners, then pack corners, because
          // each level reads the corners of the level below.
          viewItem.CalcCenterPoint ();
        }
        viewGroup.CalcCorners ();
      }

      CalcCorners ();
    }

    /// <summary>
    /// Test drawing boundaries with detail curves on specified sheet
    /// </summary>
    public void Draw ( Document doc, View sheet )
    {
      // This opens its own transaction, so it cannot run while another transaction is open on the
      // document.
      using ( Transaction t =
                new Transaction ( doc )
                   .SetErrorHandling () )
      {
        t.Start ( "Draw Boundary" );

        Line lineTopLeftRight = Line.CreateBound ( CornerTopLeft, CornerTopRight );
        Line lineTopRightBottom = Line.CreateBound ( CornerTopRight, CornerBottomRight );
        Line lineBottomRightLeft = Line.CreateBound ( CornerBottomRight, CornerBottomLeft );
        Line lineBottomLeftTop = Line.CreateBound ( CornerBottomLeft, CornerTopLeft );
        // The diagonal is the only curve whose line style is recoloured. The colour is set on the
        // style's category, so every curve sharing that style takes it.
        Line lineTest = Line.CreateBound ( CornerTopLeft, CornerBottomRight );

        doc.Create.NewDetailCurve ( sheet, lineTopLeftRight );
        doc.Create.NewDetailCurve ( sheet, lineTopRightBottom );
        doc.Create.NewDetailCurve ( sheet, lineBottomRightLeft );
        doc.Create.NewDetailCurve ( sheet, lineBottomLeftTop );
        DetailCurve s = doc.Create.NewDetailCurve ( sheet, lineTest );

        // cast to graphics style
        GraphicsStyle testGStyle = s.LineStyle as GraphicsStyle;

        //now you can access the LineColor property.
        testGStyle.GraphicsStyleCategory.LineColor = new Color ( 250, 100, 10 );
        t.Commit ();
      }
    }

    /// <summary>
    /// Get the element id for this view group
    /// </summary>
    private string SetElementId ()
    {
      string elementId = null;
      // First throws when there are no groups. Only the first group is searched, and the first
      // item that is a view supplies the value. Returns null if no item is a view.
      ViewGroup viewGroup = ViewGroups.First ();
      foreach ( ViewItem viewItem in viewGroup.ItemsInView )
      {
        if ( viewItem.IsView )
        {
          View view = viewItem.View;
          elementId = view.get_Parameter
                                                 ( new Guid
                                                    ( RalveZoParameterIds
                                                       .AssociatedElementIdGuid ) )
                                           .AsString ();
          break;
        }
      }
      return elementId;
    }
  }
}
