/*
 * Dimensions Revit views by category as an external command. Execute turns the task settings into
 * per-view dimension data, and DimensionViewsByCategoryExecute then works through each view inside
 * one transaction group. In each view, entries are split into individual categories and named
 * groups. Individual categories and Combine groups turn settings into DimensionRefinery objects (a
 * line plus the elements to dimension) through plan, section or interactive line builders;
 * Composer groups pass stacking to DimensionComposerManager. ProcessDimensionRefineries resolves
 * references, reuses or creates one Revit Dimension per refinery in its own transaction, and logs
 * a summary, while a progress counter is passed by ref through the processing methods.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.CommandSettings; // IGlyphTaskSettings
using RalveZo.Glyph.Model.CommandSettings.Dimensions;
using RalveZo.Glyph.Model.Enums; // DimensionOption
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger; // TaskLog and Status
using RalveZo.Glyph.Model.Models;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Glyph.Revit.Commands.AnnotationCollision;
using RalveZo.Glyph.Revit.Commands.DirectContext;
using RalveZo.Glyph.Revit.Commands.DirectContext3D.Dimensions;
using RalveZo.Glyph.Revit.Commands.Dimensions.DimensionRefineries;
using RalveZo.Glyph.Revit.Commands.Dimensions.DimensionRefineries.ComposerStacker;
using RalveZo.Glyph.Revit.Commands.Dimensions.ElevationSection;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Commands.Dimensions.Plan;
using RalveZo.Glyph.Revit.Commands.Dimensions.SettingsProcessor;
using RalveZo.Glyph.Revit.Commands.Dimensions.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Analytics.Helper;

namespace RalveZo.Glyph.Revit.Commands.Dimensions
{
    using AnnotationCollision = RalveZo.Glyph.Revit.Commands.AnnotationCollision.AnnotationCollision;
    using ViewType = Autodesk.Revit.DB.ViewType;

    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for the command, so every model
    /// change below must run inside the TransactionGroup and the per-refinery Transactions this
    /// class starts itself.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class DimensionViewsByCategoryCommand : Glyph.Revit.Core.Commands.GlyphExternalCommand
    {
        /// <summary>
        /// Category ids, as integers, that may use the interactive pick-two-points line method
        /// instead of automatic refinery building. CreateDimensionRefineriesForCategory compares
        /// each category's integer id against this list, and uses the line method only when the
        /// selection mode is not LineByCategory.
        /// </summary>
        private static List<int> directContext3dSupportedCategories = new List<int>()
        {
            (int)BuiltInCategory.OST_Grids,
            (int)BuiltInCategory.OST_Walls
        };

        /// <summary>
        /// Preprocesses the task settings once and dimensions every view inside a single TransactionGroup.
        /// The same logic handles single and multi selection.
        /// </summary>
        public override List<GlyphElementUnit> Execute(IGlyphTaskSettings taskSettings,
            List<GlyphElementUnit> glyphElementUnits, // Process individually
            GlyphGroupElementUnits groupElementUnits, // Process together
            Action<int> updateProgressBar)
        {
            // GlyphException is rethrown untouched and adds no log entry here. Any other exception
            // is first logged as a Failed TaskLog with its full text, including the stack trace,
            // and is then rethrown so the caller still sees the failure.
            try
            {
                (List<ViewDimensionData> viewDimensionData, SelectionModeEnum selectionMode) =
                    DimensionSettingsProcessor.SettingsPreprocessor(RevitState.Document, taskSettings,
                        glyphElementUnits, groupElementUnits);

                // The document comes from RevitState rather than a parameter, so the preprocessed
                // view data and the dimensioning both act on the same current document.
                var outputs = DimensionViewsByCategoryExecute(RevitState.Document, viewDimensionData,
                    selectionMode, updateProgressBar);

                // Step increments are integer divisions and grouped entries add only one step per
                // group, so the counter can stop short of 100. This final call snaps the bar to
                // complete once every view has been processed.
                updateProgressBar?.Invoke(100);
                return outputs;
            }
            catch (GlyphException)
            {
                throw;
            }
            catch (Exception e)
            {
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = e.ToString() });
                throw;
            }
        }

        public override List<GlyphElementUnit> Execute(IGlyphTaskSettings settings,
            List<GlyphElementUnit> elementLists,
            Action<int> updateProgressBar)
        {
            // The two-argument overload delegates with null group units, so all selection and
            // grouping decisions are left to DimensionSettingsProcessor.SettingsPreprocessor.
            return Execute(settings, elementLists, null, updateProgressBar);
        }

        public List<GlyphElementUnit> DimensionViewsByCategoryExecute(
            Document doc,
            List<ViewDimensionData> viewDimensionData,
            SelectionModeEnum selectionMode,
            Action<int> updateProgressBar)
        {
            var returnCommandViews = new List<GlyphElementUnit>();
            int progress = 0;
            // Progress is split evenly over all dimension data entries across every view using
            // integer division. For example, 7 entries give 100 / 7 = 14 per step, reaching 98
            // before Execute sets 100. With more than 100 entries the step becomes 0, and with no
            // entries the ternary avoids a division by zero.
            int stepCount = viewDimensionData.Sum(vd => vd.DimensionData.Count) > 0
                ? 100 / viewDimensionData.Sum(vd => vd.DimensionData.Count)
                : 0;

            updateProgressBar?.Invoke(progress);

            // The group wraps every per-refinery transaction of every view, so the whole run can
            // be assimilated into a single undo step. If an exception escapes before Assimilate,
            // disposing the unfinished group rolls all of it back.
            using (TransactionGroup transactionGroup = new TransactionGroup(doc))
            {
                {
                    transactionGroup.Start("Dimension Views");

                {
                    foreach (ViewDimensionData viewDimensionDataItem in viewDimensionData)
                    {
                        // Each ViewDimensionData pairs one view with the per-category
                        // DimensionElementData list that applies to it, and each view produces
                        // exactly one GlyphElementUnit in the output.
                        var view = viewDimensionDataItem.View;
                        var dimensionDataList = viewDimensionDataItem.DimensionData;

                        // The collision helper is built once per view and shared by every category
                        // and group in that view. It is created only when at least one entry asks
                        // for auto collision, the crop box is active, and the view is not a
                        // Section; otherwise it is null and later collision steps are skipped.
                        AnnotationCollision annotationCollision =
                            dimensionDataList.Any(d => d.Settings.AutoCollisionSelected) &&
                            view.CropBoxActive &&
                            view.ViewType != ViewType.Section
                                ? AnnotationCollision.ExportImageAnnotationCollision(view)
                                : null;

                        List<Autodesk.Revit.DB.Dimension> createdDimensions = new List<Autodesk.Revit.DB.Dimension>();

                        // Grouped entries share their GroupName as the key, while ungrouped
                        // entries are keyed as "Individual_" plus their category id. For example,
                        // two ungrouped entries for category 42 both fall under "Individual_42"
                        // but are still processed one at a time in the else branch below.
                        var dimensionGroups = dimensionDataList
                            .GroupBy(d => d.IsGrouped ? d.GroupName : $"Individual_{d.Settings.CategoryId}")
                            .ToList();

                        foreach (var groupName in dimensionGroups)
                        {
                            var elementsInGroup = groupName.ToList();

                            // The first entry decides how the whole bucket is handled. Because the
                            // key already separates grouped names from the Individual_ prefix, its
                            // IsGrouped value normally holds for every entry in the bucket.
                            if (elementsInGroup.First().IsGrouped)
                            {
                                var groupedDimensions = ProcessGroupedCategoriesDimensions(
                                    doc, view, elementsInGroup, selectionMode,
                                    annotationCollision, ref progress, stepCount, updateProgressBar);
                                createdDimensions.AddRange(groupedDimensions);
                            }
                            else
                            {
                                foreach (var dimensionData in elementsInGroup)
                                {
                                    var individualDimensions = ProcessIndividualCategoryDimension(
                                        doc, view, dimensionData, selectionMode,
                                        annotationCollision, ref progress, stepCount, updateProgressBar);
                                    createdDimensions.AddRange(individualDimensions);
                                }
                            }
                        }

                        // Graphics changed for collision detection stay in place until every group
                        // in the view is done, so all dimensions are checked against the same
                        // exported image. They are restored only when overrides were actually
                        // recorded.
                        if (annotationCollision?.CollisionOverrideGraphics != null)
                        {
                            AnnotationCollision.ReturnToOriginalGraphics(view, annotationCollision);
                        }

                        // The output maps the view's UniqueId to the UniqueIds of its dimensions.
                        // Dimensions that are no longer valid objects, or that have no UniqueId,
                        // are left out of the output list.
                        returnCommandViews.Add(new GlyphElementUnit()
                        {
                            InputUniqueIds = new List<string>() { view.UniqueId },
                            OutputUniqueIds = createdDimensions
                                .Where(x => x.IsValidObject && x != null && x.UniqueId != null)
                                .Select(x => x.UniqueId)
                                .ToList()
                        });
                    }

                        // Assimilate merges all transactions committed inside the group into one
                        // entry on the Revit undo stack, named after the group.
                        transactionGroup.Assimilate();
                    }
                }
            }

            return returnCommandViews;
        }

        private List<Autodesk.Revit.DB.Dimension> ProcessIndividualCategoryDimension(
            Document doc,
            View view,
            DimensionElementData dimensionData,
            SelectionModeEnum selectionMode,
            AnnotationCollision annotationCollision,
            ref int progress,
            int stepCount,
            Action<int> updateProgressBar)
        {
            var createdDimensions = new List<Autodesk.Revit.DB.Dimension>();

            // An individual category advances the bar by one step before its work starts, so the
            // bar moves even when the category produces nothing.
            progress += stepCount;
            updateProgressBar?.Invoke(progress);

            var elements = dimensionData.Elements;
            var dimensionCategorySetting = dimensionData.Settings;

            // The setting carries only an integer category id. If no document category has that
            // id, the method returns an empty list without building refineries or writing any log
            // entry.
            var category = doc.Settings.Categories.OfType<Category>()
                .FirstOrDefault(c => c.Id.GetElementIdInteger().Equals(dimensionCategorySetting.CategoryId));
            if (category == null) return createdDimensions;

            var dimensionRefineries = CreateDimensionRefineriesForCategory(
                view,
                elements,
                dimensionCategorySetting,
                selectionMode,
                annotationCollision);

            // ProcessDimensionRefineries also returns new, reused and skipped counts. Those counts
            // are only written into its own log entry, and this caller keeps just the dimensions.
            var (dimensions, createdCount, reusedCount, skippedCount) = ProcessDimensionRefineries(doc, view, dimensionRefineries, dimensionCategorySetting, annotationCollision);
            createdDimensions.AddRange(dimensions);

            return createdDimensions;
        }

        private List<Autodesk.Revit.DB.Dimension> ProcessGroupedCategoriesDimensions(
            Document doc,
            View view,
            List<DimensionElementData> groupedDimensionData,
            SelectionModeEnum selectionMode,
            AnnotationCollision annotationCollision,
            ref int progress,
            int stepCount,
            Action<int> updateProgressBar)
        {
            var createdDimensions = new List<Autodesk.Revit.DB.Dimension>();

            if (!groupedDimensionData.Any()) return createdDimensions;

            // All entries in a grouped bucket share the same group, so the first entry's
            // GroupSettings choose the strategy for the whole bucket. A strategy other than
            // Combine or Composer produces an empty list.
            var groupSettings = groupedDimensionData.First().GroupSettings;
            var groupName = groupedDimensionData.First().GroupName;

            if (groupSettings.CombineStrategy == DimensionGroupingStrategy.Combine)
            {
                var combinedDimensions = ProcessCombinedGroupDimensions(
                    doc, view, groupedDimensionData, selectionMode,
                    annotationCollision, ref progress, stepCount, updateProgressBar);
                createdDimensions.AddRange(combinedDimensions);
            }
            else if (groupSettings.CombineStrategy == DimensionGroupingStrategy.Composer)
            {
                var composerDimensions = ProcessComposerGroupDimensions(
                    doc, view, groupedDimensionData, selectionMode,
                    annotationCollision, ref progress, stepCount, updateProgressBar);
                createdDimensions.AddRange(composerDimensions);
            }

            return createdDimensions;
        }

        /// <summary>
        /// Create the <see cref="DimensionRefinery"/> set for a category using the chosen selection mode.
        /// </summary>
        private static List<DimensionRefinery> CreateDimensionRefineriesForCategory(
            View view,
            List<ModelElement> elements,
            DimensionCategorySetting dimensionCategorySetting,
            SelectionModeEnum selectionMode,
            AnnotationCollision annotationCollision)
        {
            // Get category element once
            var category = view.Document.Settings.Categories.OfType<Category>()
                .FirstOrDefault(c => c.Id.GetElementIdInteger().Equals(dimensionCategorySetting.CategoryId));

            // An unknown category id gives no refineries. The caller then treats the category as
            // having nothing to dimension.
            if (category == null) return new List<DimensionRefinery>();

            // Check if we should use Context3D line method
            bool shouldUseContext3D = selectionMode != SelectionModeEnum.LineByCategory &&
                                      directContext3dSupportedCategories.Any(x =>
                                          x.Equals(category.Id.GetElementIdInteger()));

            // Create line by category and get dimension refineries
            if (!shouldUseContext3D)
            {
                // Plan views route through the element Location type, while every other view type
                // (sections, elevations and similar) goes to the section switch, which has no
                // collision argument.
                return view is ViewPlan
                    ? DimensionViewPlanByLocationType(view, category, elements,
                        dimensionCategorySetting, annotationCollision)
                        .ToList()
                    : DimensionViewSectionByCategory(view, category, elements,
                        dimensionCategorySetting)
                        .ToList();
            }

            // The dimension style element is resolved here only for the interactive line method,
            // which needs it for its live preview. The automatic path resolves it again inside
            // ProcessDimensionRefineries.
            var elementType = view.Document.GetElement(dimensionCategorySetting.DimStyleTypeId);

            // This path asks the user to pick points and returns at most one refinery, built along
            // the drawn line. Cancelling or crossing no elements surfaces as an exception rather
            // than an empty list.
            return CreateDimensionRefineriesByLineDirectContext3D(
                view,
                category,
                elements,
                elementType,
                dimensionCategorySetting.ReferencesSelectedIndexes,
                dimensionCategorySetting.CustomReferencePlaneNames,
                dimensionCategorySetting.CategoryId,
                dimensionCategorySetting.DimStringTieConditionSelected,
                dimensionCategorySetting.WallLocationReferenceSelected,
                dimensionCategorySetting.DimensionOffset);
        }

        /// <summary>
        /// Creates Revit dimensions from <see cref="DimensionRefinery"/> instances.
        /// </summary>
        public static (List<Autodesk.Revit.DB.Dimension> Dimensions, int CreatedCount, int ReusedCount, int SkippedCount) ProcessDimensionRefineries(
            Document doc,
            View view,
            List<DimensionRefinery> dimensionRefineries,
            DimensionCategorySetting dimensionCategorySetting,
            AnnotationCollision annotationCollision,
            bool suppressLogging = false)
        {
            List<Autodesk.Revit.DB.Dimension> createdDimensions = new List<Autodesk.Revit.DB.Dimension>();

            // With no refineries the method logs a SuccessSeeNotes entry, unless logging is
            // suppressed, and returns zero counts. The log ElementId is built from the view id and
            // the category id.
            if (!dimensionRefineries.Any())
            {
                if (!suppressLogging)
                {
                    var cat = doc.Settings.Categories
                        .OfType<Category>()
                        .FirstOrDefault(c => c.Id.GetElementIdInteger().Equals(dimensionCategorySetting.CategoryId));
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = $"{view.Id} - {dimensionCategorySetting.CategoryId}",
                        ElementName = view.Title + " - " + cat?.Name,
                        ElementAction = ElementAction.DimensionsCreated,
                        Status = Status.SuccessSeeNotes,
                        Notes = "No dimensions were created."
                    });
                }
                return (createdDimensions, 0, 0, 0);
            }

            // The style element may be missing or of another type. It is applied to a dimension
            // only when it casts to DimensionType, so otherwise Revit's default dimension type
            // stays on the new dimension.
            var elementType = doc.GetElement(dimensionCategorySetting.DimStyleTypeId);
            bool hasGridsForDimension = false;
            
            // Counts failure messages by their text. Each new dimension that is invalid after
            // commit adds one to the entry for the failure handler's current message.
            var failures = new Dictionary<string, int>();

            var successful = 0;
            var reused = 0;
            var skipped = 0;

            // Preload existing dimensions for reuse once per view
            var existingDimensions = new List<Autodesk.Revit.DB.Dimension>();
            bool hasExistingCandidates = false;
            // Existing dimensions are collected once per call, and only from this view, instead of
            // once per refinery. Dimensions created later in this loop are not in this list, so
            // they are never reuse candidates for later refineries in the same call.
            if (dimensionCategorySetting.ReuseExistingDimensions)
            {
                existingDimensions = new FilteredElementCollector(view.Document, view.Id)
                    .OfClass(typeof(Autodesk.Revit.DB.Dimension))
                    .WhereElementIsNotElementType()
                    .OfType<Autodesk.Revit.DB.Dimension>()
                    .ToList();
                hasExistingCandidates = existingDimensions.Any();
            }
            
            foreach (DimensionRefinery dimensionRefinery in dimensionRefineries)
            {
                // Null refineries and refineries with no elements are skipped before any reference
                // lookup or transaction.
                if (dimensionRefinery == null || !dimensionRefinery.ElementsBeingDimensioned.Any()) continue;
                
                try
                {
                    // A GroupDimensionRefinery already holds combined references assembled by
                    // ProcessGroupDimensionRefinery, so they must not be replaced here. An
                    // exception while gathering references leaves References as it was, and the
                    // size check below then decides whether the refinery is skipped.
                    if (dimensionRefinery is not GroupDimensionRefinery)
                    dimensionRefinery.References = DimReferencesOrchestrator.GetDimElementReferences(
                        view,
                        dimensionRefinery,
                        dimensionCategorySetting.ReferencesSelectedIndexes,
                        dimensionCategorySetting.CustomReferencePlaneNames,
                        dimensionCategorySetting.DimStringTieConditionSelected,
                        dimensionCategorySetting.WallLocationReferenceSelected,
                        dimensionCategorySetting.CategoryId,
                        annotationCollision);
                }
                catch (Exception)
                {
                }

                // A Revit dimension needs at least two references. A refinery with zero or one
                // reference, for example a single wall with no grid tie, is skipped without
                // opening a transaction.
                if (dimensionRefinery.References == null || dimensionRefinery.References.Size <= 1) continue;

                // Each refinery gets its own transaction, set up through
                // TransactionUtilities.SetFailureHandling. That keeps one failed dimension from
                // undoing others inside the enclosing TransactionGroup.
                using (Autodesk.Revit.DB.Transaction transaction = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
                {
                    try
                    {
                        string transactionName = dimensionCategorySetting.ReuseExistingDimensions
                            ? "Create or Reuse Dimension"
                            : "Create Dimensions";
                        transaction.Start(transactionName);

                        Autodesk.Revit.DB.Dimension newDimension = null;

                        // Attempt reuse via geometry + reference signature
                        if (dimensionCategorySetting.ReuseExistingDimensions && hasExistingCandidates)
                        {
                            // The reuse helper compares the refinery's geometry and references
                            // with the preloaded dimensions. It can return a candidate dimension
                            // and, independently, a reused flag and a skipped flag, and each flag
                            // adds one to its own counter.
                            var (candidate, reusedFlag, skippedFlag) = DimensionReuseHelper.TryReuseExistingDimension(
                                doc,
                                view,
                                dimensionRefinery,
                                dimensionCategorySetting,
                                existingDimensions);

                            newDimension = candidate;
                            if (reusedFlag)
                                reused++;
                            if (skippedFlag)
                                skipped++;
                        }

                        // A new dimension is created only when reuse returned no candidate, so a
                        // reused dimension is never duplicated.
                        if (newDimension == null)
                        {
                            // Returns null if hasn't been created.
                            newDimension = doc.Create.NewDimension(
                                view,
                                dimensionRefinery.Line,
                                dimensionRefinery.References);
                            successful++;
                        }
                        // Leaving the using block here disposes the started transaction without a
                        // commit, which rolls it back.
                        if (newDimension == null) continue;

                        // The chosen style is applied to reused dimensions as well as new ones,
                        // inside the same transaction.
                        if (elementType is DimensionType elementTypeAsDimensionType)
                            newDimension.DimensionType = elementTypeAsDimensionType;

                        // The commit runs before the validity check because failure handling
                        // during commit can delete the new element. IsValidObject therefore
                        // reports whether the dimension survived.
                        transaction.Commit();

                        if (!newDimension.IsValidObject)
                        {
                            if (!string.IsNullOrEmpty(FailureHandler.ErrorMessage))
                            {
                                if (!failures.ContainsKey(FailureHandler.ErrorMessage))
                                    failures.Add(FailureHandler.ErrorMessage, 0);
                
                                failures.TryGetValue(FailureHandler.ErrorMessage, out var val);
                                failures[FailureHandler.ErrorMessage] = val + 1;
                            }
                
                            continue;
                        }

                        createdDimensions.Add(newDimension);

                        if (dimensionCategorySetting.AutoCollisionSelected && annotationCollision != null)
                        {
                            try
                            {
                                var translateCoord = AnnotationCollision.AreDimensionTextsFree(
                                    view,
                                    annotationCollision.ExportedImage,
                                    newDimension,
                                    annotationCollision.CropBoxBottomCurve,
                                    annotationCollision.CropBoxLeftCurve,
                                    annotationCollision.Magnification);

                                // The collision helper returns a translation vector for the
                                // dimension text, and the move below runs only when this condition
                                // accepts it.
                                if (!translateCoord.X.Equals(0) && !translateCoord.Y.Equals(0) &&
                                    !translateCoord.Z.Equals(0)
                                    || (translateCoord != null && translateCoord.IsPerpendicular(
                                        dimensionRefinery.Line.Direction)))
                                {
                                    // The same Transaction object is started again for the move,
                                    // so the move is committed separately from the creation and a
                                    // failed move can be rolled back alone.
                                    transaction.Start();
                                    ElementTransformUtils.MoveElement(doc, newDimension.Id, translateCoord);
                                    transaction.Commit();
                                }
                            }
                            catch (Exception)
                            {
                                // A collision failure rolls back only the move, if its transaction
                                // is open. The dimension was already committed, so it stays in the
                                // list.
                                if (transaction.HasStarted()) transaction.RollBack();
                            }
                        }

                        // Refinery settings can list points where the chosen wall reference should
                        // be checked. Marking any of them sets hasGridsForDimension, which
                        // triggers the extra ReviseWallReferences log entry after the loop.
                        if (dimensionRefinery.Settings != null && dimensionRefinery.Settings.PointsToReviseWallReferences.Any())
                        {
                            hasGridsForDimension = true;
                            transaction.Start("Create QAQC Circles");

                            // Mark the points whose wall references should be revised with red circles
                            foreach (XYZ point in dimensionRefinery.Settings.PointsToReviseWallReferences)
                            {
                                // A full circle (0 to 2π) of radius 1.5, in Revit's internal feet,
                                // lies in the XY plane around the point. Each circle becomes a
                                // view-specific detail curve whose projection line is overridden
                                // to pure red in this view only.
                                Arc arc1 = Arc.Create(point, 1.5, 0, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY);

                                DetailCurve detailCurve1 = doc.Create.NewDetailCurve(view, arc1);

                                var gs1 = new OverrideGraphicSettings().SetProjectionLineColor(new Color(255, 0, 0));

                                view.SetElementOverrides(detailCurve1.Id, gs1);
                            }

                            transaction.Commit();
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure inside the per-refinery block rolls back the open
                        // transaction, if one is running. It then logs a Failed entry with the
                        // message and stack trace and posts an analytics error event, and the loop
                        // carries on with the next refinery.
                        if (transaction.HasStarted()) transaction.RollBack();

                        var cat = doc.Settings.Categories.OfType<Category>()
                            .FirstOrDefault(c => c.Id.GetElementIdInteger().Equals(dimensionCategorySetting.CategoryId));
                        
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = view.Id.GetElementIdInteger().ToString(),
                            ElementName = view.Title + " - " + cat?.Name,
                            ElementAction = ElementAction.DimensionsCreated,
                            Status = Status.Failed,
                            Notes = e.Message + "." + e.StackTrace
                        });

                        // The analytics detail string joins a fixed prefix, the category id, the
                        // message and the stack trace. AnalyticsHelper.TrimErrorAndGetLine is
                        // applied to it, and capErrorLines is set on the post.
                        GlyphState.Instance?.AppAnalytics?.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(),
                            AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>()
                            {
                                new AnalyticsEventParam(EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine(
                                    $"x443:{dimensionCategorySetting.CategoryId}{e.Message}{e.StackTrace}"))
                            }, capErrorLines: true);
                    }
                }
            }

            // Callers that log their own summary can pass suppressLogging to skip both the
            // empty-result log and these per-call summary entries.
            if (!suppressLogging)
            {
                var cat = doc.Settings.Categories
                    .OfType<Category>()
                    .FirstOrDefault(c => c.Id.GetElementIdInteger().Equals(dimensionCategorySetting.CategoryId));

                // An empty result here means every refinery was skipped, failed or produced an
                // invalid dimension. The note explains that at least two references are needed,
                // such as one element and a grid.
                if (!createdDimensions.Any())
                {
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = view.Id.GetElementIdInteger().ToString(),
                        ElementName = view.Title + " - " + cat?.Name,
                        ElementAction = ElementAction.DimensionsCreated,
                        Status = Status.SuccessSeeNotes,
                        Notes = "No dimensions were created. You need at least one element and a grid, or two elements, to create a dimension. Possible solution: Change the tie condition setting."
                    });
                }
                else
                {
                    if (hasGridsForDimension)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = view.Id.GetElementIdInteger().ToString(),
                            ElementName = view.Title + " - " + cat?.Name,
                            ElementAction = ElementAction.ReviseWallReferences,
                            Status = Status.Success,
                            Notes = "Revise red circle to ensure correct wall reference was used"
                        });
                    }
                    // The New, Modified and Skipped breakdown appears only when reuse is enabled.
                    // For example, 5 new, 2 reused and 1 skipped gives "8 dimensions processed
                    // (New: 5, Modified: 2, Skipped: 1)" when all eight end up in the list.
                    var processedInfo = dimensionCategorySetting.ReuseExistingDimensions
                        ? $" (New: {successful}, Modified: {reused}, Skipped: {skipped})"
                        : "";

                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = view.Id.GetElementIdInteger().ToString(),
                        ElementName = view.Title + " - " + cat?.Name,
                        ElementAction = ElementAction.DimensionsCreated,
                        Status = Status.Success,
                        Notes = $"{createdDimensions.Count} dimensions processed{processedInfo}"
                    });
                }
            }

            // The dimensions come back together with the three counters so that the combined-group
            // path can add them up across several GroupDimensionRefinery instances.
            return (createdDimensions, successful, reused, skipped);
        }

#region GroupedCategoriesProcessing

        /// <summary>
        /// Process combined grouped category dimensions by creating composite dimension refineries
        /// that combine elements from multiple categories into a single dimensioning string.
        /// Uses GroupDimensionRefinery instances to aggregate elements from different categories.
        /// </summary>
        /// <param name="doc">Document being processed</param>
        /// <param name="view">View containing the elements and where dimensions will be created</param>
        /// <param name="groupedDimensionData">List of dimension data for categories that are grouped together</param>
        /// <param name="selectionMode">Selection mode (line by category or context 3D)</param>
        /// <param name="annotationCollision">Optional annotation collision detection helper</param>
        /// <param name="progress">Reference to progress counter for UI updates</param>
        /// <param name="stepCount">Progress increment per step</param>
        /// <param name="updateProgressBar">Progress update delegate</param>
        /// <returns>List of created dimensions combining elements from multiple categories</returns>
        private List<Autodesk.Revit.DB.Dimension> ProcessCombinedGroupDimensions(
            Document doc,
            View view,
            List<DimensionElementData> groupedDimensionData,
            SelectionModeEnum selectionMode,
            AnnotationCollision annotationCollision,
            ref int progress,
            int stepCount,
            Action<int> updateProgressBar)
        {
            var createdDimensions = new List<Autodesk.Revit.DB.Dimension>();
            
            // The guard comes before the progress update, so an empty group does not advance the
            // bar.
            if (!groupedDimensionData.Any()) return createdDimensions;

            // Update progress for entire group
            progress += stepCount;
            // A combined group advances the progress counter by only one step, whatever its number
            // of categories.
            updateProgressBar?.Invoke(progress);

            var groupName = groupedDimensionData.First().GroupName;

            // Create DimensionRefineries per category and map them to their settings
            var dimensionRefineries = new List<DimensionRefinery>();
            // Maps each refinery to settings derived from its own category. The grouping step uses
            // the map to remember which category's settings apply to each element once refineries
            // from different categories are merged.
            var elementSettingsMapping = new Dictionary<DimensionRefinery, ElementRefinerySettings>();
            var categoryNames = new List<string>();

            foreach (var dimensionData in groupedDimensionData)
            {
                // Fetch category name for logging
                var category = doc.Settings.Categories
                    .OfType<Category>()
                    .FirstOrDefault(c => c.Id.GetElementIdInteger()
                        .Equals(dimensionData.Settings.CategoryId));
                if (category != null)
                    categoryNames.Add(category.Name);

                // Each category in the group is turned into refineries independently, using its
                // own settings and the shared selection mode. For walls and grids outside
                // LineByCategory mode, this means an interactive line pick for each such category.
                var refineries = CreateDimensionRefineriesForCategory(
                    view, dimensionData.Elements, dimensionData.Settings, selectionMode, annotationCollision);

                // Map each refinery to its settings by CategoryId
                foreach (var refinery in refineries)
                {
                    var elementSettings = ElementRefinerySettings.CreateFromCategorySettings(
                        dimensionData.Settings.CategoryId, dimensionData.Settings, refinery);

                    elementSettingsMapping[refinery] = elementSettings;
                    dimensionRefineries.Add(refinery);
                }
            }

            // Nothing to dimension when no refineries could be created
            if (!dimensionRefineries.Any())
            {
                // Category names are de-duplicated for the message, and categories with unknown
                // ids are missing from it.
                var distinctCats = string.Join(", ", categoryNames.Distinct());
                GlyphLogger.Log(new TaskLog
                {
                    ElementId = $"{view.Id} - {groupName}",
                    ElementName = view.Title + " - " + groupName,
                    ElementAction = ElementAction.DimensionsCreated,
                    Status = Status.SuccessSeeNotes,
                    Notes = $"No dimension refineries could be created for combined group '{groupName}' with categories ({distinctCats})."
                });

                return createdDimensions;
            }

            // Group DimensionRefineries by proximity and direction
            var groupDimensionRefineries = DimensionRefineryGrouping.GroupDimensionRefineriesWithGroupDimensionRefinery(
                dimensionRefineries, elementSettingsMapping);

            // Process each GroupDimensionRefinery and accumulate the counts
            int totalCreated = 0;
            int totalReused = 0;
            int totalSkipped = 0;
            foreach (var groupDimensionRefinery in groupDimensionRefineries)
            {
                // Each merged refinery is processed on its own, and its created, reused and
                // skipped counts are added to running totals for the group summary.
                var result = ProcessGroupDimensionRefinery(doc, view, groupDimensionRefinery, groupedDimensionData, annotationCollision);
                totalCreated += result.CreatedCount;
                totalReused += result.ReusedCount;
                totalSkipped += result.SkippedCount;

                createdDimensions.AddRange(result.Dimensions);
            }

            // Log summary with accumulated counts
            var distinctCategories = string.Join(", ", categoryNames.Distinct());

            // Nothing is logged here when the group produced no dimensions. The inner
            // ProcessDimensionRefineries calls run with logging on and have already written their
            // own entries.
            if (createdDimensions.Any())
            {
                var processedInfo = "";
                // Only non-zero counters are listed. For example, 3 created, 0 reused and 1
                // skipped give " (New: 3, Skipped: 1)", and all zeros give no suffix.
                if (totalCreated > 0 || totalReused > 0 || totalSkipped > 0)
                {
                    var processedParts = new List<string>();
                    if (totalCreated > 0)
                        processedParts.Add($"New: {totalCreated}");
                    if (totalReused > 0)
                        processedParts.Add($"Modified: {totalReused}");
                    if (totalSkipped > 0)
                        processedParts.Add($"Skipped: {totalSkipped}");

                    if (processedParts.Any())
                        processedInfo = " (" + string.Join(", ", processedParts) + ")";
                }
                GlyphLogger.Log(new TaskLog
                {
                    ElementId = $"{view.Id} - {groupName}",
                    ElementName = view.Title + " - " + groupName,
                    ElementAction = ElementAction.DimensionsCreated,
                    Status = Status.Success,
                    Notes = $"Combined group '{groupName}' with categories ({distinctCategories}): {createdDimensions.Count} dimensions created{processedInfo}"
                });
            }

            return createdDimensions;
        }

        private (List<Autodesk.Revit.DB.Dimension> Dimensions, int CreatedCount, int ReusedCount, int SkippedCount) ProcessGroupDimensionRefinery(
            Document doc,
            View view,
            GroupDimensionRefinery groupDimensionRefinery,
            List<DimensionElementData> originalDimensionData,
            AnnotationCollision annotationCollision)
        {
            var createdDimensions = new List<Autodesk.Revit.DB.Dimension>();
            int totalCreatedCount = 0;
            int totalReusedCount = 0;
            int totalSkippedCount = 0;

            try
            {
                // Get references for all elements in this group
                var combinedReferences = new ReferenceArray();

                // Group elements by CategoryId to ensure correct settings are used per element
                var elementsByCategory = groupDimensionRefinery.ElementsBeingDimensioned
                    .Where(element => groupDimensionRefinery.GetElementSettings(element) != null)
                    .GroupBy(element => groupDimensionRefinery.GetElementSettings(element).CategoryId)
                    .ToList();

                foreach (var elementGroup in elementsByCategory)
                {
                    var categoryId = elementGroup.Key;
                    var elementsInGroup = elementGroup.ToList();

                    // Find the original category settings for this group
                    var originalSettings = originalDimensionData
                        .FirstOrDefault(d => d.Settings.CategoryId == categoryId)?.Settings;

                    if (originalSettings == null) continue;

                    // Create temporary DimensionRefinery with only elements from this CategoryId
                    var tempDimensionRefinery = new DimensionRefinery(groupDimensionRefinery.Line, elementsInGroup);

                    // Use the element settings stored in the GroupDimensionRefinery
                    var elementSettings = groupDimensionRefinery.GetElementSettings(elementsInGroup.First());
                    if (elementSettings != null)
                    {
                        // The point and index lists are copied with ToList, and a null list
                        // becomes an empty one, so the temporary settings do not share list
                        // instances with the group's stored settings.
                        tempDimensionRefinery.Settings = new ElementRefinerySettings
                        {
                            CategoryId = elementSettings.CategoryId,
                            UseStoredFamilyReferences = elementSettings.UseStoredFamilyReferences,
                            AddGridLevelReference = elementSettings.AddGridLevelReference,
                            PointsToReviseWallReferences = elementSettings.PointsToReviseWallReferences?.ToList() ?? new List<XYZ>(),
                            ReferencesSelectedIndexes = elementSettings.ReferencesSelectedIndexes?.ToList() ?? new List<int>()
                        };
                    }

                    // Get references for this category's elements
                    var categoryReferences = DimReferencesOrchestrator.GetDimElementReferences(
                        view,
                        tempDimensionRefinery,
                        originalSettings.ReferencesSelectedIndexes,
                        originalSettings.CustomReferencePlaneNames,
                        originalSettings.DimStringTieConditionSelected,
                        originalSettings.WallLocationReferenceSelected,
                        categoryId,
                        annotationCollision);

                    // Add references to combined array
                    if (categoryReferences != null)
                    {
                        // References are appended category by category in bucket order, so the
                        // combined array lists one category's references before the next.
                        foreach (Reference reference in categoryReferences)
                        {
                            combinedReferences.Append(reference);
                        }
                    }
                }

                // Set combined references
                groupDimensionRefinery.References = combinedReferences;

                // As with single refineries, a dimension needs more than one reference, so a group
                // yielding zero or one reference creates nothing.
                if (groupDimensionRefinery.References != null && groupDimensionRefinery.References.Size > 1)
                {
                    // Use the settings of the first category in the group
                    var firstSettings = originalDimensionData.First().Settings;

                    var combinedDimensionRefinery = new List<DimensionRefinery> { groupDimensionRefinery };

                    // Logging stays on, so every merged refinery writes its own success or empty
                    // entry under the first category, in addition to the group summary written by
                    // the caller.
                    var (dimensions, successful, reused, skipped) = ProcessDimensionRefineries(
                        doc,
                        view,
                        combinedDimensionRefinery,
                        firstSettings,
                        annotationCollision,
                        suppressLogging: false);
                    totalCreatedCount += successful;
                    totalReusedCount += reused;
                    totalSkippedCount += skipped;

                    createdDimensions.AddRange(dimensions);
                }
            }
            catch (Exception ex)
            {
                // Any exception while merging or creating is logged as a Failed "Mixed Categories"
                // entry. Whatever was collected before the failure is still returned with the
                // counters.
                GlyphLogger.Log(new TaskLog
                {
                    ElementId = view.Id.GetElementIdInteger().ToString(),
                    ElementName = view.Title + " - Mixed Categories",
                    ElementAction = ElementAction.DimensionsCreated,
                    Status = Status.Failed,
                    Notes = $"Failed to process GroupDimensionRefinery: {ex.Message}"
                });
            }

            return (createdDimensions, totalCreatedCount, totalReusedCount, totalSkippedCount);
        }

        /// <summary>
        /// Process composer groups by stacking multiple dimension options (e.g., face-to-face + center-line)
        /// into parallel dimension strings through a <see cref="DimensionComposerManager"/>.
        /// </summary>
        /// <param name="doc">Document being processed</param>
        /// <param name="view">View containing the elements and where dimensions will be created</param>
        /// <param name="groupedDimensionData">List of dimension data for categories that are grouped together</param>
        /// <param name="selectionMode">Selection mode (line by category or context 3D)</param>
        /// <param name="annotationCollision">Optional annotation collision detection helper</param>
        /// <param name="progress">Reference to progress counter for UI updates</param>
        /// <param name="stepCount">Progress increment per step</param>
        /// <param name="updateProgressBar">Progress update delegate</param>
        /// <returns>List of created dimensions from the composer group</returns>
        private List<Autodesk.Revit.DB.Dimension> ProcessComposerGroupDimensions(
            Document doc,
            View view,
            List<DimensionElementData> groupedDimensionData,
            SelectionModeEnum selectionMode,
            AnnotationCollision annotationCollision,
            ref int progress,
            int stepCount,
            Action<int> updateProgressBar)
        {
            var createdDimensions = new List<Autodesk.Revit.DB.Dimension>();
            
            // Early exit if no grouped dimension data
            if (!groupedDimensionData.Any()) return createdDimensions;

            // Update progress for entire group
            progress += stepCount;
            // A composer group advances the bar by one step, like a combined group.
            updateProgressBar?.Invoke(progress);

            // Extract group settings from first dimension data (all share same composer settings)
            var groupSettings = groupedDimensionData.First().GroupSettings;
            var groupName = groupedDimensionData.First().GroupName;
            // A null option order is treated as an empty collection, which leads to the early exit
            // and the log entry below.
            var orderOfDimensionOptions = groupSettings.OrderOfDimensionOptions ?? [];

            // Early exit if no dimension options selected - composer requires at least one option
            if (!orderOfDimensionOptions.Any())
            {
                GlyphLogger.Log(new TaskLog
                {
                    ElementId = $"{view.Id} - {groupName}",
                    ElementName = view.Title + " - " + groupName,
                    ElementAction = ElementAction.DimensionsCreated,
                    Status = Status.SuccessSeeNotes,
                    Notes = $"No dimension options selected for composer group '{groupName}'. Please select at least one dimension option to create dimensions."
                });
                return new List<Autodesk.Revit.DB.Dimension>();
            }

            // The manager holds the view and the spacing between stacked layers. It is created
            // before preprocessing and passed to ProcessDirectionAndProximityGroups, which builds
            // the stacked strings.
            var composerManager = new DimensionComposerManager(view, groupSettings.OffsetBetweenLayers);

            // Create DimensionRefineries for each ordered dimension option
            var elementsGroupToDimensionRefineries = DimensionComposerManager.PreprocessDimensionOptions(
                view, groupedDimensionData, orderOfDimensionOptions, selectionMode, annotationCollision);

            // The per-option refineries are then bucketed by direction and proximity, using the
            // grouped data's settings, so that strings stacked together run parallel and near one
            // another.
            var groupedDimensionRefineriesPerDirection = DimensionRefineryGrouping.GroupRefineriesByDirectionAndProximity(
                elementsGroupToDimensionRefineries, groupedDimensionData);

            // Create the stacked dimensions for each direction and proximity group
            createdDimensions = DimensionComposerManager.ProcessDirectionAndProximityGroups(
                doc, view, groupedDimensionRefineriesPerDirection, orderOfDimensionOptions,
                groupedDimensionData, composerManager, annotationCollision, true);

            // Category names are collected only to make the log messages readable. Categories with
            // unknown ids are left out.
            var categoryNames = new List<string>();
            foreach (var dimensionData in groupedDimensionData)
            {
                var category = doc.Settings.Categories
                    .OfType<Category>()
                    .FirstOrDefault(c => c.Id.GetElementIdInteger()
                        .Equals(dimensionData.Settings.CategoryId));
                if (category != null)
                    categoryNames.Add(category.Name);
            }

            var distinctCategories = string.Join(", ", categoryNames.Distinct());

            if (createdDimensions.Any())
            {
                GlyphLogger.Log(new TaskLog
                {
                    ElementId = $"{view.Id} - {groupName}",
                    ElementName = view.Title + " - " + groupName,
                    ElementAction = ElementAction.DimensionsCreated,
                    Status = Status.Success,
                    Notes = $"Composer group '{groupName}' with categories ({distinctCategories}): {createdDimensions.Count} dimensions created"
                });
            }
            else
            {
                GlyphLogger.Log(new TaskLog
                {
                    ElementId = $"{view.Id} - {groupName}",
                    ElementName = view.Title + " - " + groupName,
                    ElementAction = ElementAction.DimensionsCreated,
                    Status = Status.SuccessSeeNotes,
                    Notes = $"No dimensions were created for composer group '{groupName}' with categories ({distinctCategories})."
                });
            }

            return createdDimensions;
        }

        /// <summary>
        /// Create a temporary set of dimension refineries filtered for a specific <see cref="DimensionOption"/>.
        /// </summary>
        public static List<DimensionRefinery> CreateDimensionRefineriesForSpecificOption(
            View view,
            List<ModelElement> elements,
            DimensionCategorySetting dimensionCategorySetting,
            DimensionOption specificOption,
            SelectionModeEnum selectionMode,
            AnnotationCollision annotationCollision)
        {
            // The setting's category id must match a document category; otherwise no refineries
            // are built.
            var category = view.Document.Settings.Categories.OfType<Category>()
                .FirstOrDefault(c => c.Id.GetElementIdInteger().Equals(dimensionCategorySetting.CategoryId));

            if (category == null) return new List<DimensionRefinery>();

            // A copy of the setting is made with the dimension options replaced by the single
            // requested option, and every other value is copied across unchanged. Running the
            // normal category path on the copy produces refineries for that one option only.
            var specificOptionSetting = new DimensionCategorySetting(
                dimensionCategorySetting.CategoryId,
                dimensionCategorySetting.ReferencesSelectedIndexes,
                dimensionCategorySetting.DimStringTieConditionSelected,
                dimensionCategorySetting.WallLocationReferenceSelected,
                dimensionCategorySetting.GroupedDimensionOption,
                new List<DimensionOption> { specificOption }, // Only this specific option
                dimensionCategorySetting.GroupedProximityDistance,
                dimensionCategorySetting.GroupedDirectionToleranceDistance,
                dimensionCategorySetting.DimensionOffset,
                dimensionCategorySetting.DimStyleTypeId,
                dimensionCategorySetting.AutoCollisionSelected,
                dimensionCategorySetting.ReuseExistingDimensions,
                dimensionCategorySetting.GroupDimensionsChecked,
                dimensionCategorySetting.DatumGridStringLabelsSelected,
                dimensionCategorySetting.UseCustomDatumGrids,
                dimensionCategorySetting.CustomReferencePlaneNames
            );

            // Create dimensions using the specific option only
            return CreateDimensionRefineriesForCategory(
                view,
                elements,
                specificOptionSetting,
                selectionMode,
                annotationCollision);
        }
        #endregion

        #region Dimensioning View Methods per Category

        private static IList<DimensionRefinery> DimensionViewPlanByLocationType(View view, Category category, List<ModelElement> categoryElements,
            DimensionCategorySetting dimensionCategorySetting, AnnotationCollision annotationCollision)
        {
            // The first element's Location decides the route for the whole list, so every element
            // passed in is handled as if it had that same location kind.
            var modelElement = categoryElements.FirstOrDefault();
            if (modelElement == null) return new List<DimensionRefinery>();

            // The switch matches on the runtime Location type: curve-based elements, point-based
            // elements, elements with no location, and any other Location subclass.
            switch (modelElement.Element.Location)
            {
                case LocationCurve _:
                    return DimensionLocationCurveByCategory(view, category.Id.GetElementIdInteger(),
                        categoryElements,
                        dimensionCategorySetting, annotationCollision);
                // Point-located elements go to the category switch with the setting's group flag.
                // Structural framing is the exception and is sent to the location-curve path.
                case LocationPoint _:
                {
                    // Structural framing is dimensioned by its location curve
                    var categoryId = (BuiltInCategory)category.Id.GetElementIdInteger();
                    if (categoryId == BuiltInCategory.OST_StructuralFraming)
                    {
                        return DimensionLocationCurveByCategory(view, category.Id.GetElementIdInteger(),
                            categoryElements,
                            dimensionCategorySetting, annotationCollision);
                    }

                    return DimensionViewPlanByCategory(view, category, categoryElements, dimensionCategorySetting,
                        annotationCollision, dimensionCategorySetting.GroupDimensionsChecked);
                }

                // An element with no Location logs that the category is unsupported on plans. The
                // method then falls through to the empty result after the switch.
                case null:
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = category.Id.ToString(),
                        ElementName = category.Name ?? "",
                        ElementAction = ElementAction.CategorySupported,
                        Status = Status.SuccessSeeNotes,
                        Notes = "Category is not supported on view plans."
                    });
                    break;

                // Any other Location subclass uses the category switch without the group flag, so
                // groupChecked keeps its default of false.
                default:
                    return DimensionViewPlanByCategory(view, category, categoryElements, dimensionCategorySetting,
                        annotationCollision);
            }

            return new List<DimensionRefinery>();
        }

        private static IList<DimensionRefinery> DimensionViewPlanByCategory(View view, Category category,
            IList<ModelElement> elements, DimensionCategorySetting dimensionCategorySetting,
            AnnotationCollision annotationCollision, bool groupChecked = false)
        {
            var categoryId = (BuiltInCategory)category.Id.GetElementIdInteger();
            var referenceSelectedIndexes = dimensionCategorySetting.ReferencesSelectedIndexes;
            var offset = dimensionCategorySetting.DimensionOffset;
            var groupDimensionOptionSelected = dimensionCategorySetting.GroupedDimensionOption;
            var groupedProximityDistance = dimensionCategorySetting.GroupedProximityDistance;
            var groupedDirectionToleranceDistance = dimensionCategorySetting.GroupedDirectionToleranceDistance;
            var dimensionOptions = dimensionCategorySetting.DimensionOptions;
            var customReferences = dimensionCategorySetting.CustomReferencePlaneNames; // Could be null
            
            // Each supported plan category maps to a dedicated refinery builder. Doors and windows
            // take the group flag, while most equipment and fixture categories use the proximity
            // and direction grouping values.
            switch (categoryId)
            {
                case BuiltInCategory.OST_Rooms:
                    return DimensionRefineryPlanArchitectural.CreateRoomDimensionRefineriesInPlan(view, elements, offset);

                case BuiltInCategory.OST_Grids:
                    return DimensionRefineryPlanArchitectural.CreateGridDimensionRefineries(view, elements,
                        dimensionOptions, offset);

                case BuiltInCategory.OST_Doors:
                case BuiltInCategory.OST_Windows:
                    return DimensionRefineryPlanUtilities.CreateFamilyInstanceDimensionRefineries(view,
                        elements, referenceSelectedIndexes, offset, groupChecked, customReferences);

                case BuiltInCategory.OST_Casework:
                case BuiltInCategory.OST_Columns:
                case BuiltInCategory.OST_DuctTerminal:
                case BuiltInCategory.OST_ElectricalFixtures:
                case BuiltInCategory.OST_ElectricalEquipment:
                case BuiltInCategory.OST_Furniture:
                case BuiltInCategory.OST_GenericModel:
                case BuiltInCategory.OST_MechanicalEquipment:
                case BuiltInCategory.OST_LightingFixtures:
                case BuiltInCategory.OST_MedicalEquipment:
                case BuiltInCategory.OST_PlumbingFixtures:
                case BuiltInCategory.OST_SpecialityEquipment:
                case BuiltInCategory.OST_StructuralColumns:
                    return DimensionRefineryPlanUtilities.CreateFamilyInstanceWithGroupingDimensionRefineries(
                        view, elements, referenceSelectedIndexes, offset, groupDimensionOptionSelected,
                        groupedProximityDistance, groupedDirectionToleranceDistance, customReferences);

                case BuiltInCategory.OST_Floors:
                case BuiltInCategory.OST_Ceilings:
                    return DimensionRefineryPlanStructural.CreateFloorOrCeilingsDimensionRefineries(view, elements,
                        offset, categoryId);

                // Fabrication hangers are dimensioned from their centres to datum grids, using the
                // grid label selection and the custom-grid flag from the setting.
                case BuiltInCategory.OST_FabricationHangers:
                    return DimensionRefineryPlanMEP.CreateFabricationHangerDimensionRefineriesCenterToDatumGrid(
                        view,
                        elements,
                        groupDimensionOptionSelected,
                        groupedProximityDistance,
                        groupedDirectionToleranceDistance,
                        dimensionCategorySetting.DatumGridStringLabelsSelected,
                        dimensionCategorySetting.UseCustomDatumGrids,
                        offset,
                        annotationCollision);

                case BuiltInCategory.OST_FabricationPipework:
                    return DimensionRefineryPlanMEP.CreateFabricationPipeworkDimensionRefineries(
                        view,
                        elements,
                        dimensionOptions,
                        dimensionCategorySetting.GroupedDimensionOption,
                        groupedProximityDistance,
                        groupedDirectionToleranceDistance,
                        dimensionCategorySetting.DatumGridStringLabelsSelected,
                        dimensionCategorySetting.UseCustomDatumGrids,
                        offset,
                        annotationCollision);

                case BuiltInCategory.OST_StructuralFoundation:
                    return DimensionRefineryPlanStructural.CreateStructuralFoundationDimensionRefineries(view,
                        elements, referenceSelectedIndexes, offset, groupDimensionOptionSelected,
                        groupedProximityDistance, groupedDirectionToleranceDistance, customReferences);

                case BuiltInCategory.OST_StairsRailing:
                    return DimensionRefineryPlanArchitectural.CreateRailingsDimensionRefineries(view, elements, offset);

                // Unlisted categories log that they are unsupported on plans and return no
                // refineries.
                default:
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = category.Id.ToString(),
                        ElementName = category.Name ?? "",
                        ElementAction = ElementAction.CategorySupported,
                        Status = Status.SuccessSeeNotes,
                        Notes = "Category is not supported on view plans"
                    });
                    break;
            }

            return new List<DimensionRefinery>();
        }


        private static IList<DimensionRefinery> DimensionLocationCurveByCategory(View view, int categoryId,
            IList<ModelElement> elements,
            DimensionCategorySetting dimensionCategorySetting, AnnotationCollision annotationCollision)
        {
            var categoryIdAsBuiltIn = (BuiltInCategory)categoryId;
            var dimensionOptions = dimensionCategorySetting.DimensionOptions;
            var groupChecked = dimensionCategorySetting.GroupDimensionsChecked;
            var dimensionOffset = dimensionCategorySetting.DimensionOffset;
            var datumGridStringLabels = dimensionCategorySetting.DatumGridStringLabelsSelected;
            var useCustomDatumGrids = dimensionCategorySetting.UseCustomDatumGrids;

            // Each curve-based MEP category uses its own builder, fed with datum grid labels and
            // the custom-grid flag. Walls also take the group flag, and every other curve category
            // uses the generic location-curve builder.
            switch (categoryIdAsBuiltIn)
            {
                case BuiltInCategory.OST_PipeCurves:
                    return DimensionRefineryPlanMEP.CreatePipeDimensionRefineries(
                        view,
                        elements,
                        dimensionOptions,
                        datumGridStringLabels,
                        useCustomDatumGrids,
                        dimensionOffset,
                        annotationCollision);
                case BuiltInCategory.OST_FabricationPipework:
                    return DimensionRefineryPlanMEP.CreateFabricationPipeworkDimensionRefineries(
                        view,
                        elements,
                        dimensionOptions,
                        dimensionCategorySetting.GroupedDimensionOption,
                        dimensionCategorySetting.GroupedProximityDistance,
                        dimensionCategorySetting.GroupedDirectionToleranceDistance,
                        datumGridStringLabels,
                        useCustomDatumGrids,
                        dimensionOffset,
                        annotationCollision);

                case BuiltInCategory.OST_DuctCurves:
                    return DimensionRefineryPlanMEP.CreateDuctDimensionRefineries(view,
                        elements,
                        dimensionOptions,
                        datumGridStringLabels,
                        useCustomDatumGrids,
                        dimensionOffset,
                        annotationCollision);

                case BuiltInCategory.OST_CableTray:
                    return DimensionRefineryPlanMEP.CreateCableTrayDimensionRefineries(view,
                        elements,
                        dimensionOptions,
                        datumGridStringLabels,
                        useCustomDatumGrids,
                        dimensionOffset,
                        annotationCollision);

                case BuiltInCategory.OST_Walls:
                    return DimensionRefineryPlanArchitectural.CreateWallDimensionRefineries(view, categoryIdAsBuiltIn, 
                        elements, dimensionOptions, groupChecked, dimensionOffset, annotationCollision, 
                        dimensionCategorySetting.UseCustomDatumGrids, dimensionCategorySetting.DatumGridStringLabelsSelected);

                default:
                    return DimensionRefineryPlanArchitectural.CreateLocationCurveDimensionRefineries(view, categoryIdAsBuiltIn,
                        elements, dimensionOffset, dimensionOptions);
            }
        }
        #endregion
        /// <summary>
        /// Builds a dimension string along a custom line by dimensioning all elements
        /// that a <see cref="LineJig"/> intersects. Uses direct 3D context for preview.
        /// </summary>
        private static List<DimensionRefinery> CreateDimensionRefineriesByLineDirectContext3D(
            View view,
            Category category,
            List<ModelElement> elements,
            Element elementType,
            List<int> references,
            List<string> customReferences,
            int categoryId,
            DimStringTieCondition dimStringTieCondition,
            WallLocationReference wallLocationReference,
            double offset)
        {
            // 1. Prepare View and Elements
            XYZ startPoint = null;
            // Picking the start point is the first interaction. Any exception from the pick,
            // including the one raised when the user presses ESC, is rethrown as a plain Exception
            // carrying only the message, which Execute then logs as Failed.
            try
            {
                startPoint =
                    RevitState.UiApplication.ActiveUIDocument.Selection.PickPoint(
                        "Pick point(s) to draw a line on the view. Press ESC to exit command.");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            
            // A null start point stops the command with a GlyphException, which Execute rethrows
            // without logging.
            if (startPoint == null)
            {
                throw new GlyphException(Status.Failed, "Failed creating starting point");
            }

            XYZ secondPoint = null;
            LineJig lineJig = null;

            try
            {
                // The container holds the curves of the category's elements in this view. The jig
                // uses it to draw the rubber-band line and to track which elements the line
                // crosses.
                var elementCurvesDC3DContainer = new ElementCurvesDC3DContainer(view, category, elements.Select(x => x.Element).ToList());

                // Create Dynamic Reflines
                lineJig = new LineJig(RevitState.UiApplication)
                {
                    ElementCurvesContainer = elementCurvesDC3DContainer,
                    DrawingServer = { BasePoint = startPoint },
                    DimensionSettings =
                        (view.Document,
                            view,
                            elementType,
                            references,
                            customReferences,
                            categoryId,
                            dimStringTieCondition,
                            wallLocationReference)
                };

                // The jig draws and runs while the second point is picked. The jig is disposed in
                // the finally block whether the pick succeeds or throws.
                lineJig.DrawJig();

                secondPoint = RevitState.UiApplication.ActiveUIDocument.Selection.PickPoint(
                    "Pick Next Point:");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                lineJig?.Dispose();
            }

            //Clean and preprocess elementCurves for dimensions
            var (line, intersectingModelElements) = ElementCurvesDC3DContainer.LineAndElementsCrossingLine;
            // line and elements are null when the line crosses no elements
            if (line == null && intersectingModelElements == null)
            {
                GlyphLogger.Log(new TaskLog
                {
                    ElementId = category.Id.ToString(),
                    ElementName = category.Name ?? "",
                    ElementAction = ElementAction.ByLineDimensions,
                    Status = Status.Failed,
                    Notes = "Could not make dimensions since Line did not crossed any elements"
                });
                throw new GlyphException(Status.Failed, "Failed creating dimensions");
            }

            // Only the largest same-direction group of crossed elements is kept. An empty result
            // means fewer than two parallel elements were crossed, and it is reported as a
            // GlyphException.
            var dimElements = GroupAndGetDimElements(view,
                category.Id.GetElementIdInteger());

            if (dimElements == null || !dimElements.Any())
                throw new GlyphException(Status.Failed, 
                    "Please, select at least 2 elements with the same direction.");            

            //2. Calculate dimension line
            LineJig.DeleteLiveDimension(view.Document, LineJig.LiveDimension.Item1);
            LineJig.LiveDimension = (null, 0);

            var point = ElementCurvesDC3DContainer.LineAndElementsCrossingLine.Item1.GetEndPoint(0);
            // The distance between the two picked points becomes the length of the dimension line.
            double secondPointDistanceToProject = startPoint.DistanceTo(secondPoint);

            // The line starts at the start of the crossing line and runs perpendicular to the
            // first kept element's curve. For example, picks 10 feet apart next to parallel walls
            // give a 10-foot line perpendicular to those walls.
            var point3 = point.MovePointByVectorAndDistance(
                DimensionRefineryUtilities.GetPerpendicularDirection(
                    dimElements.FirstOrDefault().ElementCurve.Direction()
                ),
                secondPointDistanceToProject);
            
            Line dimLine = null;
            // Only create the line when it is longer than the short curve tolerance
            if (point.DistanceTo(point3) >
                RevitState.Document.Application.ShortCurveTolerance)
            {
                dimLine = Line.CreateBound(
                    new XYZ(
                        Math.Round(point.X, 2),
                        Math.Round(point.Y, 2),
                        Math.Round(point.Z, 2)),
                    new XYZ(
                        Math.Round(point3.X, 2),
                        Math.Round(point3.Y, 2),
                        Math.Round(point3.Z, 2)));
            }

            if (dimLine == null)
            {
                return new List<DimensionRefinery>();
            }

            // A non-zero offset shifts the whole line in the view plane before the refinery is
            // built.
            if (offset != 0d)
            {
                dimLine = DimensionRefineryHelper.OffsetLineIn2D(dimLine, offset);
            }

            // Duplicate entries for the same element id are reduced to the first one, so each
            // element contributes its references once.
            dimElements = dimElements.GroupBy(e => e.ModelElement.Element.Id)
                .Select(g => g.First())
                .ToList();

            return new List<DimensionRefinery>
            {
                // Create the dimension refinery
                new DimensionRefinery(dimLine, dimElements)
            };               
        }

        /// <summary>
        /// Takes the elements crossed by the drawn line, keeps the largest group sharing one direction
        /// and converts them to <see cref="DimElement"/> instances.
        /// </summary>
        public static List<DimElement> GroupAndGetDimElements(View view, int categoryId)
        {
            var modelElements = new List<ModelElement>();

            // Grids and other curve elements are grouped by direction with different helpers. Only
            // groups of two or more survive, because a dimension needs at least two parallel
            // elements.
            if (categoryId == (int)BuiltInCategory.OST_Grids)
            {
                var groupedElementsByDirection = DimensionRefineryGrouping.GroupGridsByDirection(view,
                        ElementCurvesDC3DContainer.LineAndElementsCrossingLine.Item2
                            .Select(x => new ModelElement(x))
                            .ToList(),
                        false)
                    .Where(x => x.Count >= 2)
                    .ToList();

                // The first group whose size equals the maximum is kept. For example, crossing
                // three parallel grids and two perpendicular ones gives groups of 3 and 2, and the
                // group of 3 is kept; on a tie, the earlier group wins.
                var largestGroup = groupedElementsByDirection
                    .FirstOrDefault(x => x.Count.Equals(groupedElementsByDirection.Max(l => l.Count)));

                if (largestGroup != null)
                {
                    modelElements = largestGroup.Select(x => x.Item1).ToList();
                }
            }
            else
            {
                var groupedElementsByDirection = DimensionRefineryGrouping.GroupLocationCurveElementsByDirection(
                        ElementCurvesDC3DContainer.LineAndElementsCrossingLine.Item2
                            .Select(x => new ModelElement(x))
                            .ToList())
                    .Where(x => x.Count >= 2)
                    .ToList();

                // For non-grid elements, FirstOrDefault on an empty list returns null, and the
                // check below turns that into an empty result.
                modelElements = groupedElementsByDirection
                    .FirstOrDefault(x => x.Count.Equals(groupedElementsByDirection.Max(l => l.Count)));
            }

            if (modelElements == null || !modelElements.Any())
                return new List<DimElement>();

            var dimElements = new List<DimElement>();
            foreach (var modelElement in modelElements)
            {
                // Only vertical, straight walls with a location curve become DimElements, and
                // arc-based walls are skipped. Grids use their own curve, and elements of any
                // other type are dropped.
                if (modelElement.Element is Wall wall)
                {
                    if (wall.CrossSection == WallCrossSection.Vertical &&
                        wall.Location is LocationCurve locationCurve &&
                        locationCurve.Curve != null &&
                        !(locationCurve.Curve is Arc))
                    {
                        dimElements.Add(new DimElement(modelElement, locationCurve.Curve));
                    }
                }
                else if (modelElement.Element is Grid grid)
                {
                    dimElements.Add(new DimElement(modelElement, grid.Curve));
                }
            }

            return dimElements;
        }

        private static IList<DimensionRefinery> DimensionViewSectionByCategory(View view, Category category,
            List<ModelElement> elements, DimensionCategorySetting dimensionCategorySetting)
        {
            var categoryId = (BuiltInCategory)category.Id.GetElementIdInteger();

            // Section and elevation support is narrower than plan support. MEP runs are
            // dimensioned by length, columns by reference indexes, and doors, windows and casework
            // by their dedicated builders.
            switch (categoryId)
            {
                case BuiltInCategory.OST_CableTray:
                    return DimensionRefineryElevationMEP.CreateCableTrayDimensionRefineriesLengthInElevation(view,
                        elements, dimensionCategorySetting.DimensionOptions, dimensionCategorySetting.DimensionOffset);

                case BuiltInCategory.OST_PipeCurves:
                    return DimensionRefineryElevationMEP.CreatePipeDimensionRefineriesLengthInElevation(view,
                        elements, dimensionCategorySetting.DimensionOptions, dimensionCategorySetting.DimensionOffset);

                case BuiltInCategory.OST_DuctCurves:
                    return DimensionRefineryElevationMEP.CreateDuctDimensionRefineriesLengthInElevation(view,
                        elements, dimensionCategorySetting.DimensionOptions, dimensionCategorySetting.DimensionOffset);

                case BuiltInCategory.OST_Columns:
                case BuiltInCategory.OST_StructuralColumns:
                    return DimensionRefineryElevationStructural.CreateColumnElevationDimensionRefineries(view,
                        elements, dimensionCategorySetting.ReferencesSelectedIndexes,
                        dimensionCategorySetting.DimensionOffset);

                case BuiltInCategory.OST_Doors:
                case BuiltInCategory.OST_Windows:
                    return DimensionRefineryElevationArchitectural.CreateDoorAndWindowsDimensionRefineriesInElevation(
                        view, elements, dimensionCategorySetting.DimensionOffset);

                case BuiltInCategory.OST_Casework:
                    return DimensionRefineryElevationArchitectural.CreateCaseworkDimensionRefineries(view, elements);

                case BuiltInCategory.OST_ElectricalFixtures:
                case BuiltInCategory.OST_ElectricalEquipment:
                case BuiltInCategory.OST_Furniture:
                case BuiltInCategory.OST_GenericModel:
                case BuiltInCategory.OST_LightingFixtures:
                case BuiltInCategory.OST_MechanicalEquipment:
                case BuiltInCategory.OST_PlumbingFixtures:
                case BuiltInCategory.OST_SpecialityEquipment:
                    return DimensionRefineryElevationUtilities.CreateFamilyInstanceWithGroupingDimensionRefineries(
                        view, elements, dimensionCategorySetting.ReferencesSelectedIndexes,
                        dimensionCategorySetting.DimensionOffset, dimensionCategorySetting.GroupedDimensionOption,
                        dimensionCategorySetting.GroupedProximityDistance,
                        dimensionCategorySetting.GroupedDirectionToleranceDistance,
                        dimensionCategorySetting.CustomReferencePlaneNames);

                // Grids reuse the plan grid builder in sections and elevations, with the same
                // options and offset.
                case BuiltInCategory.OST_Grids:
                    return DimensionRefineryPlanArchitectural.CreateGridDimensionRefineries(view, elements,
                        dimensionCategorySetting.DimensionOptions, dimensionCategorySetting.DimensionOffset);

                case BuiltInCategory.OST_Levels:
                    return DimensionRefineryElevationArchitectural.CreateLevelDimensionRefineries(view, elements,
                        dimensionCategorySetting.DimensionOptions, dimensionCategorySetting.DimensionOffset);

                case BuiltInCategory.OST_Walls:
                {
                    // For walls in elevation, the first reference index is read as a
                    // WallLocationReference. An empty index list gives the enum's zero value.
                    var wallLocationReference =
                        (WallLocationReference)dimensionCategorySetting.ReferencesSelectedIndexes.FirstOrDefault();

                    // SectionHeightAndOpenings uses the wall section builder. Only the two curtain
                    // wall mullion options go on to the elevation builder, and any other choice is
                    // logged as unsupported and returns nothing.
                    if (wallLocationReference == WallLocationReference.SectionHeightAndOpenings)
                    {
                        return DimensionRefineryElevationArchitectural.CreateWallSectionDimensionRefineries(view,
                            elements, dimensionCategorySetting.DimensionOffset);
                    }

                    if (wallLocationReference != WallLocationReference.ElevationCenterMullion &&
                        wallLocationReference != WallLocationReference.ElevationMullionWidths)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = category.Id.ToString(),
                            ElementName = category.Name ?? "",
                            ElementAction = ElementAction.CategorySupported,
                            Status = Status.SuccessSeeNotes,
                            Notes = "Glyph does not support dimensioning regular walls in an elevation—only curtain walls."
                        });
                        return new List<DimensionRefinery>();
                    }

                    return DimensionRefineryElevationArchitectural.CreateWallElevationDimensionRefineries(view,
                        elements, wallLocationReference, dimensionCategorySetting.DimensionOffset);
                }

                // Categories not listed here log that they are unsupported in elevations and
                // sections, then return no refineries.
                default:
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = category.Id.ToString(),
                        ElementName = category.Name ?? "",
                        ElementAction = ElementAction.CategorySupported,
                        Status = Status.SuccessSeeNotes,
                        Notes = "Category is not supported on Elevations/Sections views."
                    });
                    break;
            }

            return new List<DimensionRefinery>();
        }
    }
}
