/*
 * An axis-aligned rectangle on a sheet, positioned by its center point. SetSize stores width and
 * height, and SetLocation derives the four edges, four corners, four edge midpoints and a flat
 * Outline at z 0 from the center and half sizes. Size and location can be given in either order,
 * because SetSize re-runs SetLocation whenever a center is already stored. GetAnchorPoint then
 * returns one of those derived points, and only once both size and location are set.
 */
using Autodesk.Revit.DB;

using RalveZo.Glyph.Model.Enums;

using System;

using ElementId = Autodesk.Revit.DB.ElementId;

namespace RalveZo.Glyph.Revit.Commands.Sheets.Helpers
{
    public class Rectangle
    {
        //Location: it's central point in the context of positioning it on the sheet
        //Instead of having a central point of origin, the entire sheet is set up where
        //the bottom left corner is the origin point for all the things
        //However the Center of each rectangle is that positioning point within the context of the sheet
        public Autodesk.Revit.DB.Outline Outline;   //The boundaries of the rectangle
        public double Width {  get; private set; }
        /// <summary>
        /// Derived from Width on each read, so it always follows the current size; the same holds
        /// for HalfHeight.
        /// </summary>
        public double HalfWidth {  get { return Width / 2; } }
        public double Height {  get; private set; }
        public double HalfHeight {  get { return Height / 2; } }

        /// <summary>
        /// A null Center is the "no location" state that HasLocation tests, and UnsetLocation
        /// returns to it.
        /// </summary>
        protected UV Center {  get; private set; }
        protected UV Corner_TopLeft { get; private set; }
        protected UV Corner_TopRight { get; private set; }
        protected UV Corner_BottomRight { get; private set; }
        protected UV Corner_BottomLeft { get; private set; }

        public double Top { get; private set; }
        public double Bottom { get; private set; }
        public double Left { get; private set; }
        public double Right { get; private set; }

        protected UV Center_Top { get; private set; }
        protected UV Center_Bottom { get; private set; }
        protected UV Center_Right { get; private set; }
        protected UV Center_Left { get; private set; }

        /// <summary>
        /// Both sides must be strictly positive, so a rectangle built with a zero or negative width
        /// or height counts as unsized.
        /// </summary>
        public bool HasSize { get { return Width > 0 && Height > 0; } }
        public bool HasLocation { get {  return Center != null; } }

        public Rectangle(UV center, double width, double height)
        {
            // Size goes first so that SetLocation computes the edges from the new half sizes;
            // SetSize finds no center yet, so the edges are computed only once.
            SetSize(width, height);
            SetLocation(center);
        }

        public Rectangle(double width, double height)
        {
            SetSize(width, height);
        }

        /// <summary>
        /// Leaves Width and Height at 0 and Center null, so HasSize and HasLocation are both false
        /// until the setters run.
        /// </summary>
        public Rectangle()
        {
        }

        public void SetSizeAndLocation(UV center, double width, double height)
        {
            SetSize(width, height);
            SetLocation(center);
        }

        /// <summary>
        /// Re-applying the stored center recomputes the edges, corners and Outline for the new
        /// size, which keeps them from going stale.
        /// </summary>
        protected void SetSize(double width, double height)
        {
            Width = width;
            Height = height;

            if (Center != null)
                SetLocation(Center);
        }

        /// <summary>
        /// The center must not be null, because its U and V are read directly. For example, center
        /// (10, 5), width 4 and height 2 give Top 6, Bottom 4, Right 12 and Left 8.
        /// </summary>
        public void SetLocation(UV center)
        {
            Center = center;

            Top = Center.V + HalfHeight;
            Bottom = Center.V - HalfHeight;
            Right = Center.U + HalfWidth;
            Left = Center.U - HalfWidth;

            Corner_TopLeft = new UV(Left, Top);
            Corner_TopRight = new UV(Right, Top);
            Corner_BottomRight = new UV(Right, Bottom);
            Corner_BottomLeft = new UV(Left, Bottom);

            Center_Top = new UV(Center.U, Top);
            Center_Bottom = new UV(Center.U, Bottom);
            Center_Right = new UV(Right, Center.V);
            Center_Left = new UV(Left, Center.V);

            // A new Outline is built on every call, from the bottom-left to the top-right corner,
            // both at z 0.
            Outline = new Autodesk.Revit.DB.Outline(new XYZ(Corner_BottomLeft.U, Corner_BottomLeft.V, 0), new XYZ(Corner_TopRight.U, Corner_TopRight.V, 0));
        }

        /// <summary>
        /// Width and Height are kept, so HasSize is unchanged and a later SetLocation restores
        /// every derived point.
        /// </summary>
        public void UnsetLocation()
        {
            Center = null;
            Top = 0;
            Bottom = 0;
            Right = 0;
            Left = 0;

            Corner_TopLeft = null;
            Corner_TopRight = null;
            Corner_BottomRight = null;
            Corner_BottomLeft= null;

            Center_Top = null;
            Center_Bottom = null;
            Center_Right = null;
            Center_Left = null;

            Outline = null;
        }

        /// <summary>
        /// Throws unless both size and location are set. Any enum value the switch does not list
        /// falls back to the top-left corner.
        /// </summary>
        public static UV GetAnchorPoint(Rectangle rectangle, AnchorPoint anchorPoint)
        {
            if(!rectangle.HasLocation || !rectangle.HasSize)
                throw new Exception("The given rectangle's anchor point cannot be calculated because the rectangle does not yet have it's size and/or location set");

            UV anchor;
            switch (anchorPoint)
            {
                case AnchorPoint.TopLeft:
                    anchor = rectangle.Corner_TopLeft;
                    break;
                case AnchorPoint.TopRight:
                    anchor = rectangle.Corner_TopRight;
                    break;
                case AnchorPoint.BottomRight:
                    anchor = rectangle.Corner_BottomRight;
                    break;
                case AnchorPoint.BottomLeft:
                    anchor = rectangle.Corner_BottomLeft;
                    break;
                case AnchorPoint.TopCenter:
                    anchor = rectangle.Center_Top;
                    break;
                case AnchorPoint.CenterRight:
                    anchor = rectangle.Center_Right;
                    break;
                case AnchorPoint.BottomCenter:
                    anchor = rectangle.Center_Bottom;
                    break;
                case AnchorPoint.CenterLeft:
                    anchor = rectangle.Center_Left;
                    break;
                case AnchorPoint.Center:
                    anchor = rectangle.Center;
                    break;
                default:
                    anchor = rectangle.Corner_TopLeft;
                    break;
            }
            return anchor;
        }
    }
}
