/*
 * Tracks the element view packs placed on one sheet's drawing area. Each added pack can be shifted
 * by the drawing area's top-left corner, and the tracker then recomputes one rectangle bounding
 * all packs and the height left below it. The fit checks compare a candidate pack's width with the
 * gap between the last pack's right edge and the drawing area's right edge, and its height with
 * that remaining height.
 */
using Autodesk.Revit.DB;

using RalveZo.Revit.Extensions;

using System;
using System.Collections.Generic;
using System.Linq;

using Math = System.Math;

namespace RalveZo.Revit.Sheets.SheetPackElements
{
  /// <summary>
  /// Tracks the sheet's remaining space, etc..
  /// </summary>
  public class SheetTracker
  {
    /// <summary>
    /// Constructor for a tracker of the given sheet's drawing area.
    /// </summary>
    public SheetTracker ( ViewSheet sheet,
                          double drawingAreaWidth,
                          double drawingAreaHeight,
                          XYZ drawingAreaTopLeftCorner )
    {
      ViewPacks = new List<ElementViewPack> ();
      Sheet = sheet;
      DrawingAreaWidth = drawingAreaWidth;
      DrawingAreaHeight = drawingAreaHeight;
      DrawingAreaHeightRemaining = DrawingAreaHeight;
      DrawingAreaWidthRemaining = DrawingAreaWidth;
      DrawingAreaTopLeftCorner = drawingAreaTopLeftCorner;
    }

    public List<ElementViewPack> ViewPacks { get; set; }

    public XYZ DrawingAreaTopLeftCorner { get; set; }

    public XYZ CornerTopLeft { get; set; }

    public XYZ CornerTopRight { get; set; }

    public XYZ CornerBottomRight { get; set; }

    public XYZ CornerBottomLeft { get; set; }

    public ViewSheet Sheet { get; set; }

    public double DrawingAreaHeight { get; set; }

    public double DrawingAreaWidth { get; set; }

    public double DrawingAreaHeightRemaining { get; set; }

    public double DrawingAreaWidthRemaining { get; set; }

    public bool SheetFull { get; set; }

    public void AddElementViewPack ( ElementViewPack viewPack, bool moveViews )
    {
      ViewPacks.Add ( viewPack );

      XYZ negatedCorner = DrawingAreaTopLeftCorner.Negate ();
      // Move subtracts its vector, so passing the negated corner adds it: a corner of (0.1, 2.0)
      // moves an item's top-left from (0, 0) to (0.1, 2.0).
      if ( moveViews ) { viewPack.Move ( negatedCorner ); }
      // Runs after the add and the move so the bounds include the new pack at its final position.
      CalcCorners ();
      // For example, a height of 2.0 with packs spanning Y 1.8 down to 1.2 leaves 1.4.
      // DrawingAreaWidthRemaining is never updated here.
      DrawingAreaHeightRemaining = DrawingAreaHeight - Math.Abs ( CornerTopLeft.Y - CornerBottomLeft.Y );
    }

    /// <summary>
    /// Calculates the dimensions for this object.
    /// </summary>
    private void CalcCorners ()
    {
      CornerTopLeft = CalcTopLeftCorner ();
      CornerBottomRight = CalcBottomRightCorner ();
      CornerTopRight = new XYZ ( CornerBottomRight.X, CornerTopLeft.Y, 0 );
      CornerBottomLeft = new XYZ ( CornerTopLeft.X, CornerBottomRight.Y, 0 );
    }

    /// <summary>
    /// Calculate top-left corner of this group.
    /// </summary>
    /// <returns></returns>
    private XYZ CalcTopLeftCorner ()
    {
      // Start values are replaced by any pack corner inside them; with no packs the result stays
      // (1000, -1000), as the bottom-right stays (-1000, 1000).
      double x = 1000;
      double y = -1000;
      foreach ( ElementViewPack elementViewPack in ViewPacks )
      {
        if ( elementViewPack.CornerTopLeft.X < x ) { x = elementViewPack.CornerTopLeft.X; }
        if ( elementViewPack.CornerTopLeft.Y > y ) { y = elementViewPack.CornerTopLeft.Y; }
      }
      return new XYZ ( x, y, 0 );
    }

    /// <summary>
    /// Calculate bottom-right corner of this group.
    /// </summary>
    /// <returns></returns>
    private XYZ CalcBottomRightCorner ()
    {
      double x = -1000;
      double y = 1000;
      foreach ( ElementViewPack elementViewPack in ViewPacks )
      {
        if ( elementViewPack.CornerBottomRight.X > x ) { x = elementViewPack.CornerBottomRight.X; }
        if ( elementViewPack.CornerBottomRight.Y < y ) { y = elementViewPack.CornerBottomRight.Y; }
      }
      return new XYZ ( x, y, 0 );
    }

    public bool WillItFitOnSheetInThisRow ( ElementViewPack viewPack )
    {
      bool fits = false;
      double drawingAreaEdge =
         DrawingAreaTopLeftCorner.X + DrawingAreaWidth;
      // Needs at least one added pack, since Last throws on an empty list. For example, an area
      // starting at X 0.1 with width 2.0 has its edge at 2.1; a last pack ending at 1.5 leaves
      // 0.6, so a 0.5-wide pack fits.
      var diffX = Math.Abs ( ViewPacks.Last ().CornerBottomRight.X - drawingAreaEdge );
      if ( viewPack.Width < diffX ) { fits = true; }
      return fits;
    }

    public bool WillItFitOnSheet ( ElementViewPack cwViewGroup )
    {
      // The comparison is strict, so a pack exactly as tall as the remaining height does not fit.
      return cwViewGroup.Height < DrawingAreaHeightRemaining;
    }

    public void DrawAllBoundaries ( Document doc )
    {
      foreach ( ElementViewPack elementViewPack in ViewPacks )
      {
        foreach ( ViewGroup viewGroup in elementViewPack.ViewGroups )
        {
          foreach ( ViewItem viewItem in viewGroup.ItemsInView )
          {
            viewItem.Draw ( doc, Sheet );
          }
        }
        // Draws each item's outline first, then the pack's own boundary.
        elementViewPack.Draw ( doc, Sheet );
      }
    }
  }
}
