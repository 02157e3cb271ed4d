using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Glyph.Revit.Commands.AnnotationCollision
{
    public class DimensionSegmentText
    {
        public DimensionSegmentText(XYZ viewRightDirection, XYZ viewUpDirection, XYZ dimensionDirection, XYZ textPosition, XYZ origin, double heightOfText, double widthOfText)
        {
            TextPosition = textPosition;
            // When the view up direction is not parallel to Z, the origin is flattened to Z = 0.
            // Otherwise it is kept as given.
            Origin = viewUpDirection.IsParallel(XYZ.BasisZ) ? origin : new XYZ(origin.X, origin.Y, 0);
            HeightOfText = heightOfText;
            WidthOfText = widthOfText;
            // Half a unit of extra height is used only for the box. HeightOfText keeps the
            // unpadded value, so a height of 0.25 gives a box 0.75 tall.
            var boundingBoxCorners = FindDimensionTextCorners(viewRightDirection, viewUpDirection, dimensionDirection, textPosition, heightOfText + .5, widthOfText); // adjust height for some leeway
            BoundingBoxMax = boundingBoxCorners.topRight;
            BoundingBoxMin = boundingBoxCorners.bottomLeft;
        }
        public XYZ TextPosition { get; set; }
        public XYZ Origin { get; set; }
        public XYZ BoundingBoxMax { get; set; }
        public XYZ BoundingBoxMin { get; set; }
        public double HeightOfText { get; set; }
        public double WidthOfText { get; set; }

        // find out the actual dimension segment's width and height so we can find out the text end position from the center
        // we are not looking for the bounding box, as it is bigger than the actual text when bounding the line's rotation
        public (XYZ topRight, XYZ bottomLeft) FindDimensionTextCorners(XYZ viewRightDirection, XYZ viewUpDirection, XYZ dimensionDirection, XYZ textPosition, double heightOfText, double widthOfText)
        {
            // The box is measured from the text position. Height grows up, or to the left when the
            // text runs along the view up direction.
            if (viewUpDirection.IsParallel(XYZ.BasisZ)) // typical floor plan, element being vertical, coordinate system is on the layer/floor 
            {
                if (dimensionDirection.IsParallel(viewRightDirection)) // as dimension and viewRightDirection vector directions are the same
                {
                    // The box spans half the width on each side along view right, so a width of 2
                    // gives a box 2 wide. The min corner sits at the text position's level.
                    XYZ bottomCenterPoint = textPosition.MovePointByVectorAndDistance(viewRightDirection.Negate(), widthOfText / 2);
                    XYZ topCenterPoint = textPosition.MovePointByVectorAndDistance(viewRightDirection, widthOfText / 2);
                    XYZ topRightPoint = topCenterPoint.MovePointByVectorAndDistance(viewUpDirection, heightOfText);
                    return (topRightPoint, bottomCenterPoint);
                }
                else // element's rotation is different from the view's
                {
                    // Here the text runs along view up. Its width is laid out along up, and its
                    // height extends toward negative view right.
                    var rightCenterPoint = textPosition.MovePointByVectorAndDistance(viewUpDirection.Negate(), widthOfText / 2);
                    var bottomLeftPoint = rightCenterPoint.MovePointByVectorAndDistance(viewRightDirection.Negate(), heightOfText);

                    var leftCenterPoint = textPosition.MovePointByVectorAndDistance(viewUpDirection, widthOfText / 2);

                    // The max corner has the same view-right coordinate as the text position. Only
                    // the min corner is pushed left by the height.
                    return (leftCenterPoint, bottomLeftPoint); // since direction is different, we got to switch places within the rectangle
                }
            }
            else // frontal/sectional view (element being horizontal), coordinate system is 0 (project origin) by default, need to rotate
            {
                if (dimensionDirection.IsParallel(viewRightDirection)) // as dimension and viewRightDirection vector directions are the same
                {
                    // Here a full width is added on each side, so the box is twice the text width.
                    // A width of 3 spans 6 along view right.
                    XYZ leftCenterPoint = textPosition.MovePointByVectorAndDistance(viewRightDirection.Negate(), widthOfText);
                    XYZ rightCenterPoint = textPosition.MovePointByVectorAndDistance(viewRightDirection, widthOfText);
                    var topRightPoint = rightCenterPoint.MovePointByVectorAndDistance(viewUpDirection, heightOfText);
                    return (topRightPoint, leftCenterPoint);
                }
                else // element's rotation is different from the view's
                {
                    // A full width is added above and below along view up, so the span is twice
                    // the text width.
                    var bottomCenterPoint = textPosition.MovePointByVectorAndDistance(viewUpDirection.Negate(), widthOfText);
                    var bottomLeftPoint = bottomCenterPoint.MovePointByVectorAndDistance(viewRightDirection.Negate(), heightOfText);
                    var topCenterPoint = textPosition.MovePointByVectorAndDistance(viewUpDirection, widthOfText);

                    return (topCenterPoint, bottomLeftPoint); // since direction is different, we got to switch places within the rectangle
                }

            }
        }

    }
}
