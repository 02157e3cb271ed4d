/*
 * Lays out Revit views as ViewItem rectangles grouped into ViewGroups, and places them on a sheet
 * as viewports. One path maps a SheetSchema onto a sheet. CreateElementViewPack computes an offset
 * between schema and sheet coordinates, and CycleSchemaRow walks the schema's columns and nested
 * rows, turning each draw box into a single-view group or a wrapped run of filtered views. A
 * second path, PlaceViewsOnSheets, bands views by Revit view type with buffer strips through
 * ArrangeElementViews. It then hands the pack to a SheetTracker and creates one viewport per view
 * item, each in its own transaction inside one transaction group. The only shared state is the
 * static DEBUG_drawGuides flag.
 */
using Autodesk.Revit.DB;
using RalveZo.Common.Enums;
using RalveZo.Common.Enums.Geometry;
using RalveZo.Common.Enums.Revit;
using RalveZo.Common.Structs;
using RalveZo.Common.Utils;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Parameters.Shared;
using RalveZo.Revit.Sheets.SchemaDesign;
using RalveZo.Revit.Sheets.SchemaDesign.Base;
using RalveZo.Revit.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewType = Autodesk.Revit.DB.ViewType;

namespace RalveZo.Revit.Sheets.SheetPackElements
{
    /// <summary>
    /// Static helpers only; the class holds no instance state.
    /// </summary>
    public class SheetViewPacker
    {
        #region Methods

        /// <summary>
        /// Creates a custom Workset/ElementViewPack for the views in the SchemaDrawing set by the user
        /// </summary>
        public static ElementViewPack CreateElementViewPack(ViewSheet viewSheet, IEnumerable<View> viewsForSchemaCheckAndSort, SheetSchema sheetSchema)
        {
            var doc = viewSheet.Document;
            // The schema point used is the top-left X paired with TopLeftCorner.Y + Height, so it
            // depends on the schema's height as well as its corner.
            var schemaTopLeftCorner = sheetSchema.TopLeftCorner;
            var schemaBottomLeftCorner = new XY(schemaTopLeftCorner.X, schemaTopLeftCorner.Y + sheetSchema.Height);
            var sheetTopLeftCorner = GetTopLeftCorner(viewSheet);
            // differenceVector carries that schema point onto the sheet outline's top-left, and
            // CycleSchemaRow adds it to every draw-box corner. Example: schema top-left (0, 0)
            // with height 2 gives (0, 2); a sheet top-left of (0, 1.5) yields (0, -0.5), so a
            // draw-box corner at (1, 0.5) lands at (1, 0).
            var differenceVector = sheetTopLeftCorner - schemaBottomLeftCorner;

            // Views are not matched to draw boxes here; the whole input sequence is passed down
            // and filtered per view group by title prefix.
            var viewGroups = CycleSchemaRow(doc, sheetSchema, viewsForSchemaCheckAndSort, differenceVector);

            var pack = new ElementViewPack(viewGroups);

            return pack;
        }

