/*
 * Collects sheets, their placed views and viewports, and title block elements from a Revit
 * document. It also measures a title block's border widths by opening its family document.
 * GetTitleBlockBorderWidths edits the family and switches its current type to the placed symbol's
 * name. It then casts horizontal and vertical probe lines from the center of the family's visible
 * outline to find the nearest inner border lines, and GetTitleblockDrawingArea turns those widths
 * into the inner drawing rectangle. MoveViewTitle repositions a viewport's title through a chain
 * of transactions inside one transaction group, with revitDebugPause checked between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Common.Math;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Exceptions;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.UI;
using RalveZo.Revit.Views;

namespace RalveZo.Revit.Sheets
{
    public static class SheetUtil
    {
        /// <summary>
        /// Returns every non-type ViewSheet in the document, gathered into a list in one pass so
        /// callers can enumerate it repeatedly without re-running the collector.
        /// </summary>
        public static IEnumerable<ViewSheet> GetAllSheets(Document doc)
        {
            List<ViewSheet> sheets = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewSheet))
                .WhereElementIsNotElementType()
                .Cast<ViewSheet>()
                .ToList();
            return sheets;
        }

        public static List<View> GetAllViewsOnSheet(ViewSheet sheet)
        {
            Document doc = sheet.Document;
            // GetAllPlacedViews yields view ids; any id that does not resolve to a View is
            // dropped, so the list holds only live views.
            var viewIdsOnSheet = sheet.GetAllPlacedViews().ToList();
            var views = viewIdsOnSheet
                .Select(vid => doc.GetElement(vid) as View)
                .Where(v => v != null)
                .ToList();
            return views;
        }

        public static IEnumerable<Viewport> GetAllViewportsOnSheet(ViewSheet sheet)
        {
            Document doc = sheet.Document;
            // The Select/Where chain is deferred, so GetElement runs again each time the returned
            // sequence is enumerated.
            var viewportIds = sheet.GetAllViewports();
            var viewports = viewportIds.Select(vpid => doc.GetElement(vpid) as Viewport).Where(vp => vp != null); // Filter out null elements in case any are left over from deletions
            return viewports;
        }

        public static View? GetViewByDetailNumber(string detailNumber, ViewSheet sheet)
        {
            Document doc = sheet.Document;
            var views = GetAllViewsOnSheet(sheet);
            // Compares each placed view's detail number parameter with ordinal, case-sensitive
            // string equality; returns the first match, or null when no view matches.
            return views.FirstOrDefault(v => v.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString() == detailNumber);
        }

        // Titleblock
        public static FamilyInstance GetTitleBlockInstance(this ViewSheet sheet)
        {
            // Finds title blocks as dependents of the sheet filtered by the title block category;
            // if several exist only the first id is used, and with none the method returns null.
            Document doc = sheet.Document;

            ElementCategoryFilter tbFilter = new ElementCategoryFilter(BuiltInCategory.OST_TitleBlocks);
            var depIds = sheet.GetDependentElements(tbFilter);
            ElementId? elemId = depIds.FirstOrDefault();
            if (elemId != null)
                return doc.GetElement(elemId) as FamilyInstance;
            return null;
        }


        /// <summary>
        /// Retrieves the Revit ElementId for the title block placed on a given sheet.
        /// </summary>
        /// <param name="s">The ViewSheet to search for a title block.</param>
        /// <param name="titleblockTypeId">The ElementId for the title block's type. Or NULL if no title blocks found placed on view.</param>
        /// <returns>The ElementId for the title block instance placed on the sheet. Or NULL if no title blocks were found.</returns>
        public static Autodesk.Revit.DB.ElementId? GetTitleBlockElementId(ViewSheet s, out Autodesk.Revit.DB.ElementId? titleblockTypeId)
        {
            Autodesk.Revit.DB.Document doc = s.Document;
            titleblockTypeId = null;

            // The collector is scoped to the sheet as owner view, so only elements drawn on that
            // sheet are considered; FirstElement gives null when there is no title block, leaving
            // the out type id null too.
            var collector = new FilteredElementCollector(doc, s.Id);
            var titleblock = collector.OfCategory(BuiltInCategory.OST_TitleBlocks).FirstElement();
            if(titleblock != null)
            {
                titleblockTypeId = titleblock.GetTypeId();
                return titleblock.Id;
            }
            return null;
        }

        /// <returns>Null if no title blocks were found or more than one title block was found</returns>
        public static BoundingBoxXYZ GetTitleBlockBoundingBoxFromSheet(ViewSheet sheet, bool showErrorMessage = false)
        {
            Document doc = sheet.Document;

            // Collects title block family instances owned by this sheet; exactly one is required,
            // because with zero or several there is no single box to return.
            var tbCollector = new FilteredElementCollector(doc, sheet.Id);
            var tbElements = tbCollector
                .OfClass(typeof(FamilyInstance))
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .Cast<FamilyInstance>()
                .ToList();

            if (!tbElements.Any())
            {
                string errorMessage = "Could not calculate bounding box of title block, because no title blocks could be found on sheet " + sheet.Title;
                // The dialog appears only when the caller asks for it; the null return happens
                // either way.
                if (showErrorMessage)
                    UIUtil.ShowRevitDialogMessage("RalveZo Error", errorMessage);
                return null;
            }

            if (tbElements.Count > 1)
            {
                string errorMessage = "Could not calculate bounding box of title block, because more than 1 title block was found on sheet " + sheet.Title;
                if (showErrorMessage)
                    UIUtil.ShowRevitDialogMessage("RalveZo Error", errorMessage);
                return null;
            }

            var tblock = tbElements.Single();
            // The box is taken in the sheet view, so its coordinates are sheet coordinates.
            BoundingBoxXYZ tblockBB = tblock.get_BoundingBox(sheet);
            return tblockBB;
        }

        public static BoundingBoxUV? GetTitleblockDrawingArea(ViewSheet sheet, out bool success)
        {
            // With no title block on the sheet a null symbol is passed on, which makes the border
            // lookup return false and this method return null.
            FamilyInstance tblock = GetTitleBlockInstance(sheet);
            return GetTitleblockDrawingArea(tblock?.Symbol, out success);
        }

        public static BoundingBoxUV? GetTitleblockDrawingArea(FamilySymbol titleBlockType, out bool success)
        {
            double rightBorder, topBorder, leftBorder, bottomBorder;
            BoundingBoxUV titleBlockFamilyOutline;

            success = GetTitleBlockBorderWidths(titleBlockType, out rightBorder, out topBorder, out leftBorder, out bottomBorder, out titleBlockFamilyOutline);

            // The outline is null only when the border lookup stopped before measuring; success
            // can still be false with an outline present, in which case fallback edges were used
            // for some borders.
            if (titleBlockFamilyOutline == null)
                return null;

            var min = titleBlockFamilyOutline.Min;
            var max = titleBlockFamilyOutline.Max;

            // Despite the names, these are the inner rectangle's maximum U and V: the outline's
            // max pulled inward by the right and top borders. Example: outline (0,0)-(3,2) with
            // right 0.1, top 0.05, left 0.1, bottom 0.05 gives a box from (0.1,0.05) to
            // (2.9,1.95).
            double tblockWidth    = max.U - rightBorder;
            double tblockHeight   = max.V - topBorder;
            double drawingAreaMinU = min.U + leftBorder;
            double drawingAreaMinV = min.V + bottomBorder;

            // The BoundingBoxUV constructor takes min U, min V, max U, max V in that order.
            return new BoundingBoxUV(drawingAreaMinU, drawingAreaMinV, tblockWidth, tblockHeight);
        }

        /// <returns>False if the family document could not be opened or a border line was not found</returns>
        public static bool GetTitleBlockBorderWidths(FamilySymbol titleblockFamily, out double rightBorder, out double topBorder, out double leftBorder, out double bottomBorder, out BoundingBoxUV? titleBlockFamilyOutline)
        {
            // Outputs are zeroed first so every early return leaves defined widths and a null
            // outline.
            rightBorder = 0;
            topBorder = 0;
            leftBorder = 0;
            bottomBorder = 0;
            titleBlockFamilyOutline = null;

            bool success = true;

            if (titleblockFamily == null)
                return false;

            Document famDoc = titleblockFamily.Document;

            // EditFamily cannot be called while the project document is modifiable (inside a
            // transaction) or read-only, so the method gives up here with false.
            if(famDoc.IsModifiable || famDoc.IsReadOnly)
                return false;

            // Opens a separate family document; it is closed without saving at the end, so the
            // project and the loaded family are not changed.
            Document famTitleblockDoc = famDoc.EditFamily(titleblockFamily.Family);
            var fm = famTitleblockDoc.FamilyManager;

            FamilyType tblockType = null;
            // Matches the family type to the placed symbol by name, ignoring case; if none
            // matches, the family's current type is measured as it is.
            foreach (FamilyType type in fm.Types)
            {
                if (type.Name.ToLower() == titleblockFamily.Name.ToLower())
                {
                    tblockType = type;
                    break;
                }
            }

            if (tblockType != null)
            {
                // Changing the current type needs its own transaction in the family document, and
                // it is committed before any geometry is read so the lines below reflect that
                // type.
                if (fm.CurrentType.Name != tblockType.Name)
                {
                    Transaction tChangeFamilyType = new Transaction(famTitleblockDoc).SetErrorHandling();
                    tChangeFamilyType.Start("change current family type");
                    fm.CurrentType = tblockType;
                    tChangeFamilyType.Commit();
                }
            }

            var detailCurveFilter = new CurveElementFilter(CurveElementType.DetailCurve);
            // Gathers every detail curve in the family except those whose category id integer is
            // -2000083; the result is enumerated again by each of the two filters below.
            var allDetailCurves = new FilteredElementCollector(famTitleblockDoc)
                .WherePasses(detailCurveFilter)
                .ToElements()
                .Where(e => e.Category.Id.GetElementIdInteger() != -2000083)
                .OfType<DetailCurve>()
                .Cast<DetailCurve>();

            // Border candidates: curves whose visibility is not driven by a family parameter;
            // curves with no visibility parameter also count.
            var externalDetailLines = allDetailCurves.Where(dc =>
            {
                bool hasNoAssociatedParameter = true;
                Parameter visibleParam = dc.get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM);
                if (visibleParam != null)
                    hasNoAssociatedParameter = fm.GetAssociatedFamilyParameter(visibleParam) == null;
                return hasNoAssociatedParameter;
            }).ToArray();
            
            // Curves shown for the current type (visibility value nonzero, or no visibility
            // parameter); their combined extent forms the outline used for the probe center and
            // the fallback edges.
            var familyDetailCurves = allDetailCurves.Where(dc => 
            {
                Parameter visibleParam = dc.get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM);
                if (visibleParam != null)
                    return visibleParam.AsInteger() != 0;
                return true;
            }).ToArray();

            //1. Create all the virtual borders (right, top, left, bottom)
            List<Line> rightLines = externalDetailLines
                .Select(d => d.GeometryCurve).Where(c => c is Line && ((Line)c).Direction.IsParallel(XYZ.BasisY))
                .Where(x => x is Line && x.Length > .003)
                .Cast<Line>()
                .ToList();

            // topLines holds horizontal lines (parallel to X) while rightLines above holds
            // vertical ones; both drop lines of length 0.003 internal units or less, and both are
            // bounded, so a probe only hits lines that span the center.
            List<Line> topLines = externalDetailLines
                .Select(d => d.GeometryCurve).Where(c => c is Line && ((Line)c).Direction.IsParallel(XYZ.BasisX))
                .Where(x => x is Line && x.Length > .003)
                .Cast<Line>()
                .ToList();

            FilteredElementCollector col = new(famTitleblockDoc);
            // The first sheet in the family document serves as the view passed to the bounding box
            // helper.
            ViewSheet tempSheet = col.OfClass(typeof(ViewSheet)).ToElements().Cast<ViewSheet>().FirstOrDefault();

            //Get Bounding Box using Title Block Border Reference Details within Titleblock family instead of BB of titleblock instance (this way the titleblock family origin is honored in the BB)
            BoundingBoxXYZ bbxyz = BoundingBoxUtil.MakeBoundingBoxFromElements(tempSheet, familyDetailCurves);

            // Z is dropped; the outline's center below is the origin for both probe lines.
            BoundingBoxUV tBlock_uv = new BoundingBoxUV(bbxyz.Min.X, bbxyz.Min.Y, bbxyz.Max.X, bbxyz.Max.Y);
            var tBlockMin = tBlock_uv.Min;
            var tBlockMax = tBlock_uv.Max;

            double centerX = (tBlockMax.U + tBlockMin.U) / 2;
            double centerY = (tBlockMax.V + tBlockMin.V) / 2;
            XYZ centerPoint = new XYZ(centerX, centerY, 0);

            // An unbounded horizontal probe through the center crosses the vertical candidates;
            // the nearest crossing with X greater than the center becomes the right border and the
            // nearest at or below it the left border, so frame lines farther out are passed over.
            // Example: center X 1.5 with verticals at 2.9 and 3.0 picks 2.9.
            Line testHorizontalLine = Line.CreateUnbound(centerPoint, XYZ.BasisX);
            double minRightLineDist = double.PositiveInfinity;
            double minLeftLineDist = double.PositiveInfinity;
            Line? intersectLineRight = null;
            Line? intersectLineLeft = null;
            foreach (var line in rightLines)
            {
                var intersectResult = testHorizontalLine.Intersect(line, out IntersectionResultArray irArr);
                if (intersectResult == SetComparisonResult.Overlap)
                {
                    // For two non-parallel lines an Overlap result carries a single crossing point
                    // at index 0.
                    IntersectionResult res = irArr[0];
                    XYZ pt = res.XYZPoint;
                    double distToLine = pt.DistanceTo(centerPoint);

                    if (pt.X > centerPoint.X)
                    {
                        if (distToLine < minRightLineDist)
                        {
                            minRightLineDist = distToLine;
                            intersectLineRight = line;
                        }
                    }
                    else
                    {
                        if (distToLine < minLeftLineDist)
                        {
                            minLeftLineDist = distToLine;
                            intersectLineLeft = line;
                        }
                    }
                }
            }

            Line newRightLine;
            if (intersectLineRight is not null)
            {
                // The chosen segment is cloned and made unbound so the corner intersections below
                // succeed even where border segments stop short of each other.
                newRightLine = intersectLineRight.Clone() as Line;
                newRightLine.MakeUnbound();
            }
            else
            {
                // With no hit, the outline's own right edge stands in, which yields a zero right
                // border, and success is set to false.
                newRightLine = Line.CreateUnbound(new XYZ(bbxyz.Max.X, bbxyz.Max.Y, 0), -XYZ.BasisY);
                success = false;
            }


            Line newLeftLine;
            if (intersectLineLeft is not null)
            {
                newLeftLine = intersectLineLeft.Clone() as Line;
                newLeftLine.MakeUnbound();
            }
            else
            {
                // The fallback runs along the outline's left edge, giving a zero left border.
                newLeftLine = Line.CreateUnbound(new XYZ(bbxyz.Min.X, bbxyz.Min.Y, 0), XYZ.BasisY);
                success = false;
            }


            // The same nearest-line search runs vertically over the horizontal candidates,
            // splitting hits into above and at-or-below the center.
            Line testVerticalLine = Line.CreateUnbound(centerPoint, XYZ.BasisY);
            double minTopLineDist = double.PositiveInfinity;
            double minBottomLineDist = double.PositiveInfinity;
            Line? intersectLineTop = null;
            Line? intersectLineBottom = null;
            foreach (var line in topLines)
            {
                var intersectResult = testVerticalLine.Intersect(line, out IntersectionResultArray irArr);
                if (intersectResult == SetComparisonResult.Overlap)
                {
                    IntersectionResult res = irArr[0];
                    XYZ pt = res.XYZPoint;
                    double distToLine = pt.DistanceTo(centerPoint);

                    if (pt.Y > centerPoint.Y)
                    {
                        if (distToLine < minTopLineDist)
                        {
                            minTopLineDist = distToLine;
                            intersectLineTop = line;
                        }
                    }
                    else
                    {
                        if (distToLine < minBottomLineDist)
                        {
                            minBottomLineDist = distToLine;
                            intersectLineBottom = line;
                        }
                    }
                }
            }

            Line newTopLine;
            if (intersectLineTop is not null)
            {
                newTopLine = intersectLineTop.Clone() as Line;
                newTopLine.MakeUnbound();
            }
            else
            {
                // The fallback top line runs along the outline's max Y.
                newTopLine = Line.CreateUnbound(new XYZ(bbxyz.Min.X, bbxyz.Max.Y, 0), XYZ.BasisX);
                success = false;
            }


            Line newBottomLine;
            if (intersectLineBottom is not null)
            {
                newBottomLine = intersectLineBottom.Clone() as Line;
                newBottomLine.MakeUnbound();
            }
            else
            {
                // The fallback bottom line runs along the outline's min Y.
                newBottomLine = Line.CreateUnbound(new XYZ(bbxyz.Max.X, bbxyz.Min.Y, 0), -XYZ.BasisX);
                success = false;
            }


            //2. Calculate each corner of tblock
            XYZ bottomRight = null;
            // bottomRight receives the crossing of the top and right lines, the inner upper-right
            // corner; bottomLeft receives the crossing of the bottom and left lines, the inner
            // lower-left corner.
            XYZ bottomLeft = null;
            var resultTopRightCorner = newTopLine.Intersect(newRightLine, out IntersectionResultArray irArrTopRight);
            if (resultTopRightCorner == SetComparisonResult.Overlap)
            {
                IntersectionResult res = irArrTopRight[0];
                bottomRight = res.XYZPoint;
            }

            var resultTopLeftCorner = newBottomLine.Intersect(newLeftLine, out IntersectionResultArray irArrTopLeft);
            if (resultTopLeftCorner == SetComparisonResult.Overlap)
            {
                IntersectionResult res = irArrTopLeft[0];
                bottomLeft = res.XYZPoint;
            }

            // Each width is the gap between an outline edge and the matching inner corner.
            // Example: outline max U 3.0 and corner X 2.9 gives rightBorder 0.1; outline min V 0
            // and corner Y 0.05 gives bottomBorder 0.05.
            rightBorder = tBlockMax.U - bottomRight.X;
            topBorder = tBlockMax.V - bottomRight.Y;
            leftBorder = bottomLeft.X - tBlockMin.U;
            bottomBorder = bottomLeft.Y - tBlockMin.V;
            titleBlockFamilyOutline = tBlock_uv;

            // Closing without saving discards the type switch made in the family document.
            famTitleblockDoc.Close(false);
            return success;
        }

        /// <returns>False if the family document could not be opened or a border line was not found</returns>
        public static bool GetTitleBlockBorderWidths(FamilySymbol titleblockFamily, out double rightBorder, out double topBorder, out double leftBorder, out double bottomBorder)
        {
            // Convenience overload that drops the outline output.
            bool success = GetTitleBlockBorderWidths(titleblockFamily, out rightBorder, out topBorder, out leftBorder, out bottomBorder, out BoundingBoxUV titleBlockFamilyOutline);
            return success;
        }

        public static bool GetTitleBlockBorderWidths(ViewSheet sheet, out double rightBorder, out double topBorder, out double leftBorder, out double bottomBorder)
        {
            // Uses the sheet's first title block; when there is none, the null symbol makes the
            // lookup return false with zero widths.
            FamilyInstance tblockInstance = GetTitleBlockInstance(sheet);
            var tblockFamily = tblockInstance?.Symbol;
            bool success = GetTitleBlockBorderWidths(tblockFamily, out rightBorder, out topBorder, out leftBorder, out bottomBorder);
            return success;
        }

        /// <summary>
        /// For Revit 2022 or later, use the Viewport.LabelOffset property instead
        /// </summary>
        [Obsolete("For Revit 2022 or later, use the Viewport.LabelOffset property instead")]
        public static Viewport? MoveViewTitle(Document doc, Viewport viewport, ElementId viewTitleTypeId, XYZ viewTitleOriginPosition, double desiredViewTitleLength = 0)
        {
            // Every change below runs in its own transaction inside one group, so on success
            // Assimilate merges them into a single undo step. Any exception rolls back the open
            // transaction and the whole group. The view's crop region is shifted by the offset
            // between the requested title origin and the crop rectangle's lower-left corner on the
            // sheet, and the viewport is re-created at a center shifted by the same sheet offset.
            // The crop shape, the view settings and the default viewport type are then restored.
            using (TransactionGroup tg = new TransactionGroup(doc))
            {
                Transaction t = null;

                try
                {
                    tg.Start("Move View Title");

                    // Returns null with nothing changed when the viewport is null or the target
                    // title type hides its label or has no label tag.
                    if (viewport == null
                     || doc.GetElement(viewTitleTypeId).get_Parameter(BuiltInParameter.VIEWPORT_ATTR_SHOW_LABEL).AsInteger() == 0
                     || doc.GetElement(viewTitleTypeId).get_Parameter(BuiltInParameter.VIEWPORT_ATTR_LABEL_TAG).AsElementId() == ElementId.InvalidElementId)
                    {
                        tg.RollBack();
                        return null;
                    }


                    // The sheet is looked up now because the viewport is deleted later and the
                    // view must be placed back on that sheet.
                    ViewSheet sheet = doc.GetElement(viewport.SheetId) as ViewSheet;

                    if (!revitDebugPause(doc, tg, "1"))
                        return null;

                    // These settings are cleared temporarily below and written back in the
                    // "Reassign View Properties" step; the detail number is kept because the
                    // re-created viewport needs it set again.
                    ViewPlan view = doc.GetElement(viewport.ViewId) as ViewPlan;
                    ElementId originalViewTemplate = view.ViewTemplateId;
                    ElementId originalColorFillSchemeId = view.get_Parameter(BuiltInParameter.VIEWER_COLOR_FILL_SCHEMA_ID).AsElementId();
                    int discipline = view.get_Parameter(BuiltInParameter.VIEW_DISCIPLINE).AsInteger();
                    int detailLevel = view.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL).AsInteger();
                    string detailNumber = viewport.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString();
                    // The document's default viewport type is saved because a temporary type
                    // replaces it until the last step.
                    ElementId originalViewportTypeId = doc.GetDefaultElementTypeId(ElementTypeGroup.ViewportType);

                    if (!revitDebugPause(doc, tg, "2"))
                        return null;

                    ElementType defaultTitleType = doc.GetElement(viewTitleTypeId) as ElementType;
                    var defaultTitleTypeIsVisible = Convert.ToBoolean(defaultTitleType.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_SHOW_LABEL).AsInteger());
                    if (!defaultTitleTypeIsVisible)
                    {
                        tg.RollBack();
                        return null;
                    }

                    if (!revitDebugPause(doc, tg, "3"))
                        return null;


                    t = new Transaction(doc).SetErrorHandling();
                    t.Start("Create new default view title type");
                    // Duplicates the viewport's current type as a temporary type with the label
                    // hidden, no label tag and no extension line, and makes it the document
                    // default; Duplicate throws if that name is already in use, which lands in the
                    // catch and rolls everything back.
                    ElementType viewportTypeOld = doc.GetElement(viewport.GetTypeId()) as ElementType;
                    ElementType viewportTitleTypeNew = viewportTypeOld.Duplicate("tempNoTitleViewportType") as ElementType;
                    viewportTitleTypeNew.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_SHOW_LABEL).Set(1);
                    viewportTitleTypeNew.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_LABEL_TAG).Set(Autodesk.Revit.DB.ElementId.InvalidElementId);
                    viewportTitleTypeNew.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_SHOW_EXTENSION_LINE).Set(0);
                    viewportTitleTypeNew.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_SHOW_LABEL).Set(0);
                    doc.SetDefaultElementTypeId(ElementTypeGroup.ViewportType, viewportTitleTypeNew.Id);
                    t.Commit();

                    if (!revitDebugPause(doc, tg, "4"))
                        return null;


                    t = new Transaction(doc).SetErrorHandling();
                    t.Start("Remove View Properties");
                    // The template, color scheme, detail level and discipline are overwritten with
                    // fixed values here; the originals captured above are restored later.
                    view.ViewTemplateId = ElementId.InvalidElementId;
                    view.get_Parameter(BuiltInParameter.VIEWER_COLOR_FILL_SCHEMA_ID).Set(ElementId.InvalidElementId);
                    view.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL).Set(0);
                    view.get_Parameter(BuiltInParameter.VIEW_DISCIPLINE).Set(1);
                    t.Commit();

                    if (!revitDebugPause(doc, tg, "5"))
                        return null;


                    t = new Transaction(doc).SetErrorHandling();
                    t.Start("Temporarily Isolate Crop Region");
                    // Temporarily isolates the view's crop region element, so only that element is
                    // shown in the view.
                    ElementId cropRegionId = ViewCropUtil.GetCropBoxForView(view);
                    view.IsolateElementTemporary(cropRegionId);
                    t.Commit();

                    if (!revitDebugPause(doc, tg, "4"))
                        return null;


                    XYZ viewportCenter = viewport.GetBoxCenter();
                    BoundingBoxXYZ cropBox = view.CropBox;

                    // The crop size is in model units; dividing by the scale gives its size on the
                    // sheet. Example: a 100 by 50 crop at scale 50 is 2 by 1 on the sheet, and
                    // with viewport center (1,1) its lower-left corner is (0,0.5).
                    double viewLength = cropBox.Max.X - cropBox.Min.X;
                    double viewHeight = cropBox.Max.Y - cropBox.Min.Y;

                    double viewLengthActual = viewLength / view.Scale;
                    double viewHeightActual = viewHeight / view.Scale;
                    XYZ bottomLeftOfCropRectangle = new XYZ(viewportCenter.X - viewLengthActual / 2, viewportCenter.Y - viewHeightActual / 2, 0);

                    // The offset from that corner to the requested title origin is measured on the
                    // sheet, and its scaled copy is used in model space. Example: origin (0.5,0.2)
                    // gives (0.5,-0.3) on the sheet and (25,-15) in the model at scale 50.
                    XYZ translateUnscaled = new XYZ(viewTitleOriginPosition.X - bottomLeftOfCropRectangle.X, viewTitleOriginPosition.Y - bottomLeftOfCropRectangle.Y, 0);
                    XYZ translateScaled = translateUnscaled.Multiply(view.Scale);
                    Transform titleTranslate = Transform.CreateTranslation(translateScaled);
                    Transform coordinateTranslate = Transform.CreateTranslation(translateUnscaled);

                    if (!revitDebugPause(doc, tg, "7"))
                        return null;


                    // The center for the re-created viewport moves by the sheet offset, and only
                    // the first loop of the crop shape is moved, by the model offset.
                    XYZ viewportCenterNew = coordinateTranslate.OfPoint(viewportCenter);

                    var cropManager = view.GetCropRegionShapeManager();
                    CurveLoop cropbox = cropManager.GetCropShape().First();
                    CurveLoop cropboxNew = CurveLoop.CreateViaTransform(cropbox, titleTranslate);


                    t = new Transaction(doc).SetErrorHandling();
                    t.Start("Temporarily Update View's Crop Region");
                    cropManager.SetCropShape(cropboxNew);
                    t.Commit();

                    if (!revitDebugPause(doc, tg, "8"))
                        return null;


                    t = new Transaction(doc).SetErrorHandling();
                    t.Start("Temporarily Isolate Crop Region again");
                    // Isolation is repeated after the crop change, using the crop element looked
                    // up again for the updated view.
                    view.IsolateElementTemporary(ViewCropUtil.GetCropBoxForView(view));
                    t.Commit();

                    if (!revitDebugPause(doc, tg, "9"))
                        return null;


                    bool showExtensionLine = Convert.ToBoolean(defaultTitleType.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_SHOW_EXTENSION_LINE).AsInteger());
                    // Runs only when a positive length is requested and the title type shows an
                    // extension line. It narrows the crop by the gap between the view's sheet
                    // width and the desired length. Example: sheet width 2 and desired 1.5 give
                    // 0.5 on the sheet, 25 in the model at scale 50. Every crop vertex at the max
                    // X moves left 25, and the center moves left 0.25 so the left edge stays in
                    // place.
                    if (desiredViewTitleLength > 0 && showExtensionLine)
                    {
                        double letterExtension = viewLengthActual - desiredViewTitleLength;
                        double letterExtensionScaled = letterExtension * view.Scale;
                        var cropManager2 = view.GetCropRegionShapeManager();
                        CurveLoop cropbox2 = cropManager.GetCropShape().First();

                        // The start point of each curve in the loop is taken as a vertex; vertices
                        // within 1e-6 of the largest X are treated as the right edge.
                        var pts = cropbox2.Select(c => c.GetEndPoint(0));
                        double maxPointX = pts.Max(x => x.X);

                        List<XYZ> ptsUpdated = new List<XYZ>();
                        foreach (var pt in pts)
                        {
                            if (RalveZo.Common.Math.Math.IsAlmostEqual(pt.X, maxPointX, 1e-06))
                            {
                                XYZ ptUpdated = new XYZ(pt.X - letterExtensionScaled, pt.Y, pt.Z);
                                ptsUpdated.Add(ptUpdated);
                            }
                            else
                            {
                                ptsUpdated.Add(pt);
                            }

                        }

                        var newCurves = new List<Curve>();
                        // The new loop is rebuilt from the first four vertices in loop order,
                        // closing back to the first.
                        newCurves.Add(Line.CreateBound(ptsUpdated[0], ptsUpdated[1]));
                        newCurves.Add(Line.CreateBound(ptsUpdated[1], ptsUpdated[2]));
                        newCurves.Add(Line.CreateBound(ptsUpdated[2], ptsUpdated[3]));
                        newCurves.Add(Line.CreateBound(ptsUpdated[3], ptsUpdated[0]));
                        CurveLoop cropboxNew2 = CurveLoop.Create(newCurves);

                        t = new Transaction(doc).SetErrorHandling();
                        t.Start("Temporarily Update View's Crop Region again");
                        cropManager2.SetCropShape(cropboxNew2);
                        t.Commit();

                        viewportCenterNew = new XYZ(viewportCenterNew.X - letterExtension / 2, viewportCenterNew.Y, viewportCenterNew.Z);


                        if (!revitDebugPause(doc, tg, "10"))
                            return null;


                        t = new Transaction(doc).SetErrorHandling();
                        t.Start("Temporarily Isolate Crop Region again");
                        view.IsolateElementTemporary(ViewCropUtil.GetCropBoxForView(view));
                        t.Commit();
                    }


                    if (!revitDebugPause(doc, tg, "11"))
                        return null;


                    t = new Transaction(doc).SetErrorHandling();
                    t.Start("Remove View from Sheet");
                    // The viewport is deleted and re-created while the temporary type is still the
                    // document default.
                    doc.Delete(viewport.Id);
                    t.Commit();

                    if (!revitDebugPause(doc, tg, "12"))
                        return null;


                    t = new Transaction(doc).SetErrorHandling();
                    t.Start("Place View on Sheet Again");
                    bool permitted = Viewport.CanAddViewToSheet(doc, sheet.Id, view.Id);
                    // The view is placed at the shifted center computed above, and the new
                    // viewport replaces the reference held in the viewport variable.
                    viewport = Viewport.Create(doc, sheet.Id, view.Id, viewportCenterNew);
                    t.Commit();

                    if (!revitDebugPause(doc, tg, "13"))
                        return null;


                    t = new Transaction(doc).SetErrorHandling();
                    t.Start("Reset Crop Region");
                    // Removes the crop shape set earlier, returning the view to a plain crop box.
                    view.GetCropRegionShapeManager().RemoveCropRegionShape();
                    t.Commit();

                    if (!revitDebugPause(doc, tg, "14"))
                        return null;


                    t = new Transaction(doc).SetErrorHandling();
                    t.Start("Reassign View Properties");
                    // Restores the saved template; color scheme, discipline and detail level are
                    // written back only where the parameter is not read-only. The new viewport
                    // then gets the saved detail number and the requested title type.
                    view.ViewTemplateId = originalViewTemplate;

                    Parameter colorFillSchemeParam = view.get_Parameter(BuiltInParameter.VIEWER_COLOR_FILL_SCHEMA_ID);
                    if (!colorFillSchemeParam.IsReadOnly)
                        colorFillSchemeParam.Set(originalColorFillSchemeId);

                    Parameter groupTitleParam = view.get_Parameter(BuiltInParameter.VIEW_DISCIPLINE);
                    if (!groupTitleParam.IsReadOnly)
                        groupTitleParam.Set(discipline);

                    Parameter detailLevelParam = view.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL);
                    if (!detailLevelParam.IsReadOnly)
                        detailLevelParam.Set(detailLevel);

                    viewport.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).Set(detailNumber);
                    viewport.ChangeTypeId(viewTitleTypeId);
                    t.Commit();

                    if (!revitDebugPause(doc, tg, "15"))
                        return null;


                    t = new Transaction(doc).SetErrorHandling();
                    t.Start("Undo Temporarily Isolate");
                    // Ends the temporary hide/isolate mode started in the isolation steps.
                    view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                    t.Commit();

                    if (!revitDebugPause(doc, tg, "16"))
                        return null;


                    t = new Transaction(doc).SetErrorHandling();
                    t.Start("Delete Temp Veiwport Title Type");
                    // The original default type is restored first, and the temporary type is
                    // deleted only after the new viewport has moved to the requested title type.
                    doc.SetDefaultElementTypeId(ElementTypeGroup.ViewportType, originalViewportTypeId);
                    doc.Delete(viewportTitleTypeNew.Id);
                    t.Commit();

                    if (!revitDebugPause(doc, tg, "17"))
                        return null;

                    // Assimilate merges all committed transactions of the group into one undo
                    // entry.
                    tg.Assimilate();
                    return viewport;
                }
                catch (Exception)
                {
                    // Rolls back the inner transaction if it is still open, then the group, which
                    // also discards every step already committed inside it.
                    if (t != null)
                        if (t.GetStatus() == TransactionStatus.Started)
                            t.RollBack();
                    if (tg.HasStarted())
                        tg.RollBack();
                    return null;
                }
            }
        }

        private static bool revitDebugPause(Document doc, TransactionGroup currentTransactionGroup, string stepNumber)
        {
            // Returns true to let MoveViewTitle continue. When the local flag is set, it
            // regenerates the document and asks the user; answering No assimilates the group,
            // keeping the steps done so far, and returns false so the caller returns null. With
            // the flag false, it returns true at once.
            bool pause = false;
            if (!pause)
                return true;

            var t = new Transaction(doc).SetErrorHandling();
            t.Start("regen temp");
            doc.Regenerate();
            t.Commit();

            TaskDialogResult dr = UIUtil.ShowRevitDialogMessageYesNo("Debugging pause", "step " + stepNumber + " - Continue?", null);
            if (dr == TaskDialogResult.No)
            {
                currentTransactionGroup.Assimilate();
                return false;
            }
            return true;
        }
    }
}
