/*
 * Finds free spots for annotations in a Revit view by exporting the view as a raster image and
 * treating dark pixels as occupied. ExportImageAnnotationCollision changes the view's graphics
 * inside a transaction group (black solid walls, hidden floors, grids and some levels, a tight
 * annotation crop), exports a JPEG, loads it as a Bitmap and paints existing spatial element tags
 * and dimension texts black. The returned object carries that bitmap, the magnification and two
 * crop edges, which RevitPointToPixelPoint and PixelPointToRevitPoint use to map between model and
 * pixel coordinates. IsTagPointFree and AreDimensionTextsFree step candidate boxes across the
 * bitmap until the measured ratio is low enough, and paint each chosen box black so later calls
 * avoid it. ReturnToOriginalGraphics undoes the graphics changes, and two static methods remove
 * the exported files and their folder.
 */
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Revit.Commands.Tags.Helpers;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ThirdParty.Revit;

namespace RalveZo.Glyph.Revit.Commands.AnnotationCollision;

using Convert = System.Convert;

/// <summary>
/// Holds the state one collision pass shares across calls: the bitmap is both the exported view and
/// the running occupancy map, so every placement painted into it changes what later calls see.
/// Instances come from ExportImageAnnotationCollision, which leaves the view's graphics changed
/// until ReturnToOriginalGraphics is called with the same instance.
/// </summary>
public class AnnotationCollision
{
    /// <summary>
    /// Mutated in place by IsTagPointFree and AreDimensionTextsFree; pixels painted black count as
    /// occupied for every later check. This class disposes it only when building the instance
    /// fails.
    /// </summary>
    public Bitmap ExportedImage { get; set; }
    /// <summary>
    /// Pixels per outline unit, used for the export and for every model-to-pixel conversion.
    /// ExportImageAnnotationCollision fixes it at 250, and PixelPointToRevitPoint divides by a
    /// literal 250 in its plan-like branch, so the two values must stay equal.
    /// </summary>
    public int Magnification { get; set; }

    /// <summary>
    /// Snapshot of what ChangeViewGraphicsSettings altered (previous wall overrides, hidden element
    /// ids, previous annotation crop state); ReturnToOriginalGraphics reads it to restore the view.
    /// </summary>
    public CollisionGraphicsOverride CollisionOverrideGraphics { get; set; }

    /// <summary>
    /// Crop-region edge parallel to the view's right direction, picked and reversed by
    /// GetViewBottomAndLeftCropBoxCurve; its length and start point anchor the horizontal axis of
    /// the mapping used in views whose up direction is vertical.
    /// </summary>
    public Curve CropBoxBottomCurve { get; set; }

    /// <summary>
    /// Crop-region edge parallel to the up direction and nearest to the bottom edge's start; its
    /// length scales the vertical axis of that same mapping, and RevitPointToPixelPoint takes its
    /// lower end as origin.
    /// </summary>
    public Curve CropBoxLeftCurve { get; set; }
    public AnnotationCollision(Bitmap exportedImage, int magnification, CollisionGraphicsOverride collisionOverrideGraphics,
        Curve bottomCurve, Curve leftCurve)
    {
        ExportedImage = exportedImage;
        Magnification = magnification;
        CollisionOverrideGraphics= collisionOverrideGraphics;
        CropBoxBottomCurve= bottomCurve;
        CropBoxLeftCurve= leftCurve;
    }