        /// <summary>
        /// Walks either the given columns (used by the recursive call for nested rows) or the
        /// schema's top-level columns, in order, and returns the groups in that traversal order.
        /// Usable sizes always come from the whole schema minus its borders, even inside nested
        /// rows, so wrapping in a nested row is measured against the full schema area.
        /// </summary>
        public static List<ViewGroup> CycleSchemaRow(Document doc, SheetSchema sheetSchema, 
            IEnumerable<View> viewsForSchemaCheckAndSort, XY diffVector, IEnumerable<SchemaDrawBoxColumn> columns = null)
        {
            // Example: width 40 with left and right borders of 1 gives 38 usable. Only one of the
            // two limits is used per group, chosen by the group's sort direction.
            var usableRowWidth = sheetSchema.Width - sheetSchema.BorderLeft - sheetSchema.BorderRight;
            var usableRowHeight = sheetSchema.Height - sheetSchema.BorderTop - sheetSchema.BorderBottom;
            var viewGroups = new List<ViewGroup>();

            foreach (var schemaDrawBoxColumn in columns ?? sheetSchema.DrawBoxes.Columns)
            {
                foreach (var drawBoxOrRow in schemaDrawBoxColumn.DrawBoxesOrRows)
                {
                    switch (drawBoxOrRow)
                    {
                        case SchemaDrawBox schemaDrawBox:

                            // A draw box without a view item adds no group; the outer case still
                            // breaks normally.
                            var schemaViewItem = schemaDrawBox.ViewItem;

                            if (schemaViewItem != null)
                            {
                                // The box corner chosen matches the item's anchor, so a
                                // TopRight-anchored item starts from the box's top-right, shifted
                                // into sheet coordinates by diffVector.
                                var drawBoxCorner = schemaDrawBox.GetCorner(schemaViewItem.AnchorPoint) + diffVector;

                                switch (schemaViewItem)
                                {
                                    case SchemaViewItem currentSchemaViewItem:

                                        //create the current view item
                                        var currentViewItem = 
                                            doc.GetElement(currentSchemaViewItem.Id.ToElementId()) as View;

                                        // One view per draw box: it becomes a group of its own,
                                        // anchored at the box corner with the item's own anchor
                                        // point.
                                        var newViewItemForSchemaDrawBox = new ViewItem(drawBoxCorner, currentViewItem,
                                            currentSchemaViewItem.AnchorPoint);

                                        var newViewGroupForSchemaDrawBox = new ViewGroup(new List<ViewItem>
                                        {
                                            newViewItemForSchemaDrawBox
                                        });

                                        viewGroups.Add(newViewGroupForSchemaDrawBox);
                                        
                                        break;
                                    case SchemaViewGroup schemaViewGroup:

                                        // SortStyle.Columns stacks views down or up the page and
                                        // wraps sideways into new columns. Any other style lays
                                        // them across and wraps into new rows.
                                        var vertical = schemaViewGroup.SortStyle == FilterSort.SortStyle.Columns;
                                        // startDirection is the corner of a placed view from which
                                        // the next view continues. horzMod is the sign of the wrap
                                        // offset: right-anchored columns wrap leftward, and
                                        // bottom-anchored rows wrap upward. An anchor that is not
                                        // one of the four corners keeps these defaults.
                                        var startDirection = AnchorPoint.TopLeft;
                                        var verticalSpacing = schemaViewGroup.SpacingVertical;
                                        var horizontalSpacing = schemaViewGroup.SpacingHorizontal;
                                        var horzMod = 1;

                                        var currentAnchor = schemaViewGroup.AnchorPoint;

                                        // The spacing signs are flipped so that adding
                                        // horizontalSpacing and subtracting verticalSpacing always
                                        // moves away from the anchor corner. For example, with
                                        // TopRight a spacing of 0.5 becomes -0.5 and steps left.
                                        if (vertical)
                                        {
                                            switch (currentAnchor)
                                            {
                                                case AnchorPoint.TopLeft:
                                                    //from top-left to bottom-left
                                                    startDirection = AnchorPoint.BottomLeft;
                                                    break;
                                                case AnchorPoint.TopRight:
                                                    //from top-right to bottom right
                                                    startDirection = AnchorPoint.BottomRight;
                                                    horizontalSpacing = -horizontalSpacing;
                                                    horzMod = -horzMod;
                                                    break;
                                                case AnchorPoint.BottomLeft:
                                                    //from bottom-left to top-left
                                                    startDirection = AnchorPoint.TopLeft;
                                                    verticalSpacing = -verticalSpacing;
                                                    break;
                                                case AnchorPoint.BottomRight:
                                                    //from bottom-right to top-right
                                                    startDirection = AnchorPoint.TopRight;
                                                    verticalSpacing = -verticalSpacing;
                                                    horizontalSpacing = -horizontalSpacing;
                                                    horzMod = -horzMod;
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            switch (currentAnchor)
                                            {
                                                case AnchorPoint.TopLeft:
                                                    //from top-left to top-right
                                                    startDirection = AnchorPoint.TopRight;
                                                    break;
                                                case AnchorPoint.TopRight:
                                                    //from top-right to top-left
                                                    startDirection = AnchorPoint.TopLeft;
                                                    horizontalSpacing = -horizontalSpacing;
                                                    break;
                                                case AnchorPoint.BottomLeft:
                                                    //from bottom-left to bottom-right
                                                    startDirection = AnchorPoint.BottomRight;
                                                    verticalSpacing = -verticalSpacing;
                                                    horzMod = -horzMod;
                                                    break;
                                                case AnchorPoint.BottomRight:
                                                    //from bottom-right to bottom-left
                                                    startDirection = AnchorPoint.BottomLeft;
                                                    verticalSpacing = -verticalSpacing;
                                                    horizontalSpacing = -horizontalSpacing;
                                                    horzMod = -horzMod;
                                                    break;
                                            }
                                        }

                                        //first, we have to transform our drawboxCorner based on spacing
                                        //we have to make a new dbCorner
                                        var newDbCorner = new XY(drawBoxCorner.X + horizontalSpacing, drawBoxCorner.Y - verticalSpacing);

                                        // firstViewItem is the first view of the current column or
                                        // row; its anchor corner is where a wrap restarts. maxSize
                                        // is the widest (vertical) or tallest (horizontal) view
                                        // seen so far and becomes the wrap offset.
                                        ViewItem firstViewItem = null;
                                        var maxSize = 0.0;
                                        var usableSize = vertical ? usableRowHeight : usableRowWidth;

                                        var viewItemsForGroup = new List<ViewItem>();
                                        var currentViewType = schemaViewGroup.ViewType;
                                        // Views come in input-sequence order. Groups that share a
                                        // view type receive the same views.
                                        var viewsForViewItemGroup = GetViewsBasedOnViewType(viewsForSchemaCheckAndSort, currentViewType);

                                        foreach (var currentView in viewsForViewItemGroup)
                                        {
                                            // Every view in the group uses the group's anchor, so
                                            // newDbCorner is the corner named by currentAnchor.
                                            var viewItem = new ViewItem(newDbCorner, currentView, currentAnchor);

                                            if (firstViewItem == null)
                                            {
                                                //first view item, so we can use this to get the direction
                                                firstViewItem = viewItem;
                                            }

                                            //get the next corner now, so I can save it
                                            if (vertical)
                                            {
                                                // Space is consumed with the absolute spacing, so
                                                // flipped signs still count. Example: usable height
                                                // 10, spacing 1, views 4 tall. After the first view
                                                // 5 remain; after the second 0 remain, which
                                                // triggers a wrap, and the third view starts the new
                                                // column.
                                                usableSize -= (viewItem.Height + Math.Abs(verticalSpacing));

                                                //get the new corner
                                                var newCorner = viewItem.GetCorner(startDirection).ToXY();
                                                //now, take the corner and subtract the vertical spacing or buffer
                                                newDbCorner = new XY(newCorner.X, newCorner.Y - verticalSpacing);

                                                if (viewItem.Width > maxSize)
                                                {
                                                    maxSize = viewItem.Width;
                                                }

                                                //now we have to check if the usable row height has been exceeded
                                                if (usableSize <= 0.0)
                                                {
                                                    //we've run out of real estate, so we need to move to the new "column" and 
                                                    //move usable size back to the max available height
                                                    usableSize = usableRowHeight;
                                                    // The view that used up the space stays in the
                                                    // current column; only the next view moves. With a
                                                    // right anchor both maxSize and horizontalSpacing
                                                    // end up negative, e.g. width 3 and spacing 0.5 give
                                                    // X - 3.5.
                                                    maxSize *= horzMod; //the max width, in case we flipped directions and need to flip again

                                                    //now update the DBCorner
                                                    var fiCorner = firstViewItem.GetCorner(currentAnchor);
                                                    // The first view's Y is kept, so each new column
                                                    // starts level with the first view of the previous
                                                    // one.
                                                    newDbCorner = new XY(fiCorner.X + maxSize + horizontalSpacing, fiCorner.Y);

                                                    //now update the first viewitem
                                                    firstViewItem = null;
                                                }
                                            }
                                            else
                                            {
                                                // Same accounting across the page: each view's width
                                                // plus the absolute horizontal spacing.
                                                usableSize -= (viewItem.Width + Math.Abs(horizontalSpacing));

                                                //get the new corner
                                                var newCorner = viewItem.GetCorner(startDirection).ToXY();
                                                //now, take the corner and add the horizontal spacing or buffer
                                                newDbCorner = new XY(newCorner.X + horizontalSpacing, newCorner.Y);

                                                if (viewItem.Height > maxSize)
                                                {
                                                    maxSize = viewItem.Height;
                                                }

                                                //now we have to check if the usable row width has been exceeded
                                                if (usableSize <= 0.0)
                                                {
                                                    //we've run out of real estate, so we need to move to the new "row" and 
                                                    //move usable size back to the max available width
                                                    usableSize = usableRowWidth;
                                                    // For rows the wrap moves by the tallest view plus
                                                    // vertical spacing. With a bottom anchor horzMod
                                                    // turns the height negative and verticalSpacing is
                                                    // already negative, so the next row goes up: height
                                                    // 2 and spacing 0.25 give Y + 2.25.
                                                    maxSize *= horzMod; //the max height, in case we flipped directions and need to flip again

                                                    //now update the DBCorner
                                                    var fiCorner = firstViewItem.GetCorner(currentAnchor);
                                                    newDbCorner = new XY(fiCorner.X, fiCorner.Y - maxSize - verticalSpacing);

                                                    //now update the first viewitem
                                                    firstViewItem = null;
                                                }
                                            }

                                            //no matter what, I am adding a normal viewitem each time
                                            viewItemsForGroup.Add(viewItem);
                                        }

                                        // When the title filter matches nothing, an empty group is
                                        // still added.
                                        var viewGroup = new ViewGroup(viewItemsForGroup);
                                        viewGroups.Add(viewGroup);

                                        break;
                                }
                            }
                            break;

                        // A nested row is processed with the same schema, view list and offset,
                        // and its groups are inserted at this point, so the output follows the
                        // schema's depth-first order.
                        case SchemaDrawBoxRow schemaDrawBoxSchemaRow:

                            //recursive call
                            viewGroups.AddRange(CycleSchemaRow(doc, sheetSchema, viewsForSchemaCheckAndSort, diffVector, schemaDrawBoxSchemaRow.Columns));

                            break;
                    }
                }
            }

            return viewGroups;
        }

        /// <summary>
        /// Keeps views whose Title begins with the enum's description followed by a colon.
        /// ViewType.All skips the prefix and returns every view. Either way the result is a new
        /// list.
        /// </summary>
        private static List<View> GetViewsBasedOnViewType(IEnumerable<View> allViews, RalveZo.Common.Enums.Revit.ViewType viewType)
        {
            var stringToLookFor = $"{viewType.GetDescription()}:";

            return viewType == RalveZo.Common.Enums.Revit.ViewType.All ? allViews.ToList() 
                : allViews.Where(v => v.Title.StartsWith(stringToLookFor)).ToList();
        }

        /// <summary>
        /// Runs the whole placement inside one TransactionGroup; Assimilate merges the per-view
        /// transactions of PlaceViewOnSheet into a single undo step. allViews is trimmed in place
        /// by ArrangeElementViews, so afterwards the caller's list holds only views of types that
        /// are not laid out.
        /// </summary>
        public static void PlaceViewsOnSheets(Document document, ViewSheet vs, List<View> allViews, XYZ startPoint,
            double viewBufferHoriz, double viewBufferTop)
        {
            using (var tg = new TransactionGroup(document))
            {
                tg.Start("Place Views on Sheet " + vs.Name);

                // startPoint is the top-left of the first band. viewBufferHoriz and viewBufferTop
                // are the strip sizes placed left of and above every view.
                var pack = ArrangeElementViews(allViews, startPoint, viewBufferHoriz, viewBufferTop);

                // failedToPlace collects views that were already on a sheet or whose placement
                // threw.
                var sheetTracker = PlaceViewsOnSheet(vs, pack, out var failedToPlace);

                // Boundary drawing only happens when DEBUG_drawGuides is true, and then inside the
                // same transaction group.
                if (DEBUG_drawGuides)
                {
                    sheetTracker.DrawAllBoundaries(document);
                }

                tg.Assimilate();
            }
        }

        /// <summary>
        /// Sheet outlines are in UV with V growing upward, so the top-left is the minimum U paired
        /// with the maximum V.
        /// </summary>
        private static XY GetTopLeftCorner(ViewSheet vs)
        {
            var sheetOutline = vs.Outline;
            var topLeftCorner = new XY(sheetOutline.Min.U, sheetOutline.Max.V);
            return topLeftCorner;
        }

        /// <summary>
        /// Adds the view to the sheet and arranges it based on an elemnet-view ordering
        /// </summary>
        /// <returns>Seet tracker with all of the placed Elements</returns>
        private static SheetTracker PlaceViewsOnSheet(ViewSheet sheet, ElementViewPack cwViewPack, out List<View> failedToPlace)
        {
            // Passes true for moveViews to the tracker.
            return PlaceViewsOnSheet(sheet, cwViewPack, true, out failedToPlace);
        }

        /// <summary>
        /// The tracker is created and given the pack before any viewport exists, so it records
        /// intended positions even for views that later fail to place. Only items with IsView are
        /// placed; buffer items exist for layout only.
        /// </summary>
        private static SheetTracker PlaceViewsOnSheet(ViewSheet sheet, ElementViewPack cwViewPack, bool moveViews, out List<View> failedToPlace)
        {
            var doc = sheet.Document;

            var sheetTracker = SheetCreation.CreateNewSheetTracker(sheet);
            sheetTracker.AddElementViewPack(cwViewPack, moveViews);
            failedToPlace = new List<View>();

            foreach (var viewGroup in cwViewPack.ViewGroups)
            {
                foreach (var viewItem in viewGroup.ItemsInView)
                {
                    if (viewItem.IsView)
                    {
                        // Viewport.Create takes this point as the viewport's centre on the sheet,
                        // hence CenterPoint rather than a corner.
                        var didIt = PlaceViewOnSheet(doc, sheetTracker.Sheet.Id, viewItem.View, viewItem.CenterPoint);
                        if (!didIt)
                        {
                            failedToPlace.Add(viewItem.View);
                        }
                    }
                }
            }
            return sheetTracker;
        }

        /// <summary>
        /// Reads the shared parameter identified by the associated-element GUID on each view. A
        /// view is kept when the parameter's string value equals id under ordinal, case-sensitive
        /// comparison, and input order is preserved.
        /// </summary>
        private static List<View> GetAllViewsForSpecificElement(List<View> views, string id)
        {
            var matchedElewViews = new List<View>();

            foreach (var view in views)
            {
                var viewAssociatedElementParameter =
                    view.get_Parameter(new Guid(RalveZoParameterIds.AssociatedElementIdGuid));
                var viewElementId = viewAssociatedElementParameter.AsString();

                if (viewElementId == id)
                {
                    matchedElewViews.Add(view);
                }
            }

            return matchedElewViews;
        }

        /// <summary>
        /// Static switch read by PlaceViewsOnSheets to draw the tracker's boundaries into the
        /// document.
        /// </summary>
        private static bool DEBUG_drawGuides = false;

        /// <summary>
        /// Gets the given views of one type, because we lay them out in a specific order
        /// </summary>
        private static IList<View> SortViews(IEnumerable<View> viewsToSort, ViewType vt)
        {
            // Filters rather than sorts: keeps views whose Revit ViewType equals vt, in input
            // order. The result is a separate list, so the caller can remove those views from the
            // source afterwards.
            return viewsToSort.Where(v => v.ViewType == vt).ToList();
        }

        /// <summary>
        /// Lays views out in horizontal bands, one per type, in fixed order: elevations, sections,
        /// floor plans, ceiling plans, then 3D views. Each view gets a group made of a top buffer
        /// strip, a left buffer strip and the view item. Views of any other type stay in
        /// viewsToArrange and are not part of the pack.
        /// </summary>
        private static ElementViewPack ArrangeElementViews(List<View> viewsToArrange, XYZ startingPoint, double viewBufferLeft, double viewBufferTop)
        {
            List<ViewGroup> viewGroups = new List<ViewGroup>();

            var startGroupPoint = startingPoint;

            //first, sort the views into groups by view type
            //Remove them from the master list as you do
            var elevationViews = SortViews(viewsToArrange, ViewType.Elevation);
            // This mutates the caller's list.
            viewsToArrange.RemoveAll(v => elevationViews.Contains(v));

            //any elevation views?
            if (elevationViews.Any())
            {
                var maxHeight = 0.0;

                foreach (var elevationView in elevationViews)
                {
                    var viewItemsForGroup = new List<ViewItem>();

                    
                    var vCropBox = elevationView.CropBox;
                    var viewWidth = vCropBox.GetWidth();
                    var viewHeight = vCropBox.GetHeight();

                    var viewScale = elevationView.Scale;
                    // Crop box sizes are model lengths; dividing by Scale (the ratio denominator,
                    // e.g. 50 for 1:50) gives sheet size. Example: a 20 by 10 crop at 1:50 becomes
                    // 0.4 by 0.2.
                    var viewRealHeight = viewHeight / viewScale;
                    maxHeight = Math.Max(maxHeight, viewRealHeight);
                    var viewRealWidth = viewWidth / viewScale;

                    // The top buffer spans the view width plus the left buffer and is
                    // viewBufferTop tall, so it also covers the corner above the left buffer.
                    ViewItem vbuffer = new ViewItem(startGroupPoint,
                        new XYZ(startGroupPoint.X + viewRealWidth + viewBufferLeft,
                        startGroupPoint.Y - viewBufferTop, 0),
                        "buffer_top");
                    viewItemsForGroup.Add(vbuffer);

                    // The left buffer sits directly under the top buffer and is exactly as tall as
                    // the view.
                    ViewItem vbuffer2 = new ViewItem(new XYZ(startGroupPoint.X, vbuffer.CornerBottomLeft.Y, 0),
                        new XYZ(startGroupPoint.X + viewBufferLeft, vbuffer.CornerBottomLeft.Y - viewRealHeight, 0),
                        "buffer_left");
                    viewItemsForGroup.Add(vbuffer2);


                    // The view fills the area right of the left buffer and under the top buffer;
                    // its corners are taken from the left buffer's right edge.
                    ViewItem vi = new ViewItem(
                        vbuffer2.CornerTopRight,
                        new XYZ(vbuffer2.CornerTopRight.X + viewRealWidth, vbuffer2.CornerBottomRight.Y, 0),
                        "Elevation Drawing",
                        elevationView);

                    viewItemsForGroup.Add(vi);

                    var viewGroupForType = new ViewGroup(viewItemsForGroup);
                    viewGroups.Add(viewGroupForType);

                    // Views in a band run left to right, each starting at the previous top
                    // buffer's top-right corner.
                    startGroupPoint = vbuffer.CornerTopRight;
                }

                // After the band, X returns to 0 rather than to startingPoint.X. Y drops by the
                // tallest view plus one top buffer, which is the full band height.
                startGroupPoint = new XYZ(0, startGroupPoint.Y - maxHeight - viewBufferTop, 0);
            }

            //any section views?
            var sectionViews = SortViews(viewsToArrange, ViewType.Section);
            viewsToArrange.RemoveAll(v => sectionViews.Contains(v));

            if (sectionViews.Any())
            {
                var maxHeight = 0.0;

                foreach (var section in sectionViews)
                {
                    var viewItemsForGroup = new List<ViewItem>();

                    var vCropBox = section.CropBox;
                    var viewWidth = vCropBox.GetWidth();
                    var viewHeight = vCropBox.GetHeight();

                    var viewScale = section.Scale;
                    var viewRealWidth = viewWidth / viewScale;
                    var viewRealHeight = viewHeight / viewScale;
                    maxHeight = Math.Max(maxHeight, viewRealHeight);

                    // The buffers are still built to position the section view, but in this band
                    // only the view item is added to the group.
                    ViewItem vbuffer = new ViewItem(startGroupPoint,
                        new XYZ(startGroupPoint.X + viewRealWidth + viewBufferLeft,
                        startGroupPoint.Y - viewBufferTop, 0),
                        "buffer_top");

                    ViewItem vbuffer2 = new ViewItem(new XYZ(startGroupPoint.X, vbuffer.CornerBottomLeft.Y, 0),
                        new XYZ(startGroupPoint.X + viewBufferLeft, vbuffer.CornerBottomLeft.Y - viewRealHeight, 0),
                        "buffer_left");


                    ViewItem vi = new ViewItem(
                        vbuffer2.CornerTopRight,
                        new XYZ(vbuffer2.CornerTopRight.X + viewRealWidth, vbuffer2.CornerBottomRight.Y, 0),
                        "Section Drawing",
                        section);

                    viewItemsForGroup.Add(vi);

                    startGroupPoint = vbuffer.CornerTopRight;

                    var viewGroupForType = new ViewGroup(viewItemsForGroup);
                    viewGroups.Add(viewGroupForType);
                }

                // The section band drops Y by the tallest view only, without adding viewBufferTop.
                startGroupPoint = new XYZ(0, startGroupPoint.Y - maxHeight, 0);
            }
            
            var planViews = SortViews(viewsToArrange, ViewType.FloorPlan);
            viewsToArrange.RemoveAll(v => planViews.Contains(v));

            //any plan views?
            if (planViews.Any())
            {
                //reset maxHeight
                var maxHeight = 0.0;

                foreach (var planView in planViews)
                {
                    var viewItemsForGroup = new List<ViewItem>();

                    var vCropBox = planView.CropBox;
                    var viewHeight = vCropBox.GetHeight();
                    var viewWidth = vCropBox.GetWidth();

                    var viewScale = planView.Scale;
                    var viewRealHeight = viewHeight / viewScale;
                    maxHeight = Math.Max(maxHeight, viewRealHeight);
                    var viewRealWidth = viewWidth / viewScale;

                    ViewItem vbuffer = new ViewItem(startGroupPoint,
                        new XYZ(startGroupPoint.X + viewRealWidth + viewBufferLeft,
                        startGroupPoint.Y - viewBufferTop, 0),
                        "buffer_top");

                    viewItemsForGroup.Add(vbuffer);

                    ViewItem vbuffer2 = new ViewItem(new XYZ(startGroupPoint.X, vbuffer.CornerBottomLeft.Y, 0),
                        new XYZ(startGroupPoint.X + viewBufferLeft, vbuffer.CornerBottomLeft.Y - viewRealHeight, 0),
                        "buffer_left");

                    viewItemsForGroup.Add(vbuffer2);

                    ViewItem vi = new ViewItem(
                        vbuffer2.CornerTopRight,
                        new XYZ(vbuffer2.CornerTopRight.X + viewRealWidth, vbuffer2.CornerBottomRight.Y, 0),
                        "Plan View",
                        planView);

                    viewItemsForGroup.Add(vi);

                    startGroupPoint = vbuffer.CornerTopRight;

                    var viewGroupForType = new ViewGroup(viewItemsForGroup);
                    viewGroups.Add(viewGroupForType);
                }

                // Plan bands drop by the tallest view plus two top buffers, which leaves one extra
                // buffer of gap below the band. Example: tallest 0.2 and buffer 0.05 drop Y by
                // 0.3.
                startGroupPoint = new XYZ(0, startGroupPoint.Y - maxHeight - (2.0 * viewBufferTop), 0);
            }

            var ceilingPlanViews = SortViews(viewsToArrange, ViewType.CeilingPlan);
            viewsToArrange.RemoveAll(v => ceilingPlanViews.Contains(v));

            if (ceilingPlanViews.Any())
            {
                //reset maxHeight
                var maxHeight = 0.0;

                foreach (var ceilingPlanView in ceilingPlanViews)
                {
                    var viewItemsForGroup = new List<ViewItem>();

                    var vCropBox = ceilingPlanView.CropBox;
                    var viewHeight = vCropBox.GetHeight();
                    var viewWidth = vCropBox.GetWidth();

                    var viewScale = ceilingPlanView.Scale;
                    var viewRealHeight = viewHeight / viewScale;
                    maxHeight = Math.Max(maxHeight, viewRealHeight);
                    var viewRealWidth = viewWidth / viewScale;

                    ViewItem vbuffer = new ViewItem(startGroupPoint,
                        new XYZ(startGroupPoint.X + viewRealWidth + viewBufferLeft,
                        startGroupPoint.Y - viewBufferTop, 0),
                        "buffer_top");

                    viewItemsForGroup.Add(vbuffer);

                    ViewItem vbuffer2 = new ViewItem(new XYZ(startGroupPoint.X, vbuffer.CornerBottomLeft.Y, 0),
                        new XYZ(startGroupPoint.X + viewBufferLeft, vbuffer.CornerBottomLeft.Y - viewRealHeight, 0),
                        "buffer_left");

                    viewItemsForGroup.Add(vbuffer2);

                    ViewItem vi = new ViewItem(
                        vbuffer2.CornerTopRight,
                        new XYZ(vbuffer2.CornerTopRight.X + viewRealWidth, vbuffer2.CornerBottomRight.Y, 0),
                        "Ceiling Plan View",
                        ceilingPlanView);

                    viewItemsForGroup.Add(vi);

                    startGroupPoint = vbuffer.CornerTopRight;

                    var viewGroupForType = new ViewGroup(viewItemsForGroup);
                    viewGroups.Add(viewGroupForType);
                }

                // Same drop as the floor plan band.
                startGroupPoint = new XYZ(0, startGroupPoint.Y - maxHeight - (2.0 * viewBufferTop), 0);
            }

            var threeDViews = SortViews(viewsToArrange, ViewType.ThreeD);
            viewsToArrange.RemoveAll(v => threeDViews.Contains(v));

            // 3D views form the last band, so no drop follows and no band-wide maximum height is
            // kept.
            if (threeDViews.Any())
            {
                foreach (var threeDView in threeDViews)
                {
                    var viewItemsForGroup = new List<ViewItem>();
                    // Views of type ThreeD are View3D instances in Revit, so the cast holds for
                    // views picked by SortViews.
                    var thrD = (View3D)threeDView;
                    var vCropBox = thrD.CropBox;

                    // When a section box is on, its extents size the view instead of the crop box.
                    if (thrD.IsSectionBoxActive)
                    {
                        vCropBox = thrD.GetSectionBox();
                    }

                    var viewHeight = vCropBox.GetHeight();
                    var viewWidth = vCropBox.GetWidth();

                    var viewScale = threeDView.Scale;
                    // maxHeight3D is this view's own sheet height, used only for its left buffer.
                    var maxHeight3D = viewHeight / viewScale;
                    var viewRealWidth = viewWidth / viewScale;

                    ViewItem vbuffer = new ViewItem(startGroupPoint,
                        new XYZ(startGroupPoint.X + viewRealWidth + viewBufferLeft,
                        startGroupPoint.Y - viewBufferTop, 0),
                        "Vertical Drawing Buffer");

                    viewItemsForGroup.Add(vbuffer);

                    ViewItem vbuffer2 = new ViewItem(new XYZ(startGroupPoint.X, vbuffer.CornerBottomLeft.Y, 0),
                        new XYZ(startGroupPoint.X + viewBufferLeft, vbuffer.CornerBottomLeft.Y - maxHeight3D, 0),
                        "buffer_left");

                    viewItemsForGroup.Add(vbuffer2);

                    ViewItem vi = new ViewItem(
                        vbuffer2.CornerTopRight,
                        new XYZ(vbuffer2.CornerTopRight.X + viewRealWidth, vbuffer2.CornerBottomRight.Y, 0),
                        "3D View",
                        threeDView);

                    viewItemsForGroup.Add(vi);

                    var viewGroupForType = new ViewGroup(viewItemsForGroup);
                    viewGroups.Add(viewGroupForType);

                    startGroupPoint = vbuffer.CornerTopRight;
                }
            }

            //return pack
            var pack = new ElementViewPack(viewGroups);

            return pack;
        }

        /// <summary>
        /// Returns false without opening a transaction when the view already has a sheet number,
        /// meaning it is already on a sheet. Otherwise the view is placed in its own transaction.
        /// Any exception rolls that transaction back, and the method returns false.
        /// </summary>
        private static bool PlaceViewOnSheet(Document doc, ElementId sheetId, View view, XYZ pointAtWhichToPlaceView)
        {
            var viewportMultiplePlacementParameter =
                view.get_Parameter(BuiltInParameter.VIEWPORT_ALLOWS_ADDITIONAL_PLACEMENTS);

            var vsParam = view.get_Parameter(BuiltInParameter.VIEWPORT_SHEET_NUMBER);

            var vsIsActive = vsParam.HasValue;

            if (vsIsActive)
            {
                return false;
            }
            else
            {
                using (var t = new Transaction(doc).SetErrorHandling())
                {
                    t.Start("Place View on Sheet");

                    try
                    {
                        bool changedCropSize = false;

                        // 3D views with the crop box off get it switched on for the placement and
                        // switched back off once the viewport exists.
                        if (view is View3D && !view.CropBoxActive)
                        {
                            view.CropBoxActive = true;
                            changedCropSize = true;
                        }

                        // The && short-circuits, so Set(1) for additional placements is only
                        // attempted on a writable parameter.
                        var viewportMultiplePlacementState =
                            viewportMultiplePlacementParameter.IsReadOnly == false &&
                            viewportMultiplePlacementParameter.Set(1);

                        // Only the view's crop box element is temporarily isolated while the
                        // viewport is created. The temporary hide/isolate mode is cleared right
                        // afterwards, so the view keeps no temporary isolation.
                        var cropBoxId = view.GetCropBoxForView();
                        List<ElementId> eIdList = new List<ElementId>();
                        eIdList.Add(cropBoxId);
                        view.IsolateElementsTemporary(eIdList);

                        // Viewport.Create throws when the view cannot be added to the sheet; the
                        // catch below turns that into a false result.
                        var vp = Viewport.Create(doc, sheetId, view.Id, pointAtWhichToPlaceView);
                        view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);

                        if (changedCropSize)
                        {
                            view.CropBoxActive = false;
                        }

                        t.Commit();
                        return true;
                    }
                    catch
                    {
                        // The HasStarted check ensures RollBack is called only on a transaction
                        // that actually began.
                        if (t.HasStarted())
                        {
                            t.RollBack();
                        }
                    }
                }
            }

            // Reached only after a caught exception.
            return false;
        }

        #endregion //methods
    }
}
