/*
 * Bundles a wall graphic override, a list of element ids, an int crop flag and four double crop
 * offsets into one object. The constructor copies each argument into its member with no checks, so
 * a null argument is stored as given.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RalveZo.Glyph.Revit.Commands.AnnotationCollision
{
    public class CollisionGraphicsOverride
    {
        public CollisionGraphicsOverride(OverrideGraphicSettings existingWallOverride, List<ElementId> elementsHiddenFromView, int existingAnnotationCropValue, double topAnnotation, double rightAnnotation, double bottomAnnotation, double leftAnnotation)
        {
            PreviousWallOverrideGraphicSettings = existingWallOverride;
            // Only the list reference is stored, so later changes to the caller's list also show
            // through this property.
            ElementsHiddenFromView = elementsHiddenFromView;
            // Kept as the int that was passed in; it is not converted to a bool.
            WasAnnotationCropTurnedOn = existingAnnotationCropValue;
            TopAnnotationCrop = topAnnotation;
            RightAnnotationCrop = rightAnnotation;
            BottomAnnotationCrop = bottomAnnotation;
            LeftAnnotationCrop = leftAnnotation;
        }
        public int WasAnnotationCropTurnedOn;
        public double TopAnnotationCrop;
        public double RightAnnotationCrop;
        public double BottomAnnotationCrop;
        public double LeftAnnotationCrop;
        public List<ElementId> ElementsHiddenFromView { get; set; }
        public OverrideGraphicSettings PreviousWallOverrideGraphicSettings { get; set; }
    }
}