    /// <summary>
    /// Returns null, with every change to the view rolled back, when the export yields no file or
    /// anything throws. On success the group is assimilated, so the graphics changes stay in the
    /// document as one undo step until ReturnToOriginalGraphics reverses them.
    /// </summary>
    public static AnnotationCollision ExportImageAnnotationCollision(View view)
    {
        string fileName = "";
        using TransactionGroup tg = new(view.Document);
        // The group wraps the graphics transactions and the export transaction, so a single
        // RollBack undoes all of them.
        tg.Start("collision Execute");
        using Transaction t = TransactionUtilities.SetFailureHandling(new Transaction(view.Document));

        try
        {
            // Each outline unit becomes 250 pixels; PixelPointToRevitPoint repeats this value
            // literally.
            int magnification = 250;
            // Starts and commits transaction t itself, possibly twice, so t is closed again before
            // the export transaction below reuses it.
            CollisionGraphicsOverride collisionOverrideGraphics = ChangeViewGraphicsSettings(view, t);
            // The export writes into GlyphState.AnnotationCollisionDirectory, which has to exist
            // before the image is written.
            GlyphState.EnsureDirectoriesExist();
            // The export runs after the graphics changes are committed, so the picture shows the
            // black walls, the hidden elements and the tightened annotation crop.
            t.Start("Export Image");
            fileName = ExportViewImage(view, magnification);
            t.Commit();

            (Curve bottomCurve, Curve leftCurve) cropBoxData = GetViewBottomAndLeftCropBoxCurve(view);
            // Checks the path ExportViewImage built; an empty or missing path leaves nothing to
            // analyse, so the group rollback undoes the graphics changes before returning null.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                tg.RollBack();
                return null;
            }

            Bitmap exportedImage = null;
            try
            {
                // A Bitmap loaded from a file keeps that file locked until the bitmap is disposed,
                // so DeleteStoredAnnotationCollisionImages cannot remove this image while the
                // instance is alive.
                exportedImage = new Bitmap(fileName);
                // Existing tags and dimension texts are painted black before any placement search,
                // so they count as occupied however they rendered in the JPEG.
                SetBlackPixels(view, exportedImage, cropBoxData.bottomCurve, cropBoxData.leftCurve, magnification);
                // Assimilate merges the committed transactions into one undo entry and keeps their
                // changes.
                tg.Assimilate();
                return new AnnotationCollision(exportedImage, magnification, collisionOverrideGraphics, cropBoxData.bottomCurve,
                    cropBoxData.leftCurve);
            }
            catch
            {
                // Frees the bitmap if painting fails; the rethrow reaches the outer catch, which
                // rolls everything back.
                exportedImage?.Dispose();
                throw;
            }
        }
        catch (Exception)
        {
            // Transaction t can still be open when the failure happened inside it, and it has to
            // be rolled back before the group can be.
            if (t.HasStarted())
            {
                t.RollBack();
                tg.RollBack();
                return null;
            }
            tg.RollBack();
            return null;
        }
    }

    /// <summary>
    /// Marks annotations already in the view as occupied: for each spatial element tag owned by the
    /// view, the box between its view bounding-box corners; for each dimension with a straight
    /// curve, every estimated text box from GetDimensionTextBoundingBox. Corners go through
    /// RevitPointToPixelPoint with the same crop curves and magnification as later lookups, so the
    /// painted areas line up with later candidate boxes.
    /// </summary>
    private static void SetBlackPixels(View view, Bitmap exportedImage, Curve bottomCurve, Curve leftCurve, int magnification)
    {
        List<SpatialElementTag> spatiaTags = new FilteredElementCollector(view.Document, view.Id)
            .OfClass(typeof(SpatialElementTag)).Cast<SpatialElementTag>().ToList();

        foreach(var spatialElementTag in spatiaTags) 
        {
            BoundingBoxXYZ bbBbElementTag = spatialElementTag.get_BoundingBox(view);
            // Tags with no bounding box in this view are skipped.
            if (bbBbElementTag == null)
            {
                continue;
            }
            XYZ maxPoint = bbBbElementTag.Max;
            XYZ minPoint = bbBbElementTag.Min;
            (int maxX, int maxY) =  RevitPointToPixelPoint(view, maxPoint, bottomCurve, leftCurve, magnification);
            (int minX, int minY) = RevitPointToPixelPoint(view, minPoint, bottomCurve, leftCurve, magnification);
            PaintPixelsBetweenTwoPointsBlack(exportedImage, (maxX, maxY), (minX, minY));
        }

        List<Dimension> allDimensionInView = new FilteredElementCollector(view.Document, view.Id)
            .OfClass(typeof(Dimension)).Cast<Dimension>().ToList();
        foreach (var dimension in allDimensionInView) 
        {
            // Only linear dimensions are handled; GetDimensionTextBoundingBox casts the curve to
            // Line and reads its direction, so a dimension with any other curve would throw there.
            if (dimension.Curve as Line == null)
            {
                continue;
            }

            DimensionTextSizes dimensionHeightWidth = GetDimensionTextBoundingBox(view, dimension);
            foreach (DimensionSegmentText segmentText in dimensionHeightWidth.SegmentTexts)
            {
                (int maxX, int maxY) = RevitPointToPixelPoint(view, segmentText.BoundingBoxMax, bottomCurve, leftCurve, magnification);
                (int minX, int minY) = RevitPointToPixelPoint(view, segmentText.BoundingBoxMin, bottomCurve, leftCurve, magnification);
                PaintPixelsBetweenTwoPointsBlack(exportedImage, (maxX, maxY), (minX, minY));
            }
        }
    }

    /// <summary>
    /// Prepares the view for a readable collision image and records how to undo it. Within
    /// transaction t it gives walls a solid black cut pattern (on the view template if one is
    /// assigned) and tightens the annotation crop; afterwards it hides floors, grids, levels in
    /// elevations and sections, elements the tighter crop removed, and broken section annotations
    /// outside the view's bounding box. Returns null when overrides are not allowed or no solid
    /// fill pattern exists.
    /// </summary>
    private static CollisionGraphicsOverride ChangeViewGraphicsSettings(View view, Transaction t)
    {
        List<ElementId> elementsHiddenFromView = new List<ElementId>();

        t.Start("Change graphics");

        if (!view.AreGraphicsOverridesAllowed())
        {
            return null;
        }

        // Remembered so ReturnToOriginalGraphics can put the wall overrides back exactly as they
        // were.
        OverrideGraphicSettings previousWallOverrideGraphicSettings = view.GetCategoryOverrides(new ElementId(BuiltInCategory.OST_Walls));

        // When a template controls the view, the template's overrides are the ones in effect and
        // the ones changed below, so the snapshot is taken from the template instead.
        if (view.ViewTemplateId != ElementId.InvalidElementId)
        {
            //Control walls in the view template
            if (view.Document.GetElement(view.ViewTemplateId) is View parentView)
            {
                previousWallOverrideGraphicSettings = parentView.GetCategoryOverrides(new ElementId(BuiltInCategory.OST_Walls));
            }
        }

        OverrideGraphicSettings newWallOverrideGraphicSettings = new OverrideGraphicSettings();
        // A black cut foreground with a solid fill makes cut walls fully dark, so their pixels
        // read as occupied.
        newWallOverrideGraphicSettings.SetCutForegroundPatternColor(new Autodesk.Revit.DB.Color(000, 000, 000));

        List<FillPatternElement> allFillPatternElements = new FilteredElementCollector(view.Document)
            .OfClass(typeof(FillPatternElement))
            .WhereElementIsNotElementType()
            .OfType<FillPatternElement>()
            .ToList();

        FillPatternElement filledPattern = null;
        // Takes the first solid fill pattern in collector order.
        foreach (FillPatternElement fillPatternElement in allFillPatternElements)
        {
            FillPattern fillPattern = fillPatternElement.GetFillPattern();
            if (fillPattern != null)
            {
                if (fillPattern.IsSolidFill)
                {
                    filledPattern = fillPatternElement;
                    break;
                }
            }
        }

        if (filledPattern == null)
        {
            return null;
        }

        newWallOverrideGraphicSettings.SetCutForegroundPatternId(filledPattern.Id);

        // Changing the template affects every view that uses it until ReturnToOriginalGraphics
        // restores the previous settings.
        if (view.ViewTemplateId == ElementId.InvalidElementId)
        {
            view.SetCategoryOverrides(new ElementId(BuiltInCategory.OST_Walls), newWallOverrideGraphicSettings);
        }
        else
        {
            //changes the wall overrides in the view template
            (view.Document.GetElement(view.ViewTemplateId) as View).SetCategoryOverrides(new ElementId(BuiltInCategory.OST_Walls), newWallOverrideGraphicSettings);
        }

        // Floors and grids are hidden so their pixels do not block placements.
        elementsHiddenFromView.AddRange(
            new FilteredElementCollector(view.Document, view.Id).OfCategory(BuiltInCategory.OST_Floors).Select(x => x.Id)
            .ToList());
        elementsHiddenFromView.AddRange(
            new FilteredElementCollector(view.Document, view.Id).OfCategory(BuiltInCategory.OST_Grids).Select(x => x.Id)
            .ToList());
        // Levels are hidden only in elevations and sections.
        if (view.ViewType == ViewType.Elevation || view.ViewType == ViewType.Section)
        {
            elementsHiddenFromView.AddRange(
                new FilteredElementCollector(view.Document, view.Id).OfCategory(BuiltInCategory.OST_Levels).Select(x => x.Id)
                .ToList());
        }

          // Captured before the crop changes below and used later as the bounds for the broken
          // section annotation test.
          BoundingBoxXYZ viewBoundingBox = view.get_BoundingBox(null);
        XYZ minViewBoundingBoxPoint = viewBoundingBox.Min;
        XYZ maxViewBoundingBoxPoint = viewBoundingBox.Max;

        // Id snapshot taken before the annotation crop is enabled; it is compared with a second
        // snapshot taken after the commit.
        List<ElementId> collectAllElementsInViewBeforeAnnotationCrop = new FilteredElementCollector(view.Document, view.Id)
           .ToElements().Select(x => x.Id)
           .ToList();

        Parameter cropAnnotationParameter = view.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE);
        ViewCropRegionShapeManager viewCropRegion = view.GetCropRegionShapeManager();
        // Tuple of (annotation crop was on, top, right, bottom, left offsets). It stays all zeros
        // when the parameter is missing or read-only, so the restore step treats the crop as
        // having been off.
        var crop = (0, 0.0, 0.0, 0.0, 0.0);
        if (cropAnnotationParameter != null && !cropAnnotationParameter.IsReadOnly)
        {
            int wasAnnotationCropTurnedOn = cropAnnotationParameter.AsInteger();
            crop = (wasAnnotationCropTurnedOn, 0, 0, 0, 0);
            // Offsets are only saved when the crop was already on; otherwise restoring just
            // switches the parameter back to 0.
            if (wasAnnotationCropTurnedOn.Equals(1))
            {
                crop = (wasAnnotationCropTurnedOn, viewCropRegion.TopAnnotationCropOffset,
                            viewCropRegion.RightAnnotationCropOffset,
                            viewCropRegion.BottomAnnotationCropOffset,
                            viewCropRegion.LeftAnnotationCropOffset);
            }
            // Annotation crop is forced on so the offsets set below take effect.
            cropAnnotationParameter.Set(1);
        }

        if (viewCropRegion.CanHaveAnnotationCrop)
        {
            // All four offsets get the same small value, pulling the annotation crop in close to
            // the model crop.
            viewCropRegion.BottomAnnotationCropOffset = 0.010416667;
            viewCropRegion.TopAnnotationCropOffset = 0.010416667;
            viewCropRegion.LeftAnnotationCropOffset = 0.010416667;
            viewCropRegion.RightAnnotationCropOffset = 0.010416667;
        }
        // Committing before the second collection lets the collector see the view after the crop
        // change.
        t.Commit();

        List<ElementId> collectAllElementsInViewAfterAnnotationCrop = new FilteredElementCollector(view.Document, view.Id).ToElements()
            .Select(x => x.Id)
            .ToList();

        // Ids present before the crop change but not after it join the hidden list, which is
        // passed to HideElements here and to UnhideElements when restoring.
        elementsHiddenFromView.AddRange(collectAllElementsInViewBeforeAnnotationCrop.Where(x => !collectAllElementsInViewAfterAnnotationCrop.Contains(x)));

        FilteredElementCollector collector = new FilteredElementCollector(view.Document, view.Id);
        ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_BrokenSectionAnnotation);
        List<Element> allBrokenSectionAnnotationsInView = collector.WherePasses(filter).WhereElementIsNotElementType().ToElements().ToList();
        foreach (Element brokenSectionAnnotation in allBrokenSectionAnnotationsInView)
        {
            ElementId typeId = brokenSectionAnnotation.GetTypeId();
            if (typeId == null)
            {
                continue;
            }
            ViewFamilyType viewFamilyType = view.Document.GetElement(typeId) as ViewFamilyType;
            // Only annotations whose type is a ViewFamilyType other than Detail are considered;
            // all others are skipped.
            if (viewFamilyType == null || viewFamilyType.ViewFamily == ViewFamily.Detail)
            {
                continue;
            }

            BoundingBoxXYZ bbBrokenSectuionAnnotation = brokenSectionAnnotation.get_BoundingBox(view);
            if (bbBrokenSectuionAnnotation != null)
            {
                //Only elements that are visible in the view should be tested
                if (view.ViewType == ViewType.CeilingPlan || view.ViewType == ViewType.FloorPlan || view.ViewType == ViewType.EngineeringPlan ||
                    view.ViewType == ViewType.AreaPlan)
                {
                    // Plan-like views compare only X and Y against the view bounding box captured
                    // earlier; an annotation sticking out on any side is hidden.
                    if (bbBrokenSectuionAnnotation.Max.X > maxViewBoundingBoxPoint.X || bbBrokenSectuionAnnotation.Max.Y > maxViewBoundingBoxPoint.Y
                        || bbBrokenSectuionAnnotation.Min.X < minViewBoundingBoxPoint.X || bbBrokenSectuionAnnotation.Min.Y < minViewBoundingBoxPoint.Y)
                    {
                        elementsHiddenFromView.Add(brokenSectionAnnotation.Id);
                    }
                }
                else
                {
                    // Other views compare Z as well.
                    if (bbBrokenSectuionAnnotation.Max.X > maxViewBoundingBoxPoint.X || bbBrokenSectuionAnnotation.Max.Y > maxViewBoundingBoxPoint.Y
                    || bbBrokenSectuionAnnotation.Max.Z > maxViewBoundingBoxPoint.Z || bbBrokenSectuionAnnotation.Min.X < minViewBoundingBoxPoint.X
                    || bbBrokenSectuionAnnotation.Min.Y < minViewBoundingBoxPoint.Y || bbBrokenSectuionAnnotation.Min.Z < minViewBoundingBoxPoint.Z)
                    {
                        elementsHiddenFromView.Add(brokenSectionAnnotation.Id);
                    }
                }
            }
        }
        // HideElements is only called with a non-empty list, in a second use of t after the first
        // commit.
        if (elementsHiddenFromView.Any())
        {
            t.Start("Change graphics");
            view.HideElements(elementsHiddenFromView);
            t.Commit();
        }

        // The crop values are passed in the same order they are stored in the tuple: was-on flag,
        // top, right, bottom, left.
        return new CollisionGraphicsOverride(previousWallOverrideGraphicSettings, elementsHiddenFromView, crop.Item1, crop.Item2, crop.Item3,crop.Item4, crop.Item5);
    }

    /// <summary>
    /// Exports the view as a JPEG sized from the view outline, and returns the path the caller
    /// should load, or an empty string for a null view. The file name starts with a random number
    /// from 0 to 999999. The returned path joins that number, " - " and the view title with ": "
    /// replaced by " - ", and the caller checks that the file exists before using it.
    /// </summary>
    private static string ExportViewImage(View view, int magnification)
    {
        if (view == null)
        {
            return "";
        }

        string exportPath = GlyphState.AnnotationCollisionDirectory;
        Random random = new Random();
        string namePath = $"{random.Next(0, 1000000)}";

        string imagePath = Path.Combine(exportPath, namePath + ".jpg");

        BoundingBoxUV viewBoundingBox = view.Outline;
        // The distance from the outline's minimum corner to (Max.U, Min.V) is the outline's
        // horizontal extent; with FitDirection Horizontal it sets the image width. Example: an
        // extent of 2.0 at magnification 250 gives a PixelSize of 500.
        double height = viewBoundingBox.Min.DistanceTo(new UV(viewBoundingBox.Max.U, viewBoundingBox.Min.V));
        ImageExportOptions options = new ImageExportOptions();
        options.ZoomType = ZoomFitType.FitToPage;
        options.PixelSize = Convert.ToInt32(height * magnification);
        options.FilePath = imagePath;
        options.ViewName = view.Name;
        options.SetViewsAndSheets(new List<ElementId>() { view.Id });
        options.ImageResolution = ImageResolution.DPI_300;
        options.ShadowViewsFileType = ImageFileType.JPEGLossless;
        options.ExportRange = ExportRange.SetOfViews;
        options.FitDirection = FitDirectionType.Horizontal;
        view.Document.ExportImage(options);
        string viewTitle = view.Title.Replace(": ", " - ");
        return Path.Combine(exportPath, namePath + " - " + viewTitle + ".jpg");
    }

    /// <summary>
    /// Maps a model point to image pixels, with y growing downward. Views whose up direction is not
    /// vertical scale X and Y between the crop box and the outline and then shift the result. Views
    /// with a vertical up direction measure the point along the crop's bottom and left edges as
    /// percentages of their lengths. Both results are multiplied by magnification, rounded by
    /// Convert.ToInt32 and made non-negative with Math.Abs. Returns (0, 0) when both crop curves
    /// are null, which IsTagPointFree treats as failure.
    /// </summary>
    public static (int, int) RevitPointToPixelPoint(View view, XYZ pointToCompare, Curve bottomCurve, Curve leftCurve, int magnification)
    {
        BoundingBoxXYZ cropBox = view.CropBox;
        // Only crop Max.X and Min.Y are used; they are the divisors for the scaling below.
        XYZ maxVal = new XYZ(cropBox.Max.X, cropBox.Min.Y, 0);

        BoundingBoxUV viewBoundingBox = view.Outline;
        XYZ pointResult =null;
        if (!view.UpDirection.IsParallel(XYZ.BasisZ))
        {
            // The outline point (Max.U, Min.V) supplies the multipliers: X is scaled by Max.U /
            // crop Max.X and Y by Min.V / crop Min.Y.
            XYZ pointFromLocTocropViewOutlineMaxPoint = new(viewBoundingBox.Max.U, viewBoundingBox.Min.V, 0);
            double pointXXZDistManhattan = pointToCompare.X * pointFromLocTocropViewOutlineMaxPoint.X;
            double pointXXZLocSmallVector = pointXXZDistManhattan / maxVal.X;

            double pointYYZDistManhattan = pointToCompare.Y * pointFromLocTocropViewOutlineMaxPoint.Y;
            double pointYYZLocSmallVector = pointYYZDistManhattan / maxVal.Y;
            XYZ smallVector = new XYZ(pointXXZLocSmallVector, pointYYZLocSmallVector, 0);

            // The shift uses the distance between the outline's minimum corner and the origin,
            // along the direction XYZUtil.FindDirection gives for that pair;
            // PixelPointToRevitPoint applies the same shift with the direction negated.
            XYZ directionLocTocropViewOutlineMinPoint = XYZUtil.FindDirection(new XYZ(viewBoundingBox.Min.U, viewBoundingBox.Min.V, 0),
                                                                                   new XYZ(0, 0, 0));

            double distLocTocropViewOutlineMinPoint = (new XYZ(viewBoundingBox.Min.U, viewBoundingBox.Min.V, 0)).DistanceTo(new XYZ(0, 0, 0));
            XYZ pointFromLocTocropViewOutlineMinPoint = XYZUtil.MovePointByVectorAndDistance(smallVector, directionLocTocropViewOutlineMinPoint,
                                                                                                          distLocTocropViewOutlineMinPoint);


            // Moves by the outline's height in the negative Y direction; Math.Abs at the end turns
            // the resulting negative values into positive pixel coordinates.
            pointResult = XYZUtil.MovePointByVectorAndDistance(pointFromLocTocropViewOutlineMinPoint, XYZ.BasisY.Negate(), viewBoundingBox.Max.V - viewBoundingBox.Min.V);
        }
        else
        {
            (Curve bottomCurve, Curve leftCurve) cropBoxData = (bottomCurve, leftCurve);
            if (cropBoxData.bottomCurve == null && cropBoxData.leftCurve == null)
            {
                return default((int,int));
            }

            XYZ p1 = cropBoxData.leftCurve.GetEndPoint(0);
            XYZ p2 = cropBoxData.leftCurve.GetEndPoint(1);

            // Origin is whichever end of the left crop edge has the smaller Z.
            XYZ origin = ((p1.Z > p2.Z) ? p2 : p1);
            // Plane through the origin spanned by the view's right and up directions; projecting
            // onto it removes the point's depth along the view direction.
            Plane viewPlane = Plane.CreateByThreePoints(
                origin,
                XYZUtil.MovePointByVectorAndDistance(origin, view.RightDirection, 1),
                XYZUtil.MovePointByVectorAndDistance(origin, view.UpDirection, 1)
            );
            // Plane spanned by the view direction and the right direction; the distance from the
            // origin to a point's projection here is its offset along the crop bottom.
            Plane wallPlane = Plane.CreateByThreePoints(
                origin,
                XYZUtil.MovePointByVectorAndDistance(origin, view.ViewDirection, 1),
                XYZUtil.MovePointByVectorAndDistance(origin, view.RightDirection, 1)
            );
            var (bottomCurveLength, leftCurveLength) = (cropBoxData.bottomCurve.Length,
                                                             cropBoxData.leftCurve.Length);

            double exportedImageWidth = viewBoundingBox.Max.U - viewBoundingBox.Min.U;
            double exportedImageHeigth = viewBoundingBox.Max.V - viewBoundingBox.Min.V;
            // Plane spanned by the view direction and the up direction; the distance to the
            // projection here is the offset along the left edge.
            Plane viewPlaneForViewPointToCompare = Plane.CreateByThreePoints(
                origin,
                XYZUtil.MovePointByVectorAndDistance(origin, view.ViewDirection, 1),
                XYZUtil.MovePointByVectorAndDistance(origin, view.UpDirection, 1)
            );

            XYZ projectionPointToCompare = JtPlaneExtensionMethods.ProjectOnto(viewPlane, pointToCompare);
            XYZ viewPlaneForViewPointToCompareProjectionPointToCompare =
                JtPlaneExtensionMethods.ProjectOnto(viewPlaneForViewPointToCompare, projectionPointToCompare);
            XYZ wallPlaneProjectionPointToCompare = JtPlaneExtensionMethods.ProjectOnto(wallPlane, projectionPointToCompare);

            // Both offsets become percentages of the crop edges and then fractions of the outline
            // size, with y measured down from the top. Example: bottom edge 40, left edge 24, a
            // point 10 across and 6 up, outline 2.0 by 1.5: rato 25, distToHeight 25, val1 0.5,
            // val2 1.125, giving pixels (125, 281) at magnification 250.
            double rato = (origin.DistanceTo(wallPlaneProjectionPointToCompare) * 100) / bottomCurveLength;
            double distToHeight = (origin.DistanceTo(viewPlaneForViewPointToCompareProjectionPointToCompare) * 100) / leftCurveLength;

            double val1 = (rato * exportedImageWidth) / 100;
            double val2 = (exportedImageHeigth) - ((distToHeight * exportedImageHeigth) / 100);
            pointResult = new XYZ(val1, val2, 0);
        }

        // Convert.ToInt32 rounds halves to the even integer: 281.25 gives 281 and 2.5 gives 2.
        int x = Math.Abs(Convert.ToInt32(pointResult.X * magnification));
        int y = Math.Abs(Convert.ToInt32(pointResult.Y * magnification));
        return (x, y);
    }

    /// <summary>
    /// Inverse of RevitPointToPixelPoint for the same view and crop curves, used to turn a chosen
    /// pixel back into a model point. Plan-like views undo the scaling and shifts; views with a
    /// vertical up direction turn the pixel into percentages of the image size and walk those
    /// fractions along the crop's bottom and left edges. Because the forward mapping rounds to
    /// whole pixels, a round trip lands near the starting point rather than exactly on it.
    /// </summary>
    public static XYZ PixelPointToRevitPoint(View view, int imageWidth, int imageHeight, Curve cropBoxBottomCurve, Curve cropBoxLeftCurve,
        (int, int) newPixelValue)
    {
        BoundingBoxXYZ cropBox = view.CropBox;
        BoundingBoxUV viewBoundingBox = view.Outline;

        if (!view.UpDirection.IsParallel(XYZ.BasisZ))
        {
            XYZ maxVal = new XYZ(cropBox.Max.X, cropBox.Min.Y, 0);
            XYZ directionLocTocropViewOutlineMinPoint = XYZUtil.FindDirection(new XYZ(viewBoundingBox.Min.U, viewBoundingBox.Min.V, 0),
                                                                              new XYZ(0, 0, 0));

            double distLocTocropViewOutlineMinPoint = (new XYZ(viewBoundingBox.Min.U, viewBoundingBox.Min.V, 0)).DistanceTo(new XYZ(0, 0, 0));

            XYZ pointFromLocTocropViewOutlineMaxPoint = new(viewBoundingBox.Max.U, viewBoundingBox.Min.V, 0);

            // Divides by 250 rather than by a magnification argument, matching the value set in
            // ExportImageAnnotationCollision; pixel y is negated because image rows grow downward.
            XYZ smallVectorFromPixel = new XYZ(Convert.ToDouble(newPixelValue.Item1) / 250, -Convert.ToDouble(newPixelValue.Item2) / 250, 0);
            // Moves up by the outline height to reverse the downward shift of the forward mapping.
            XYZ pointFromLocTocropViewOutlineMinPoint = XYZUtil.MovePointByVectorAndDistance(smallVectorFromPixel, XYZ.BasisY,
                                                                                             viewBoundingBox.Max.V - viewBoundingBox.Min.V);

            XYZ pointFromLocTocropViewOutlineLocPoint = XYZUtil.MovePointByVectorAndDistance(pointFromLocTocropViewOutlineMinPoint,
                                                                                             directionLocTocropViewOutlineMinPoint.Negate(),
                                                                                             distLocTocropViewOutlineMinPoint);

            // Scales back by crop Max.X / outline Max.U and crop Min.Y / outline Min.V, reversing
            // the forward multipliers.
            double pointX = (pointFromLocTocropViewOutlineLocPoint.X * maxVal.X) / pointFromLocTocropViewOutlineMaxPoint.X;
            double pointY = (pointFromLocTocropViewOutlineLocPoint.Y * maxVal.Y) / pointFromLocTocropViewOutlineMaxPoint.Y;
            return new XYZ(pointX, pointY, 0);
        }
        else
        {
            // Percentages of the image size. Example: in a 500-pixel-wide image, pixel x 125 gives
            // 25%, which is 10 along a bottom edge of 40.
            double percentageWidth = newPixelValue.Item1 * 100d / imageWidth;
            double percentageHeight = newPixelValue.Item2 * 100d / imageHeight;

            double bottomCurveDistanceToTravel = (percentageWidth * cropBoxBottomCurve.Length) / 100;
            // Starts at endpoint 0 of the reversed bottom edge and moves along the view's right
            // direction.
            XYZ bottomCurvePoint = XYZUtil.MovePointByVectorAndDistance(cropBoxBottomCurve.GetEndPoint(0), view.RightDirection,
                                                                          bottomCurveDistanceToTravel);

            // Image y grows downward, so the distance walked up the left edge uses 100 minus the
            // percentage: a pixel at 25% of the height lies 75% of the left edge length up.
            double leftCurveDistanceToTravel = ((100 - percentageHeight) * cropBoxLeftCurve.Length) / 100;

            return XYZUtil.MovePointByVectorAndDistance(bottomCurvePoint, view.UpDirection, leftCurveDistanceToTravel);
        }
    }


    /// <summary>
    /// Blackens the pixels QuadrantSquare reports between two corners, using the first element of
    /// each returned pair as the (x, y) coordinate; PaintPixelBlack drops any pixel outside the
    /// image interior.
    /// </summary>
    private static void PaintPixelsBetweenTwoPointsBlack(Bitmap image, (int, int) maxPlacementPoint, (int, int) minPlacementPoint)
    {
        var pixelsFree = QuadrantSquare.GetPixelsBetweenTwoPixel(image, maxPlacementPoint, minPlacementPoint).Select(x => x.Item1).ToList();
        if (pixelsFree.Any())
        {
            foreach (var pixel in pixelsFree)
            {
                PaintPixelBlack(image, pixel.Item1, pixel.Item2);
            }
        }
    }

    /// <summary>
    /// Only interior pixels are written, with x from 1 to Width - 2 and y from 1 to Height - 2. In
    /// a 500-pixel-wide image, x = 0 and x = 499 are ignored, so the border is never painted and
    /// out-of-range coordinates never reach SetPixel, which throws for them.
    /// </summary>
    private static void PaintPixelBlack(Bitmap image, int x, int y)
    {
        if (x >= (image.Width - 1) || y >= (image.Height - 1) || x <= 0 || y <= 0)
        {
            return;
        }
        image.SetPixel(x, y, System.Drawing.Color.Black);
    }

    /// <summary>
    /// Searches for a shift that moves a linear dimension's texts into less occupied pixels, and
    /// returns it as a model-space vector. Returns null for non-linear dimensions, dimensions with
    /// no text boxes or no movements. Each trial moves every segment box by the same pixel offset
    /// along one movement, and the mean QuadrantSquare.Ratio over the segments must be 20 or lower.
    /// The box set finally chosen is painted black even when no trial met the limit, so later calls
    /// treat it as taken.
    /// </summary>
    public static XYZ AreDimensionTextsFree(View view, Bitmap exportedImage, Dimension dimension, Curve bottomCurve, Curve leftCurve, int magnification)
    {
        if (dimension.Curve is not Line dimensionCurve)
        {
            return null;
        }

        XYZ dimensionDirection = dimensionCurve.Direction;

        DimensionTextSizes dimensionHeightWidth = GetDimensionTextBoundingBox(view, dimension);

        if (!dimensionHeightWidth.SegmentTexts.Any())
        {
            return null;
        }

        // The origin of the first segment text is the reference point: its pixel position follows
        // the trial offsets, and its model distance to the final position gives the shift length.
        XYZ lastPointFirstTextSegment = dimensionHeightWidth.SegmentTexts.FirstOrDefault().Origin;
        (int pixelX, int pixelY) possibleTextPlacementPoint = RevitPointToPixelPoint(view, lastPointFirstTextSegment, bottomCurve, leftCurve, magnification);
        (int pixelX, int pixelY) originalTextPlacementPoint = possibleTextPlacementPoint;

        // Upper bound accepted for the mean ratio; ratioArea starts above it so the loop runs at
        // least once.
        double goodPercentage = 20;
        double ratioArea = 1000;
        int dimensionTextSegmentsCount = dimensionHeightWidth.SegmentTexts.Count;
        int increaseDistancePixelValue = 0;

        List<XYZ> dimensionMovements = GetDimensionMovementsBasedOnCategoryAndViewType(view, dimensionDirection);
        if (!dimensionMovements.Any())
        {
            return null;
        }

        // Only the X and Y of a movement, rounded to integers, become pixel steps per offset
        // increment.
        XYZ firstModyfyPoint = dimensionMovements.FirstOrDefault();
        int firstModyfyPointX = Convert.ToInt32(firstModyfyPoint.X);
        int firstModyfyPointY = Convert.ToInt32(firstModyfyPoint.Y);

        // Pixel corners are computed once here; each trial only adds an offset to them.
        List<(DimensionSegmentText, (int, int) maxPoint, (int, int) minPoint)> dimensionSegmentAndPixelPoints =
                                             BuildDimensionSegmentAndPixelPoint(view, bottomCurve, leftCurve, magnification, dimensionHeightWidth.SegmentTexts);

        int countCombinations = 0;
        List<QuadrantSquare> quadrantSquares = new List<QuadrantSquare>();
        List<(double, (int, int), List<QuadrantSquare>, XYZ)> allCombinationsSaved = new List<(double, (int, int), List<QuadrantSquare>, XYZ)>();
        // Trial order: offsets 0 to 6 along the first movement, then 0 to 6 along the second. Once
        // the second movement is exhausted (countCombinations is already 1), the saved trial with
        // the lowest mean ratio wins, restoring its anchor pixel, boxes and movement.
        // GetDimensionMovementsBasedOnCategoryAndViewType returns two movements in every branch,
        // so at most 14 trials run.
        while (ratioArea > goodPercentage)
        {
            if (increaseDistancePixelValue > 6)
            {
                if (countCombinations==1)
                {
                    double minValue = allCombinationsSaved.Select(x => x.Item1).Min();
                    (double, (int, int), List<QuadrantSquare>, XYZ) save = allCombinationsSaved.FirstOrDefault(x => x.Item1.Equals(minValue));
                    possibleTextPlacementPoint = save.Item2;
                    quadrantSquares = save.Item3;
                    firstModyfyPoint = save.Item4;
                    break;
                }
                countCombinations += 1;
                XYZ getNextMovementIfClosest = dimensionMovements.ElementAtOrDefault(countCombinations);
                if (getNextMovementIfClosest == null)
                {
                    break;
                }
                else
                {
                    firstModyfyPointX = Convert.ToInt32(getNextMovementIfClosest.X);
                    firstModyfyPointY = Convert.ToInt32(getNextMovementIfClosest.Y);
                    firstModyfyPoint = getNextMovementIfClosest;
                    // Resetting the anchor pixel keeps each movement's offsets relative to the
                    // original text position.
                    possibleTextPlacementPoint = originalTextPlacementPoint;
                    increaseDistancePixelValue = 0;
                    continue;
                }
            }
            double sumRatio = 0;
            List<QuadrantSquare> newQuadrantSquares = new List<QuadrantSquare>();
            foreach (var dimensionSegmentTextPixels in dimensionSegmentAndPixelPoints)
            {
                (int x, int y) newMaxPlacementPoint = (dimensionSegmentTextPixels.Item2.Item1 + (firstModyfyPointX * increaseDistancePixelValue),
                                                            dimensionSegmentTextPixels.Item2.Item2 - (firstModyfyPointY * increaseDistancePixelValue));

                (int x, int y) newMinPlacementPoint = (dimensionSegmentTextPixels.Item3.Item1 + (firstModyfyPointX * increaseDistancePixelValue),
                                                            dimensionSegmentTextPixels.Item3.Item2 - (firstModyfyPointY * increaseDistancePixelValue));

                var quadrant = new QuadrantSquare(exportedImage, newMaxPlacementPoint, newMinPlacementPoint);
                sumRatio += quadrant.Ratio;
                newQuadrantSquares.Add(quadrant);
            }
            // Mean ratio over the segments; the count is non-zero because empty segment lists
            // returned earlier.
            ratioArea = sumRatio / dimensionTextSegmentsCount;
            if (ratioArea <= goodPercentage)
            {
                quadrantSquares = newQuadrantSquares;
                break;
            }
            else
            {
                // Each failed trial is saved with the anchor pixel for its offset, so the fallback
                // can restore it.
                allCombinationsSaved.Add((ratioArea, possibleTextPlacementPoint, newQuadrantSquares, firstModyfyPoint));

                // The anchor moves to the next offset, in step with the boxes tested on the next
                // pass.
                possibleTextPlacementPoint = (originalTextPlacementPoint.pixelX + (firstModyfyPointX * (increaseDistancePixelValue + 1)),
                                              originalTextPlacementPoint.pixelY - (firstModyfyPointY * (increaseDistancePixelValue + 1)));
                increaseDistancePixelValue += 1;
            }
        }

        // The pixel anchor goes back to model space; its distance from the first text origin is
        // the shift length.
        XYZ tagNewPlacement = PixelPointToRevitPoint(view, exportedImage.Width, exportedImage.Height, bottomCurve, leftCurve, possibleTextPlacementPoint);
        double distanceMoved = lastPointFirstTextSegment.DistanceTo(tagNewPlacement);
        // A success at offset 0 yields a zero vector, so round-trip rounding between pixels and
        // model points never produces a shift for an unmoved text.
        XYZ fistModifyPointFinal = increaseDistancePixelValue == 0
                                        ? new XYZ(0, 0, 0)
                                        : firstModyfyPoint;

        //When created the image - if there was no way to place it without intersection - this is to complete the collision
        //Graph
        PaintQuadrantPixelsBlack(exportedImage, quadrantSquares);
        // The direction of the shift comes from the movement vector and its length from the
        // model-space distance.
        return fistModifyPointFinal * distanceMoved;
    }

    /// <summary>
    /// Paints every pixel each QuadrantSquare lists, reading the first element of each entry as the
    /// (x, y) pair; an empty list paints nothing.
    /// </summary>
    private static void PaintQuadrantPixelsBlack(Bitmap image, List<QuadrantSquare> quadrantSquares)
    {
        foreach (var quadrantSquare in quadrantSquares)
        {
            foreach (var pixel in quadrantSquare.Pixeles)
            {
                PaintPixelBlack(image, pixel.Item1.Item1, pixel.Item1.Item2);
            }
        }
    }

    /// <summary>
    /// Pairs each segment text with the pixel positions of its box's maximum and minimum corners,
    /// in input order.
    /// </summary>
    private static List<(DimensionSegmentText segmentText, (int, int) maxWithConvertedPoint, (int, int) minWithConvertedPoint)> BuildDimensionSegmentAndPixelPoint
        (View view, Curve bottomCurve, Curve leftCurve, int magnification, List<DimensionSegmentText> dimensionSegmentTexts)
    {
        //to convert dimension bounding box from (feet) to ppi
        List<(DimensionSegmentText, (int, int), (int, int))> dimensionSegmentAndPixelPoints = new List<(DimensionSegmentText, (int, int), (int, int))>();
        foreach (DimensionSegmentText segmentText in dimensionSegmentTexts)
        {
            (int maxX, int maxY) = RevitPointToPixelPoint(view, segmentText.BoundingBoxMax, bottomCurve, leftCurve, magnification);
            (int minX, int minY) = RevitPointToPixelPoint(view, segmentText.BoundingBoxMin, bottomCurve, leftCurve, magnification);
            dimensionSegmentAndPixelPoints.Add((segmentText, (maxX, maxY), (minX, minY)));
        }
        return dimensionSegmentAndPixelPoints;
    }

    /// <summary>
    /// Estimates a text box for each dimension segment from the type's text size, the view scale
    /// and the length of each displayed value. A dimension with zero segments yields one box at the
    /// dimension's own text position and origin; otherwise there is one box per segment from that
    /// segment's text position and origin. All boxes share the view's right and up directions and
    /// the dimension line direction.
    /// </summary>
    private static DimensionTextSizes GetDimensionTextBoundingBox(View view, Dimension dimension)
    {
        DimensionType dimensionType = dimension.DimensionType;
        // Stays 1 when the dimension type has no text size parameter.
        double dimensionTextSize = 1;
        Parameter parameterTextSize = dimensionType.get_Parameter(BuiltInParameter.TEXT_SIZE);
        if (parameterTextSize != null)
        {
            //because INTERNAL is a number as initial as 1/12"
            double textTypeSizeInFeetInternal = parameterTextSize.AsDouble();
            // Example: a TEXT_SIZE of 0.25 gives about 3.
            dimensionTextSize = textTypeSizeInFeetInternal / 0.08333333333333;
        }

        // The caller must pass a dimension whose curve is a Line; both callers check this first.
        Line dimensionCurve = dimension.Curve as Line;
        XYZ dimensionDirection = dimensionCurve.Direction;

        double heightText = FiguredOutActualHeightOfDimensionTypeText(view, dimensionTextSize);

        List<DimensionSegmentText> segmentTexts = new List<DimensionSegmentText>();
        if (dimension.NumberOfSegments.Equals(0))
        {
            XYZ textPoint = dimension.TextPosition;
            string dimValue = dimension.ValueString;
            double widthText = FiguredOutActualWidthOfDimension(dimensionType.GetAlternateUnitsFormatOptions(), view.Document.DisplayUnitSystem,
                                                                heightText, dimValue);
            segmentTexts.Add(new DimensionSegmentText(view.RightDirection, view.UpDirection, dimensionDirection, dimension.TextPosition, dimension.Origin,
                                                 heightText, widthText));
            return new DimensionTextSizes(dimension, segmentTexts);
        }

        foreach (DimensionSegment segment in dimension.Segments)
        {
            XYZ textPoint = segment.TextPosition;
            string dimValue = segment.ValueString;
            double widthText = FiguredOutActualWidthOfDimension(dimensionType.GetAlternateUnitsFormatOptions(), view.Document.DisplayUnitSystem,
                                                                heightText, dimValue);
            segmentTexts.Add(new DimensionSegmentText(view.RightDirection, view.UpDirection, dimensionDirection, segment.TextPosition, segment.Origin,
                                                 heightText, widthText));
        }
        return new DimensionTextSizes(dimension, segmentTexts);
    }

    /// <summary>
    /// Metric documents scale the text size by the metric view scale over 12: text size 2 at scale
    /// 100 gives 2 / (12 / 100) ≈ 16.7. Other documents ignore the text size and return 10 divided
    /// by the view scale, so a scale of 96 gives about 0.104.
    /// </summary>
    private static double FiguredOutActualHeightOfDimensionTypeText(View view, double textTypeSize)
    {
        if (view.Document.DisplayUnitSystem == DisplayUnit.METRIC)
        {
            Parameter parameterFamilyTextScale = view.get_Parameter(BuiltInParameter.VIEW_SCALE_PULLDOWN_METRIC);
            int parameterFamilyTextScaleInteg = parameterFamilyTextScale.AsInteger();

            double stdTextSize = 12d / parameterFamilyTextScaleInteg;

            return (textTypeSize * 1) / stdTextSize;
        }

        Parameter parameterFamilyTextScales = view.get_Parameter(BuiltInParameter.VIEW_SCALE);
        int parameterFamilyTextScalesInteg = parameterFamilyTextScales.AsInteger();
        return 10d / parameterFamilyTextScalesInteg;
    }

    /// <summary>
    /// Width grows linearly with the character count: each character adds 0.75 times the text
    /// height, plus a fixed 0.75. Example: the value "12.5" (4 characters) at height 2 gives 4 ×
    /// 1.5 + 0.75 = 6.75; an empty string gives 0.75.
    /// </summary>
    private static double FiguredOutActualWidthOfDimension(FormatOptions alternateFormatOptions, DisplayUnit displayUnits,
                                                             double heightOfText,
                                                             string valueString)
    {
        double textWidth = 0;

        foreach (char c in valueString)
        {
            textWidth = (0.75 * heightOfText) / 1 + textWidth;
        }
        return textWidth + 0.75;
    }


    /// <summary>
    /// Returns two opposite directions in every branch. Plan-like views use ±Y for dimensions
    /// parallel to the view's right direction and ±X otherwise; views with a vertical up direction
    /// use ±Z or ± the right direction. AreDimensionTextsFree uses only their rounded X and Y as
    /// pixel steps.
    /// </summary>
    private static List<XYZ> GetDimensionMovementsBasedOnCategoryAndViewType(View view, XYZ dimensionDirection)
    {
        List<XYZ> dimensionMovement = new List<XYZ>();
        if (!view.UpDirection.IsParallel(XYZ.BasisZ))
        {
            if (dimensionDirection.IsParallel(view.RightDirection))
            {
                dimensionMovement.Add(XYZ.BasisY);
                dimensionMovement.Add(XYZ.BasisY.Negate());
            }
            else
            {
                dimensionMovement.Add(XYZ.BasisX);
                dimensionMovement.Add(XYZ.BasisX.Negate());
            }
            return dimensionMovement;
        }

        if (dimensionDirection.IsParallel(view.RightDirection))
        {
            dimensionMovement.Add(XYZ.BasisZ);
            dimensionMovement.Add(XYZ.BasisZ.Negate());
        }
        else
        {
            dimensionMovement.Add(view.RightDirection);
            dimensionMovement.Add(view.RightDirection.Negate());
        }
        return dimensionMovement;
    }

    /// <summary>
    /// Looks for a placement near possibleTagPoint where the tag's box is clear in the bitmap. The
    /// box corners come from the TagTypeSize offsets, and the box is stepped one increment at a
    /// time along each movement from GetTagMovementsBasedOnCategoryAndViewType, up to a step limit
    /// derived from maxValueAwayFromElement. Returns the input point when that value is 0, null
    /// when a converted point is (0, 0) or the anchor lies beyond the image, and otherwise a model
    /// point; the final box is painted black.
    /// </summary>
    public static XYZ IsTagPointFree(View view, AnnotationCollision annotationCollision, XYZ elementTagDirection,
                              XYZ possibleTagPoint, TagTypeSize tagFamilySize, int elementCategory, double maxValueAwayFromElement)
    {
        // Zero means the tag may not move, so neither the search nor any painting happens.
        if (maxValueAwayFromElement.Equals(0))
        {
            return possibleTagPoint;
        }

        XYZ maxPlacementPoint = XYZUtil.MovePointByVectorAndDistance(possibleTagPoint, tagFamilySize.DirectionFromPointToBBmax,
                                                                     tagFamilySize.DistanceFromPointToBBmax);

        XYZ minPlacementPoint = XYZUtil.MovePointByVectorAndDistance(possibleTagPoint, tagFamilySize.DirectionFromPointToBBmin,
                                                                     tagFamilySize.DistanceFromPointToBBmin);

        (int x, int y) pointConvertedToPixel = RevitPointToPixelPoint(view, possibleTagPoint, annotationCollision.CropBoxBottomCurve, annotationCollision.CropBoxLeftCurve,
                                                                     annotationCollision.Magnification);

        (int x, int y) maxPlacementConvertedToPixel = RevitPointToPixelPoint(view, maxPlacementPoint, annotationCollision.CropBoxBottomCurve,
                                                                              annotationCollision.CropBoxLeftCurve,
                                                                             annotationCollision.Magnification);

        (int x, int y) minPlacementConvertedToPixel = RevitPointToPixelPoint(view, minPlacementPoint, annotationCollision.CropBoxBottomCurve,
                                                                             annotationCollision.CropBoxLeftCurve,
                                                                             annotationCollision.Magnification);
        
        // (0, 0) doubles as RevitPointToPixelPoint's failure value, so a box touching the top-left
        // pixel is rejected too. Only the anchor is tested against the image width and height.
        if((pointConvertedToPixel == (0,0)) || (maxPlacementConvertedToPixel == (0, 0)) || (minPlacementConvertedToPixel == (0, 0))
            || (pointConvertedToPixel.x > annotationCollision.ExportedImage.Width || pointConvertedToPixel.y > annotationCollision.ExportedImage.Height))
        {
            return null;
        }

        // The while loop continues as long as the last measured ratio is above 0.
        double goodPercentage = 0;
        double ratioArea = 1000;
        (int x, int y) possibleTagPlacementMaxPoint = maxPlacementConvertedToPixel;
        (int x, int y) possibleTagPlacementMinPoint = minPlacementConvertedToPixel;
        (int x, int y) possibleTagPixelPoint = pointConvertedToPixel;
        XYZ elementdirecton = elementTagDirection.Normalize();

        // Directions that are not axis-aligned are snapped to the closest candidate from
        // FindClosestNormalDirection before the movement list is built.
        if (!elementdirecton.IsParallel(XYZ.BasisX) && !elementdirecton.IsParallel(XYZ.BasisY))
        {
            elementdirecton = FindClosestNormalDirection(elementTagDirection.Normalize());
        }
        List<XYZ> tagMovements = GetTagMovementsBasedOnCategoryAndViewType(view, elementdirecton, elementCategory, view.ViewType);

        // The first movement is the snapped element direction, and only its rounded X and Y are
        // used per step: a diagonal such as (1, 1, 0) steps one pixel right and one pixel up.
        int firstModyfyPointX = Convert.ToInt32(tagMovements.FirstOrDefault().X);
        int firstModyfyPointY = Convert.ToInt32(tagMovements.FirstOrDefault().Y);
        List<((int, int), double)> percentageGetOfHiddenArea = new List<((int, int), double)>();
        int countCombinations = 0;
        // Model length per pixel along the crop bottom; 40 over 500 pixels gives 0.08.
        double pixelWidthScale = PixelWidthInRevitCoordinates(annotationCollision.ExportedImage.Width, annotationCollision.CropBoxBottomCurve.Length);
        // Step limit per movement: 10 by default, otherwise a pixel count times
        // maxValueAwayFromElement. Metric example at 0.08 per pixel: Ceiling(1.5 / 0.08) = 19, and
        // with maxValueAwayFromElement 2 the limit is 38. Imperial: Ceiling(0.4 / 0.08) = 5, so
        // the limit is 10.
        int valueIncreaseDistancePixelValue = 10;
        if (view.Document.DisplayUnitSystem == DisplayUnit.METRIC)
        {
            int numberOfMM = Convert.ToInt32(Math.Ceiling(1.5 / pixelWidthScale));
            valueIncreaseDistancePixelValue = Convert.ToInt32(numberOfMM * maxValueAwayFromElement);
        }
        else if (view.Document.DisplayUnitSystem == DisplayUnit.IMPERIAL)
        {
            int numberOfInch = Convert.ToInt32(Math.Ceiling(0.4 / pixelWidthScale));
            valueIncreaseDistancePixelValue = Convert.ToInt32(numberOfInch * maxValueAwayFromElement);
        }
        int increaseDistancePixelValue = 1;
        // Each pass measures the current box, records the anchor with its ratio, then moves the
        // box to the next step from the original corners. Past the step limit the next movement
        // starts again from the original position; when no movement is left, the recorded anchor
        // with the lowest ratio is taken.
        while (ratioArea > goodPercentage)
        {
            if (possibleTagPlacementMaxPoint.x.Equals(-1) || possibleTagPlacementMaxPoint.y.Equals(-1) ||
                possibleTagPlacementMinPoint.x.Equals(-1) || possibleTagPlacementMinPoint.x.Equals(-1))
            {
                break;
            }
            if (increaseDistancePixelValue > valueIncreaseDistancePixelValue)
            {
                countCombinations += 1;
                XYZ getNextMovementIfClosest = tagMovements.ElementAtOrDefault(countCombinations);
                if (getNextMovementIfClosest == null)
                {
                    double minPercentageValue = percentageGetOfHiddenArea.Select(p => p.Item2).Min();
                    // Ties go to the earliest recorded trial.
                    possibleTagPixelPoint = percentageGetOfHiddenArea.FirstOrDefault(x => x.Item2.Equals(minPercentageValue)).Item1;
                    break;
                }
                else
                {
                    possibleTagPlacementMaxPoint = maxPlacementConvertedToPixel;
                    possibleTagPlacementMinPoint = minPlacementConvertedToPixel;
                    possibleTagPixelPoint = pointConvertedToPixel;
                    increaseDistancePixelValue = 1;
                    firstModyfyPointX = Convert.ToInt32(getNextMovementIfClosest.X);
                    firstModyfyPointY = Convert.ToInt32(getNextMovementIfClosest.Y);
                    continue;
                }
            }
            // QuadrantSquare measures the box between the current corners in the shared bitmap;
            // its Ratio is the value the search drives toward 0.
            QuadrantSquare quadrant = new QuadrantSquare(annotationCollision.ExportedImage, possibleTagPlacementMaxPoint, possibleTagPlacementMinPoint);
            ratioArea = quadrant.Ratio;
            percentageGetOfHiddenArea.Add((possibleTagPixelPoint, ratioArea));

            if (ratioArea < goodPercentage)
            {
                break;
            }

            // Offsets are rebuilt from the original corners at each step instead of accumulating;
            // image y decreases when the movement's Y is positive.
            possibleTagPlacementMaxPoint = (maxPlacementConvertedToPixel.x + (firstModyfyPointX * increaseDistancePixelValue),
                                            maxPlacementConvertedToPixel.y - (firstModyfyPointY * increaseDistancePixelValue));
            possibleTagPlacementMinPoint = (minPlacementConvertedToPixel.x + (firstModyfyPointX * increaseDistancePixelValue),
                                            minPlacementConvertedToPixel.y - (firstModyfyPointY * increaseDistancePixelValue));
            possibleTagPixelPoint = (pointConvertedToPixel.x + (firstModyfyPointX * increaseDistancePixelValue),
                                pointConvertedToPixel.y - (firstModyfyPointY * increaseDistancePixelValue));
            increaseDistancePixelValue += 1;
        }

        XYZ tagNewPlacement = possibleTagPoint;
        // Converting back only when the anchor moved keeps an unmoved tag at its exact model
        // point, free of round-trip drift.
        if (possibleTagPixelPoint != pointConvertedToPixel)
        {
            tagNewPlacement = PixelPointToRevitPoint(view, annotationCollision.ExportedImage.Width, annotationCollision.ExportedImage.Height, annotationCollision.CropBoxBottomCurve, annotationCollision.CropBoxLeftCurve,
                                                             possibleTagPixelPoint);
                                               
        }

        // Reserves the final box so that later tags and dimension texts avoid it.
        PaintPixelsBetweenTwoPointsBlack(annotationCollision.ExportedImage, possibleTagPlacementMaxPoint, possibleTagPlacementMinPoint);
        return tagNewPlacement;
    }

    /// <summary>
    /// Model length covered by one pixel along the crop bottom edge.
    /// </summary>
    private static double PixelWidthInRevitCoordinates(int widthPixels, double bottomCurveLength
)
    {
        return (bottomCurveLength / widthPixels);
    }

    /// <summary>
    /// Candidate movements in trial order, starting with the given direction. Plan-like views add
    /// its rotations by 180° and then 45°, 135°, 225° and 315° for walls and duct curves; other
    /// categories get 180°, 270° and 90° before the diagonals. Other views add the opposite
    /// direction and four vectors built from the right direction's X and Y with Z set to ±1, and
    /// IsTagPointFree steps pixels using only X and Y.
    /// </summary>
    private static List<XYZ> GetTagMovementsBasedOnCategoryAndViewType(View view, XYZ movementDirection, int categoryId, ViewType viewType)
    {
        List<XYZ> tagMovements = new List<XYZ>();
        tagMovements.Add(movementDirection);
        if (viewType == ViewType.CeilingPlan || viewType == ViewType.FloorPlan || viewType == ViewType.EngineeringPlan ||
           viewType == ViewType.AreaPlan)
        {
            if (categoryId.Equals((int)BuiltInCategory.OST_Walls) || categoryId.Equals((int)BuiltInCategory.OST_DuctCurves))
            {
                tagMovements.Add(XYZUtil.RotateUnitVector2D(movementDirection, Math.PI));
                tagMovements.Add(XYZUtil.RotateUnitVector2D(movementDirection, Math.PI / 4));
                tagMovements.Add(XYZUtil.RotateUnitVector2D(movementDirection, ((3 * Math.PI) / 4)));
                tagMovements.Add(XYZUtil.RotateUnitVector2D(movementDirection, ((5 * Math.PI) / 4)));
                tagMovements.Add(XYZUtil.RotateUnitVector2D(movementDirection, ((7 * Math.PI) / 4)));

            }
            else
            {
                tagMovements.Add(XYZUtil.RotateUnitVector2D(movementDirection, Math.PI));
                tagMovements.Add(XYZUtil.RotateUnitVector2D(movementDirection, (3 * Math.PI) / 2));
                tagMovements.Add(XYZUtil.RotateUnitVector2D(movementDirection, (1 * Math.PI) / 2));
                tagMovements.Add(XYZUtil.RotateUnitVector2D(movementDirection, (1 * Math.PI) / 4));
                tagMovements.Add(XYZUtil.RotateUnitVector2D(movementDirection, ((3 * Math.PI) / 4)));
                tagMovements.Add(XYZUtil.RotateUnitVector2D(movementDirection, ((5 * Math.PI) / 4)));
                tagMovements.Add(XYZUtil.RotateUnitVector2D(movementDirection, ((7 * Math.PI) / 4)));
            }
            return tagMovements;
        }
        //All the other views
        tagMovements.Add(XYZUtil.RotateUnitVector2D(movementDirection, Math.PI));
        tagMovements.Add(new XYZ(view.RightDirection.X, view.RightDirection.Y, 1));
        tagMovements.Add(new XYZ(-view.RightDirection.X, -view.RightDirection.Y, 1));
        tagMovements.Add(new XYZ(-view.RightDirection.X, -view.RightDirection.Y, -1));
        tagMovements.Add(new XYZ(view.RightDirection.X, view.RightDirection.Y, -1));
        return tagMovements;
    }

    /// <summary>
    /// Directory.Delete without the recursive flag throws while the folder still holds files, and
    /// the exception is swallowed here; DeleteStoredAnnotationCollisionImages has to succeed first
    /// for the folder to be removed.
    /// </summary>
    public static void EnsureAnnotationCollisionDirectoryIsDeleted()
    {
        try
        {
            string exportPath = GlyphState.AnnotationCollisionDirectory;
            if (Directory.Exists(exportPath))
            {
                Directory.Delete(exportPath);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Picks the candidate with the smallest angle to the input; AngleTo ignores vector length, so
    /// the diagonals need no normalising, and ties go to the earlier entry. Returned diagonals keep
    /// a length of √2, while IsTagPointFree rounds the X and Y of its first movement to whole pixel
    /// steps.
    /// </summary>
    private static XYZ FindClosestNormalDirection(XYZ facingDirection)
    {
        List<(double angle, XYZ direction)> directions = new List<(double, XYZ)>()
        {
            (XYZ.BasisY.AngleTo(facingDirection), XYZ.BasisY),
            (new XYZ(1,1,0).AngleTo(facingDirection), new XYZ(1,1,0)),

            (XYZ.BasisX.AngleTo(facingDirection), XYZ.BasisX),
            (new XYZ(1,-1, 0).AngleTo(facingDirection), new XYZ(1,-1, 0)),

            (XYZ.BasisY.Negate().AngleTo(facingDirection), XYZ.BasisY.Negate()),
            (new XYZ(-1,-1,0).Negate().AngleTo(facingDirection), new XYZ(-1,-1,0).Negate()),

            (XYZ.BasisX.Negate().AngleTo(facingDirection), XYZ.BasisX.Negate()),
            (new XYZ(-1,1,0).AngleTo(facingDirection), new XYZ(-1,1,0))
        };

        double minValue = directions.Select(x => x.angle).Min();
        return directions.FirstOrDefault(x => x.angle.Equals(minValue)).direction;
    }

    /// <summary>
    /// Finds two edges of the first crop loop: among the edges parallel to the view's right
    /// direction, the one whose start has the lowest Z, reversed; among the edges parallel to the
    /// up direction, the one closest to that reversed edge's start point. Returns (null, null) when
    /// there is no loop or either group is empty, and RevitPointToPixelPoint then returns (0, 0) in
    /// views with a vertical up direction.
    /// </summary>
    private static (Curve bottomCurve, Curve leftCurve) GetViewBottomAndLeftCropBoxCurve(View view)
    {
        ViewCropRegionShapeManager viewCropRegion = view.GetCropRegionShapeManager();
        if (viewCropRegion.GetCropShape().FirstOrDefault() == null)
        {
            return default((Curve bottomCurve, Curve leftCurve));
        }

        List<Curve> curvesWithXDirection = new List<Curve>();
        List<Curve> curvesWithYDirection = new List<Curve>();
        foreach (Curve curveCropViewShape in viewCropRegion.GetCropShape().FirstOrDefault())
        {
            if (curveCropViewShape.Direction().IsParallel(view.UpDirection))
            {
                curvesWithYDirection.Add(curveCropViewShape);
                continue;
            }
            if (curveCropViewShape.Direction().IsParallel(view.RightDirection))
            {
                curvesWithXDirection.Add(curveCropViewShape);
            }
        }
        if (!curvesWithXDirection.Any() || !curvesWithYDirection.Any())
        {
            return default((Curve bottomCurve, Curve leftCurve));
        }

        double minZValue = curvesWithXDirection.Select(x => x.GetEndPoint(0).Z).Min();
        // In plan views every edge shares one Z, so the first such edge in loop order is taken.
        // Reversing swaps its endpoints, so endpoint 0, used below and in PixelPointToRevitPoint,
        // is the edge's former end point.
        Curve bottomCurve = curvesWithXDirection.FirstOrDefault(x => x.GetEndPoint(0).Z.Equals(minZValue)).CreateReversed();

        List<double> distanceFromStartPointToCurve = curvesWithYDirection.Select(x => x.Distance(bottomCurve.GetEndPoint(0))).ToList();

        Curve leftCurve = curvesWithYDirection.FirstOrDefault(x => x.Distance(bottomCurve.GetEndPoint(0)).Equals(distanceFromStartPointToCurve.Min()));

        return (bottomCurve, leftCurve);
    }

    /// <summary>
    /// Reverses ChangeViewGraphicsSettings in separate transactions: it unhides the recorded
    /// elements, restores the wall overrides on the view or its template, then either restores the
    /// four annotation crop offsets (when the crop was on before) or switches the crop parameter
    /// off. Any exception rolls back the open transaction and ends the method quietly, leaving the
    /// steps already committed in place.
    /// </summary>
    public static void ReturnToOriginalGraphics(View view, AnnotationCollision annotationCollision)
    {
        using Transaction t = TransactionUtilities.SetFailureHandling(new Transaction(view.Document));

        try
        {
            CollisionGraphicsOverride collisionOverrideGraphics = annotationCollision.CollisionOverrideGraphics;

            // UnhideElements is skipped for an empty list, just as the hide step was skipped.
            if (collisionOverrideGraphics.ElementsHiddenFromView.Any())
            {
                t.Start("UnHide elements");
                view.UnhideElements(collisionOverrideGraphics.ElementsHiddenFromView);
                t.Commit();
            }

            t.Start("ComeBack To Wall graphics");
            // The same view-or-template choice as when the overrides were changed.
            if (view.ViewTemplateId == ElementId.InvalidElementId)
            {
                view.SetCategoryOverrides(new ElementId(BuiltInCategory.OST_Walls), collisionOverrideGraphics.PreviousWallOverrideGraphicSettings);
            }
            else
            {
                (view.Document.GetElement(view.ViewTemplateId) as View).SetCategoryOverrides(new ElementId(BuiltInCategory.OST_Walls), collisionOverrideGraphics.PreviousWallOverrideGraphicSettings);
            }
            t.Commit();

            ViewCropRegionShapeManager viewCropRegion = view.GetCropRegionShapeManager();
            // When the crop was on, the parameter stays on and only the offsets are restored; when
            // it was off, or its state could not be read, the parameter is switched back off.
            if (collisionOverrideGraphics.WasAnnotationCropTurnedOn.Equals(1))
            {
                if (viewCropRegion.CanHaveAnnotationCrop)
                {
                    t.Start("ComeBack To annotationCrop");
                    viewCropRegion.BottomAnnotationCropOffset = collisionOverrideGraphics.BottomAnnotationCrop;
                    viewCropRegion.TopAnnotationCropOffset = collisionOverrideGraphics.TopAnnotationCrop;
                    viewCropRegion.LeftAnnotationCropOffset = collisionOverrideGraphics.LeftAnnotationCrop;
                    viewCropRegion.RightAnnotationCropOffset = collisionOverrideGraphics.RightAnnotationCrop;
                    t.Commit();
                }
            }
            else
            {
                Parameter cropAnnotationParameter = view.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE);
                if (cropAnnotationParameter != null && !cropAnnotationParameter.IsReadOnly)
                {
                    t.Start("ComeBack To annotationCrop Off");
                    cropAnnotationParameter.Set(0);
                    t.Commit();
                }
            }
        }
        catch (Exception)
        {
            if (t.HasStarted())
            {
                t.RollBack();
                return;
            }
            return;
        }
    }

    /// <summary>
    /// Deletes the files directly inside the export folder, clearing their attributes first so
    /// read-only files can be removed. The first failure, such as a missing folder or a file still
    /// locked by an undisposed Bitmap, ends the loop silently and leaves the remaining files.
    /// </summary>
    public static void DeleteStoredAnnotationCollisionImages()
    {
        try
        {
            string[] files =
                Directory.GetFiles(GlyphState.AnnotationCollisionDirectory);
            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
        }
        catch (Exception)
        {
        }
    }
}
