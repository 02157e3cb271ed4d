/*
 * Builds a wall-based legend for one category of wall-hosted families: the task settings and
 * selected element units are reduced to one family and its first type per distinct family, plus
 * the two phases named in the settings. Inside one transaction group, a temporary wall is built
 * beyond the bounding box of all walls, one instance of each type is placed along it, and the
 * opening edges are collected. A plan view, an elevation facing the wall and optional dimensions
 * follow. The elevation is then split into views that each cover a limited width. Each result view
 * is paired with the instances it shows. A second, separate path duplicates a legend view and lays
 * out legend components in rows.
 */
using RalveZo.Common.Extensions;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.LanguageConverter;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Commands.Views.Helpers;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Views;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using RalveZo.Glyph.Model.Commands;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Revit.Commands.Sheets;
using Family = Autodesk.Revit.DB.Family;
using ViewType = RalveZo.Glyph.Model.Enums.ViewType;

namespace RalveZo.Glyph.Revit.Commands.Views
{
    using Convert = System.Convert;

    /// <summary>
    /// Manual mode lets the command open, commit and roll back its own transactions and transaction
    /// groups, which each step below does step by step.
    /// </summary>
    [Autodesk.Revit.Attributes.TransactionAttribute(TransactionMode.Manual)]
    public class CreateLegendsByCategoryCommand : RalveZo.Glyph.Revit.Core.Commands.GlyphExternalCommand
    {
        /// <summary>
        /// Resolves the inputs for a legend run. It returns the (family, first symbol) pairs, the
        /// settings cast to LegendCreationSettings, and the created and demolished phases. It
        /// throws a GlyphException for empty input, no ids, settings of the wrong type, or no
        /// family that has a usable symbol. Phases that match nothing come back as null, and later
        /// steps then leave phase parameters unchanged.
        /// </summary>
        private (List<ValueTuple<Family, FamilySymbol>> familiesAndSymbol
            , LegendCreationSettings settings
            , Phase phaseCreated
            , Phase phaseDemo) SettingsPreprocessor(Document doc, IGlyphTaskSettings taskSettings, List<GlyphElementUnit> glyphElementUnits)
        {
            //First we need to retrieve the selection
            if (glyphElementUnits == null || !glyphElementUnits.Any())
            {
                // A null or empty list is logged with the SuccessSeeNotes status before throwing.
                // Execute rethrows any GlyphException with Status.Failed, so the caller sees
                // Failed with this message.
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.SuccessSeeNotes, Notes = "No instances of the category selected are present in the model."
                });

                throw new GlyphException(Status.SuccessSeeNotes, "No instances of the category selected are present in the model.");
            }

            // Flattens the InputUniqueIds of every unit into one list. Duplicate ids are kept here
            // and collapse later through the per-family check.
            var ids = glyphElementUnits.SelectMany(u => u.InputUniqueIds).ToList();

            if (!ids.Any())
            {
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.SuccessSeeNotes, Notes = "No levels were selected."
                });

                throw new GlyphException(Status.SuccessSeeNotes, "No levels were selected.");
            }

            // The type pattern both rejects a null or foreign settings object and binds
            // legendCreationSettings, which the phase lookup below needs.
            if (!(taskSettings is LegendCreationSettings legendCreationSettings))
            {
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = "No legend creation settings were chosen." });
                throw new GlyphException(Status.Failed, "No legend creation settings were chosen.");
            }

            // Ids that resolve to nothing or to a non-FamilyInstance are dropped by OfType. Only
            // instances whose Host is a Wall of a kind other than Curtain survive, so instances on
            // curtain walls or without a wall host are ignored without a log entry.
            var instances = ids
                .Select(id => doc.GetElement(id)).OfType<FamilyInstance>()
                .Where(f => {
                    // Anything that fails this test, including instances hosted by floors or
                    // ceilings, is excluded.
                    if (f.Host is Wall wall && wall.WallType.Kind != WallKind.Curtain) 
                        return true;
                    
                    return false;
                }).ToList();

            // Maps each instance to its type and then to its Family. One entry is produced per
            // instance, so a family appears once for every placed instance until the loop below
            // removes repeats.
            var families = instances
                .Select(el => el.GetTypeId())
                .Select(x => doc.GetElement(x) as FamilySymbol)
                .Where(fm => fm != null)
                .Select(fms => fms.Family)
                .ToList();

            // Pairs are added in the order the families first appear among the selected instances.
            // That order later becomes the left-to-right order of placement on the wall.
            var familiesAndSymbols = new List<(Family, FamilySymbol)>();
            // Tracks integer family ids already paired, so each family contributes exactly one
            // pair. For example, three instances of family A (types A1, A2) and one of family B
            // give two pairs: (A, first symbol of A) and (B, first symbol of B).
            var alreadyCollectedFamilies = new List<int>();
            foreach (var item in families)
            {
                if(!alreadyCollectedFamilies.Contains(item.Id.GetElementIdInteger()))
                {
                    // Uses the first id returned by GetFamilySymbolIds. This is not necessarily
                    // the type the selected instance uses.
                    var familySymbol = item.GetFamilySymbolIds().Select(x => doc.GetElement(x) as FamilySymbol).FirstOrDefault();
                    if(familySymbol != null)
                    {
                        // The id is recorded only when a symbol was found. A family without a
                        // resolvable symbol is therefore re-examined each time it reappears, and
                        // it is never paired.
                        alreadyCollectedFamilies.Add(item.Id.GetElementIdInteger());
                        familiesAndSymbols.Add((item, familySymbol));
                    }
                }
            }
            // Reached when every instance was filtered out or no family had a symbol. The log
            // status and the thrown status differ; Execute turns both into Failed.
            if (!familiesAndSymbols.Any())
            {
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.SuccessSeeNotes, Notes = "No family symbol are unique."
                });

                throw new GlyphException(Status.Failed, "No family symbol are unique.");
            }

            // Scans all phases and keeps the last one whose UniqueId equals the configured id. It
            // stays null when none matches.
            Phase phaseCreated = null;
            foreach (Phase phase in doc.Phases)
            {
                if (legendCreationSettings.PhaseCreatedUniqueId.Equals(phase.UniqueId))
                    phaseCreated = phase;
            }

            // Same lookup for the demolition phase, done in a separate pass over doc.Phases.
            Phase phaseDemo = null;
            foreach (Phase phase in doc.Phases)
            {
                if (legendCreationSettings.PhaseDemoUniqueId.Equals(phase.UniqueId))
                    phaseDemo = phase;
            }

            // The named tuple fields let Execute pass each part to CreateLegendElevationView by
            // name.
            return (familiesAndSymbols, legendCreationSettings, phaseCreated, phaseDemo);
        }

        /// <summary>
        /// Entry point. It runs preprocessing and then the elevation pipeline on the active
        /// document from RevitState. Each (instances, view) pair becomes one GlyphElementUnit whose
        /// input ids are the instances shown in that view and whose single output id is the view.
        /// Progress is reported at 0, 40, 80, 90 (only with dimensions) and finally 100.
        /// </summary>
        public override List<GlyphElementUnit> Execute(IGlyphTaskSettings taskSettings, List<GlyphElementUnit> selectedElementLists, Action<int> updateProgressBar)
        {
            try
            {
                // Any validation failure throws here, before any transaction is opened, so an
                // invalid selection leaves the model untouched.
                var settingsResult = SettingsPreprocessor(RevitState.Document, taskSettings, selectedElementLists);

                // Every model change happens inside this call. If it throws, its transaction group
                // is rolled back before the exception reaches the catch blocks below.
                var elementAndView = CreateLegendElevationView(RevitState.Document, settingsResult.settings, settingsResult.familiesAndSymbol, settingsResult.phaseCreated, settingsResult.phaseDemo, updateProgressBar);
                // The cast to Element reads the view's UniqueId. A null view in a pair would throw
                // here and be logged by the general catch.
                var result = elementAndView.Select(e => new GlyphElementUnit
                {
                    InputUniqueIds = e.Item1.Select(x => x.UniqueId).ToList(),
                    OutputUniqueIds = new List<string>
                                 {
                                     (e.Item2 as Element).UniqueId
                                 }
                }).ToList();
                updateProgressBar(100);

                return result;
            }
            catch (GlyphException gl)
            {
                // Replaces the original status with Failed and keeps only the message, so the
                // inner exception and any SuccessSeeNotes status are not passed on.
                throw new GlyphException(Status.Failed, gl.Message);
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are logged with their full text, including the stack
                // trace, before being rethrown.
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = ex.ToString() });
                throw ex;
            }
        }

        /// <summary>
        /// Duplicates a legend view that keeps one legend component, then fills it with components
        /// for at most the first 15 families. Exceptions inside are logged and swallowed, and the
        /// group is still assimilated, so partial work stays. The return value is null when
        /// duplication itself failed.
        /// </summary>
        private View CreateLegendExecute(View legend, LegendCreationSettings settings, List<Family> families)
        {
            View elevationView = null;
            // Groups the duplicate, the deletes and the placement transactions so they merge into
            // one undo entry when assimilated.
            using (var tg = new TransactionGroup(legend.Document))
            {
                tg.Start("Create Legends Views By Category");
                try
                {
                    (View newView, Element firstLegendComponent) = DuplicateExistingLegendView(legend);
                    // Stored before placement so the new view is still returned if placing
                    // components throws.
                    elevationView = newView;
                    
                    // The 15-family cap bounds how many components are laid out in one view.
                    var legendComponents = PlaceNewLegendComponent(elevationView, firstLegendComponent, families.Take(15).ToList(), settings.Offset,  maxLegendWidth: 40);
                }
                catch (Exception ex)
                {
                    GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = ex.ToString() });
                }

                // Assimilate runs on both success and failure paths.
                tg.Assimilate();
            }

            return elevationView;
        }

        /// <summary>
        /// Duplicates the legend with its detailing so its legend components are copied. The first
        /// component found in the copy is kept as the template, and the rest are deleted. Throws a
        /// GlyphException when duplication fails or the copy contains no legend component.
        /// </summary>
        private (View newNewView, Element firstLegendComponent) DuplicateExistingLegendView(View legend)
        {
            View newLegendView = null;
            // SetFailureHandling wraps the new transaction before use, and this pattern is
            // repeated for each transaction in the file.
            using (var t = TransactionUtilities.SetFailureHandling(new Transaction(legend.Document)))
            {
                try
                {
                    t.Start("Duplicate Legend View");
                    // Duplicate returns an ElementId, so the view is fetched back and cast. A
                    // failed cast produces the null checked next.
                    newLegendView = legend.Document.GetElement(legend.Duplicate(ViewDuplicateOption.WithDetailing)) as View;
                    if (newLegendView == null)
                    {
                        GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = "Failed to duplicate existing legend view" });
                        throw new GlyphException(Status.Failed, "Failed to duplicate existing legend view");
                    }
                    t.Commit();
                }
                catch (GlyphException ex)
                {
                    // A GlyphException is rethrown as is after rollback. Other exceptions below
                    // are wrapped with a generic message.
                    if (t.HasStarted()) { t.RollBack(); }
                    throw ex;
                }
                catch (Exception ex)
                {
                    if (t.HasStarted()) { t.RollBack(); }
                    throw new GlyphException("Unexpected failure creating Plans:", ex);
                }
            }

            // Collected after the commit, so the duplicate's copied components are visible to the
            // collector.
            var allLegendComponents = CollectLegendComponentsFromView(newLegendView);
            // A source legend with no legend components cannot serve as a template, so the run
            // stops here.
            if (!allLegendComponents.Any())
            {
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = "Failed to get legend component on newly created legend view" });
                throw new GlyphException(Status.Failed, "Failed to get legend component on newly created legend view");
            }

            // Deletion only runs when there is more than one component, which avoids an empty
            // transaction.
            if (allLegendComponents.Count > 1)
            {
                using (var t = TransactionUtilities.SetFailureHandling(new Transaction(legend.Document)))
                {
                    try
                    {
                        t.Start("Erase other legend components");
                        // Skip(1) keeps the first element in collector order; that element is the
                        // one returned as the template.
                        foreach (var item in allLegendComponents.Skip(1))
                        {
                            newLegendView.Document.Delete(item.Id);
                        }
                        t.Commit();
                    }
                    catch (Exception ex)
                    {
                        if (t.HasStarted()) { t.RollBack(); }
                        throw new GlyphException("Unexpected failure creating Plans:", ex);
                    }
                }
            }
            return (newLegendView, allLegendComponents.FirstOrDefault());
        }

        /// <summary>
        /// Lays out one legend component per family in rows. Each component is copied from the
        /// previous one, switched to the family's first symbol, and moved so its bounding box sits
        /// at the row's running X position. A row wraps once a component's right edge passes 40.
        /// Rows step downward by the tallest height in the row plus twice the offset. The template
        /// is then deleted, and a detail line is drawn under each row. It returns the components
        /// placed.
        /// </summary>
        private List<Element> PlaceNewLegendComponent(View legend, Element firstLegendComponent,  List<Family> families, double offset, double maxLegendWidth)
        {
            var doc = legend.Document;
            // Fixed right-edge limit for a row. With 12-wide components and offset 2, right edges
            // land at 12, 26, 40 and 54. Only the fourth passes 40, so the next component starts a
            // new row.
            var currentOffset = 40;
            var placedLegendComponents = new List<Element>();
            using (var t = TransactionUtilities.SetFailureHandling(new Transaction(legend.Document)))
            {
                try
                {
                    var placementPoint = new XYZ(0, 0, 0);
                    // Holds the right edge of the last component in the current row. Zero marks
                    // "next component starts a row", which chooses between the two positioning
                    // branches below.
                    var tempOffset = 0.0;
                    // Each copy is taken from the one placed before it, starting from the template
                    // left in the view.
                    var previousLegendComponent = firstLegendComponent;
                    var prevStackHeight = 0.0;
                    // Cumulative Y of the current row's base. It is zero for the first row and
                    // more negative for each later row.
                    var rightMostValue = 0.0;
                    var legendNumber = 1;
                    var legendOffsetHeights = new List<double>() { };
                    var legendMaxX = new List<double>();
                    // Seeded with the first row's base Y. Each wrap adds one more base, so this
                    // list has one entry per row.
                    legendOffsetHeights.Add(0);
                    foreach(var family in families)
                    {
                        // Families with no symbols are skipped without copying, and no transaction
                        // is started for them.
                        var familySymbols = family.GetFamilySymbolIds().Select(x => doc.GetElement(x) as FamilySymbol).ToList();
                        if(familySymbols.Any())
                        {
                            t.Start("Duplicate Legend Components");
                            // CopyElement takes a translation vector. The copy is shifted from the
                            // previous component by the placement point plus the offset along X,
                            // and then moved to its final position below.
                            var result = doc.GetElement(ElementTransformUtils.CopyElement(doc, previousLegendComponent.Id, placementPoint.MovePointByVectorAndDistance(XYZ.BasisX, offset)).FirstOrDefault());
                            
                            // Only copies that are legend components are configured. Otherwise the
                            // copy is neither recorded nor used as the next source.
                            if (result != null && result.Category.Id.GetElementIdInteger() == (int)BuiltInCategory.OST_LegendComponents)
                            {
                                // Points the copied component at the family's first symbol so the
                                // legend shows that type.
                                result.get_Parameter(BuiltInParameter.LEGEND_COMPONENT).Set(familySymbols.FirstOrDefault().Id);
                                result.get_Parameter(BuiltInParameter.LEGEND_COMPONENT_VIEW).Set(-7);
                                t.Commit();
                                // First component of a row: its bounding box minimum is moved to
                                // the origin. On rows after the first, it is then moved down to
                                // the row base held in rightMostValue.
                                if(tempOffset.Equals(0.0))
                                {
                                    var boundingBox = result.get_BoundingBox(legend);
                                    t.Start("Move Element");
                                    ElementTransformUtils.MoveElement(doc, result.Id, new XYZ(-boundingBox.Min.X, -boundingBox.Min.Y, -boundingBox.Min.Z));
                                    t.Commit();
                                    if(legendNumber != 1)
                                    {
                                            t.Start("Move Element");
                                            ElementTransformUtils.MoveElement(doc, result.Id, new XYZ(0, rightMostValue, 0));
                                            t.Commit();
                                    }
                                }
                                
                                // The bounding box is read again after the moves so the height
                                // reflects the final position. prevStackHeight keeps the tallest
                                // component in the current row.
                                var updatedBb = result.get_BoundingBox(legend);
                                prevStackHeight = updatedBb.Max.Y - updatedBb.Min.Y > prevStackHeight ? updatedBb.Max.Y - updatedBb.Min.Y : prevStackHeight;
                                // Later components in a row are first normalised to the origin and
                                // then moved so their left edge sits one offset to the right of
                                // the previous right edge, at the row's base Y.
                                if (!tempOffset.Equals(0))
                                {
                                    t.Start("Move to 0 values");
                                    ElementTransformUtils.MoveElement(doc, result.Id, new XYZ(-updatedBb.Min.X, -updatedBb.Min.Y, -updatedBb.Min.Z));
                                    t.Commit();
                                    t.Start("Move Legend Components");
                                    ElementTransformUtils.MoveElement(doc, result.Id, new XYZ(placementPoint.X + offset, placementPoint.Y, 0));
                                    t.Commit();
                                }
                                var updatedBox = result.get_BoundingBox(legend);
                                // The new right edge becomes the row's running width and the input
                                // for the wrap test.
                                tempOffset = updatedBox.Max.X;
                                if(tempOffset > currentOffset)
                                {
                                    // Wrapping lowers the base by the tallest height plus twice
                                    // the offset. For example, height 3 and offset 2 move the base
                                    // from 0 to -7, and the next component starts at X 0 on that
                                    // base.
                                    rightMostValue = -(prevStackHeight + (offset * 2)) + rightMostValue;
                                    placementPoint = new XYZ(0, rightMostValue, 0);
                                    prevStackHeight = 0;
                                    // Records the finished row's right edge; it sets the length of
                                    // that row's ground line.
                                    legendMaxX.Add(tempOffset);
                                    tempOffset = 0;
                                    legendOffsetHeights.Add(rightMostValue);
                                    legendNumber = legendNumber + 1;
                                }
                                else
                                {
                                    // Without a wrap, the next component is placed relative to
                                    // this one's right edge on the same row.
                                    placementPoint = new XYZ(updatedBox.Max.X, placementPoint.Y, 0);
                                }
                                previousLegendComponent = result;
                                placedLegendComponents.Add(result);
                            }
                        }
                    }

                    // The template is deleted only after all copies exist, because the first copy
                    // is made from it.
                    t.Start("Erase First Legend Component");
                    doc.Delete(firstLegendComponent.Id);
                    t.Commit();

                    // Nothing was placed, so no ground lines are drawn.
                    if (!placedLegendComponents.Any()) { return placedLegendComponents; }
                    
                    var lastLegendComponent = placedLegendComponents.LastOrDefault();
                    var lastBB = lastLegendComponent.get_BoundingBox(legend);
                    // Adds the last row's right edge. legendMaxX gains one entry per wrap plus
                    // this one, and legendOffsetHeights starts with one and gains one per wrap, so
                    // the counts match whenever anything was placed.
                    legendMaxX.Add(lastBB.Max.X);

                    
                    if(!legendMaxX.Count.Equals(legendOffsetHeights.Count)) { return placedLegendComponents; }
                    t.Start("Create ground line");
                    var index = 0;
                    // Draws one detail line per row, from X 0 at that row's base Y to the row's
                    // recorded right edge, in the legend view.
                    foreach(var height in legendOffsetHeights)
                    {
                        var line = new XYZ(0, height, 0);
                        var endPoint = line.MovePointByVectorAndDistance(XYZ.BasisX, legendMaxX[index]);
                        doc.Create.NewDetailCurve(legend,  Line.CreateBound(line, endPoint));
                        index = index + 1;
                    }

                    t.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure rolls back the open transaction and is wrapped in a
                    // GlyphException. Earlier committed steps stay unless an enclosing group is
                    // rolled back.
                    if (t.HasStarted()) { t.RollBack(); }
                    throw new GlyphException("Unexpected failure placing legend component:", ex);
                }
            }
            return placedLegendComponents;
        }

        /// <summary>
        /// Runs the elevation pipeline inside one transaction group. The steps are: start point,
        /// wall and instances, plan view, elevation, optional dimensions, then splitting into views
        /// of at most 40 units width. If any step throws, the failure is logged, the group is
        /// rolled back so the wall, instances and views are all undone, and the exception is
        /// rethrown.
        /// </summary>
        private List<(List<Element>, View)> CreateLegendElevationView(Document doc,  LegendCreationSettings settings, List<(Family, FamilySymbol)> familiesAndSymbol, Phase phaseCreated, Phase phaseDemo, Action<int> updateProgressBar)
        {
            var viewsAndPrompt = new List<(List<Element>, View)>();
            updateProgressBar(0);
            using (var tg = new TransactionGroup(doc))
            {
                tg.Start("Create Legends Views By Category");
                try
                {
                    // The start point lies outside the bounding box of all existing walls, so the
                    // temporary wall and its openings do not meet the model's walls.
                    var startPoint = FiguredOutStartingWallStartingPoint(doc);
                    var wallAndFamilies = CreateWallAndPlaceFamilies(doc, startPoint, familiesAndSymbol, phaseCreated, phaseDemo, settings.Offset);
                    var wall = wallAndFamilies.Wall;
                    var listOfFamiliesAndRelatedEdges = wallAndFamilies.ElementsAndEdges;
                    // A null wall here means the wall step returned without throwing but produced
                    // nothing, and there is no host for views.
                    if (wall == null) throw new GlyphException("Failure creating wall for legend creation:");

                    // Existing view names are collected once. The plan and elevation names use
                    // different prefixes, so they do not clash with each other even though the
                    // list is not updated in between.
                    var allViewNames = ElementCollector.CollectAllViewsInDocument(doc).Select(x => x.Name).ToList();
                    // Refines the new wall into the level, profile curves and direction that the
                    // crop helpers below read.
                    var crop = new ElementRefined(doc, wall);
                    // The name is built from the first pair's category in upper case.
                    // GetUniqueViewName reports through its out flag when characters were removed,
                    // and that case is logged with the new name.
                    var uniqueName = ViewUtil.GetUniqueViewName($"LEGEND - PLAN VIEW - {familiesAndSymbol.FirstOrDefault().Item2.Category.Name.ToUpper()}", allViewNames, out bool wasViewNameChanged);
                    if (wasViewNameChanged) GlyphLogger.Log(new TaskLog { ElementName = uniqueName, ElementAction = ElementAction.CreatePlanView, Status = Status.SuccessSeeNotes, Notes = $"View name contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{uniqueName}'" });

                    // Crop offsets are given in left, right, up, down order and are all 6 here.
                    var planView = CreatePlanViewByElement(doc, crop, uniqueName, GetViewTypeIdByType(doc, ViewType.Plan), phaseCreated, ( 6.0, 6.0, 6.0, 6.0));
                    updateProgressBar(40);

                    //Create Elevations
                    var elevationName = ViewUtil.GetUniqueViewName($"LEGEND - ELEVATION - {familiesAndSymbol.FirstOrDefault().Item2.Category.Name.ToUpper()}", allViewNames, out bool wasElevationNameChanged);
                    if (wasElevationNameChanged) GlyphLogger.Log(new TaskLog { ElementName = elevationName, ElementAction = ElementAction.CreateElevationView, Status = Status.SuccessSeeNotes, Notes = $"View name contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{elevationName}'" });
                    // The template id comes from the settings. A missing element or a non-View
                    // gives null, and then no template is applied.
                    var elevationTemplate = doc.GetElement(settings.ViewTemplate) as View;

                    // The plan view is required because the elevation marker creates its view
                    // relative to that plan.
                    var elevationView = CreateElevationBasedOnWall(doc, wall, planView, crop, elevationName, phaseCreated, elevationTemplate);
                    updateProgressBar(80);

                    if (settings.CreateLegendDimensions)
                    {
                        // The returned list is not read here; dimensions are created in the
                        // elevation view as a side effect before it is split and duplicated.
                        var dimensions = CreateLegendDimensions(elevationView, listOfFamiliesAndRelatedEdges, settings.DimensionTypeUniqueId, settings.DimensionOffset, settings.OverrideDimension, settings.OverrideDimensionText);
                        updateProgressBar(90);
                    }
                    // Runs after dimensions so that duplicated elevations, made with detailing,
                    // carry the dimensions too.
                    var separatedElevations = ChangeGraphicsOfElevation(elevationView, listOfFamiliesAndRelatedEdges, 40);
                    viewsAndPrompt.AddRange(separatedElevations);
                }
                catch (Exception ex)
                {
                    GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = ex.ToString() });
                    // Rolling back the whole group discards every transaction committed by the
                    // steps above.
                    if (tg.HasStarted()) { tg.RollBack(); }
                    throw;
                }
                tg.Assimilate();
            }
            return viewsAndPrompt;
        }

        /// <summary>
        /// Computes where to start the temporary wall. An isometric 3D view is created only so the
        /// wall helper can measure the bounding box around all walls, and the view is deleted
        /// again. No Commit is called in this transaction; only the bounding box read while it is
        /// open is kept.
        /// </summary>
        private XYZ FiguredOutStartingWallStartingPoint(Document doc)
        {
            BoundingBoxXYZ weOwnTheSkyBb = null;
            using (Transaction t = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
            {
                try
                {
                    t.Start("Create 3D View");
                    // Uses the view family type whose name matches the localized 3D view name. If
                    // none is found, creation fails and is caught below.
                    var threeD = View3D.CreateIsometric(doc, GetViewTypeIdByType(doc, ViewType.ThreeD));
                    if (threeD == null)
                        throw new GlyphException("Unable to create 3d view for legend creation.");
                    weOwnTheSkyBb = WallUtil.GetBoundingBoxAroundAllWalls(doc, threeD);
                    if (weOwnTheSkyBb == null)
                        throw new GlyphException("Unable to bounding box around all walls.");
                   
                    //Delete 3d view
                    doc.Delete(threeD.Id);
                }
                catch (GlyphException glyEx)
                {
                    if (t.HasStarted()) { t.RollBack(); }
                    // Known failures are rethrown unchanged; others are wrapped.
                    throw glyEx;
                }
                catch (Exception ex)
                {
                    if (t.HasStarted()) { t.RollBack(); }
                    throw new GlyphException("Unexpected failure creating 3d view:", ex);
                }
            }
            // Covers the path where the transaction block finished without setting the box.
            if (weOwnTheSkyBb is null) 
                throw new GlyphException("Unable to create boundingBox for legend creation.");
            // Moves the minimum corner of the wall box 250 along the (-1,-1,0) direction, beyond
            // the box in both negative X and negative Y.
            return weOwnTheSkyBb.Min.MovePointByVectorAndDistance(new XYZ(-1, -1, 0), 250);
        }

        /// <summary>
        /// Creates a straight wall and hosts one instance of each symbol in it, left to right. For
        /// every instance it finds the new vertical jamb edges and top or sill horizontal edges cut
        /// into the wall's -Y face, and it spaces instances so the jambs are one offset apart. It
        /// then matches those edges to the final wall geometry. It returns the wall and, per
        /// instance, its vertical edges, horizontal edges and one reference edge for dimensioning.
        /// </summary>
        private (Wall Wall, List<(FamilyInstance FamilyInstance, List<Edge> VerticalEdges, List<Edge> HorizontalEdges, Edge FirstEdge)> ElementsAndEdges) CreateWallAndPlaceFamilies(Document doc, XYZ startPoint, List<(Family, FamilySymbol)> familiesAndSymbol, Phase phaseCreated, Phase phaseDemo, double offset)
        {
            Wall wall = null;
            

            // The wall length must cover every instance plus the gaps. For example, two symbols of
            // width 3 and 4 with offset 2 give 7 + 2 × (2 + 15) + 40 = 81.
            var totalWidthOfCategories = familiesAndSymbol.Select(f => GetWidthOfFamilySymbol(f.Item2)).Sum() + familiesAndSymbol.Count * (offset + 15) + 40;
            var wallLine = Line.CreateBound(startPoint, startPoint.MovePointByVectorAndDistance(new XYZ(1, 0, 0), totalWidthOfCategories));
            FilteredElementCollector levelCol = new FilteredElementCollector(doc);
            ElementCategoryFilter levelFilter = new ElementCategoryFilter(BuiltInCategory.OST_Levels);

            var levels = levelCol.WherePasses(levelFilter).ToElements().Select(x => x as Level).Where(l => l != null).ToList();

            if (!levels.Any())
            {
                throw new GlyphException("At least 1 level needs to be created to create legends");
            }

            // Prefers the first level whose upper-cased name contains "LEVEL 1" or " 1", and
            // otherwise falls back to the first level collected.
            var levelToUse = levels.FirstOrDefault(l => l.Name.ToUpper().Contains("LEVEL 1") || l.Name.ToUpper().Contains(" 1"));
            levelToUse = levelToUse ?? levels.FirstOrDefault();

            // Per placed instance, this holds the rounded X of its two jamb edges and the start
            // points of its face horizontal edges. It is the intermediate form matched against
            // final geometry after the transaction.
            var familyAndItsEdges = new List<(FamilyInstance FamilyInstance, List<double> VerticalStartPoints, List<XYZ> convertedHorizontals)>();
            Autodesk.Revit.DB.Plane plane = null;

            double wallWidth = 0.0;
            // Wall height is also used to exclude the wall's own top edges when looking for
            // opening edges.
            var wallHeight = 20.0;

            using (Transaction t = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
            {
                try
                {
                    t.Start("Create Wall and category family types");

                    // Created with the non-structural flag and then set to height 20. The model's
                    // default wall type is used, which may be a curtain type.
                    wall = Wall.Create(doc, wallLine, levelToUse.Id, false);
                    wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(wallHeight);
                    if (wall == null)
                    {
                        throw new GlyphException("Failure creating wall for legend creation:");
                    }
                    t.Commit();
                    // A curtain wall type is replaced so the families can cut openings. A type
                    // whose name contains GENERIC is preferred, and otherwise any non-curtain type
                    // is used. If neither exists, the type stays.
                    if (wall.WallType.Kind == WallKind.Curtain)
                    {
                        t.Start("Change Wall Type");
                        var walls = new FilteredElementCollector(doc).OfClass(typeof(WallType)).ToElements().Cast<WallType>().ToList();
                        var wallType = walls.FirstOrDefault(x => x.Name.ToUpper().Contains("GENERIC")) ?? walls.FirstOrDefault(x => x.Kind != WallKind.Curtain);
                        if (wallType != null) wall.ChangeTypeId(wallType.Id);
                        t.Commit();
                    }
                    // Phases on the wall are only set when the parameter is writable and the phase
                    // was found, so they match the phases of the views created later.
                    t.Start("Change phases");
                    var phaseParameterCreated = wall.get_Parameter(BuiltInParameter.PHASE_CREATED);
                    if (!phaseParameterCreated.IsReadOnly)
                    {
                        if (phaseCreated != null) { phaseParameterCreated.Set(phaseCreated.Id); }
                    }

                    var phaseParameterDemo = wall.get_Parameter(BuiltInParameter.PHASE_DEMOLISHED);
                    if (!phaseParameterDemo.IsReadOnly)
                    {
                        if (phaseDemo != null) { phaseParameterDemo.Set(phaseDemo.Id); }
                    }

                    t.Commit();

                    if (!(wall.Location is LocationCurve wallLocation && wallLocation.Curve != null)) throw new GlyphException("Failure creating wall for legend creation:");
                    var wallCurve = wallLocation.Curve;

                    // Wall width sets where the face plane lies and separates front edges from
                    // rear edges.
                    wallWidth = wall.Width;
                    // The start point takes the Z of the wall curve so insertion points and the
                    // plane sit at the wall's base height.
                    startPoint = new XYZ(startPoint.X, startPoint.Y, wallCurve.GetEndPoint(0).Z);
                    var firstCatWidth = GetWidthOfFamilySymbol(familiesAndSymbol.FirstOrDefault().Item2);
                    // First insertion point: half the first symbol's width plus 1 along X from the
                    // wall start, so the first opening is clear of the wall end.
                    var xOffsetPoint = startPoint.MovePointByVectorAndDistance(XYZ.BasisX, firstCatWidth / 2 + 1);
                    // A point half the wall width toward -Y from the wall line. The elevation
                    // marker is also placed on the -Y side, so the plane built here is the face
                    // the elevation looks at.
                    var wallCenterLinePoint = startPoint.MovePointByVectorAndDistance(-XYZ.BasisY, wallWidth / 2);
                    // A vertical plane spanned by X and Z through that point. Edges are classified
                    // by their distance to it.
                    plane = Autodesk.Revit.DB.Plane.CreateByThreePoints(wallCenterLinePoint, wallCenterLinePoint.MovePointByVectorAndDistance(XYZ.BasisX, 1), wallCenterLinePoint.MovePointByVectorAndDistance(XYZ.BasisZ, 1));
                    if (plane == null)
                    {
                        throw new GlyphException("Failure creating wall for legend creation:");
                    }
                    // Edges of the bare wall, read before any instance is placed. Their X values
                    // form the baseline that lets later reads pick out only edges new to each
                    // opening.
                    wall.GetWallEdges(out List<Edge> horizontalEdges, out List<Edge> verticalEdges);
                    var frontFacingVerticalEdges = verticalEdges.Where(x =>
                    {
                        var edgeEndPoint = x.AsCurve().GetEndPoint(0);
                        // Edges closer to the plane than half the width lie on the -Y half of the
                        // wall. Their rounded X values are recorded so they are never taken as
                        // opening edges.
                        var edgeIsOnLeftSide = DimensionRefineryHelper.DistanceBetweenPlaneAndPoint(plane, edgeEndPoint) < wallWidth / 2;
                        return edgeIsOnLeftSide;
                    }).ToList();

                    var frontFacingHorizontalEdges = horizontalEdges.Where(x =>
                    {
                        var edgeEndPoint = x.AsCurve().GetEndPoint(0);
                        var edgeIsOnLeftSide = DimensionRefineryHelper.DistanceBetweenPlaneAndPoint(plane, edgeEndPoint) < wallWidth / 2;
                        return edgeIsOnLeftSide;
                    }).ToList();
                    var edgeVerticalXValueTrackers = new List<double>();
                    // X values are rounded to 2 decimals so tiny geometric differences between
                    // reads compare equal.
                    edgeVerticalXValueTrackers.AddRange(frontFacingVerticalEdges.Select(x => Math.Round(x.AsCurve().GetEndPoint(0).X, 2)).ToList());
                    var edgeHorizontalXValueTrackers = new List<double>();
                    edgeHorizontalXValueTrackers.AddRange(frontFacingHorizontalEdges.Select(x => Math.Round(x.AsCurve().GetEndPoint(0).X, 2)).ToList());
                    XYZ maxXPoint = null;
                    // For windows only, the insertion point is raised to Z 3. Doors and other
                    // categories are inserted at the wall base Z.
                    if (familiesAndSymbol.FirstOrDefault().Item2.Category.Id.GetElementIdInteger() == (int)BuiltInCategory.OST_Windows)
                    {
                        xOffsetPoint = new XYZ(xOffsetPoint.X, xOffsetPoint.Y, 3);
                    }

                    foreach (var item in familiesAndSymbol)
                    {
                        // Each family gets its own transaction so its instance and phases are
                        // committed before the wall edges are read again.
                        t.Start("Create family types");
                        var symbol = item.Item2;
                        // A symbol must be active before an instance of it can be created, which
                        // Revit requires for placement.
                        if (!symbol.IsActive)
                        {
                            symbol.Activate();
                        }

                        var familyInstance = doc.Create.NewFamilyInstance(xOffsetPoint, symbol, wall, doc.GetElement(wall.LevelId) as Level, StructuralType.NonStructural);

                        // A failed placement still commits the empty transaction and moves on. The
                        // insertion point does not advance, so the next family reuses it.
                        if (familyInstance == null)
                        {
                            t.Commit();
                            continue;
                        }

                        var phaseParameter = familyInstance.get_Parameter(BuiltInParameter.PHASE_CREATED);
                        if (!phaseParameter.IsReadOnly)
                        {
                            if (phaseCreated != null) { phaseParameter.Set(phaseCreated.Id); }
                        }

                        var phaseParameterFamilyDemo = familyInstance.get_Parameter(BuiltInParameter.PHASE_DEMOLISHED);
                        if (!phaseParameterFamilyDemo.IsReadOnly)
                        {
                            if (phaseDemo != null) { phaseParameterFamilyDemo.Set(phaseDemo.Id); }
                        }

                        t.Commit();

                        // The wall edges are read again after the commit, since the instance's
                        // opening changes the wall geometry.
                        wall.GetWallEdges(out List<Edge> horizontalEdgesFamily, out List<Edge> verticalEdgesFamily);
                        if (!verticalEdgesFamily.Any() || !horizontalEdgesFamily.Any()) continue;

                        // Keeps vertical edges lying on the face plane whose rounded X has not
                        // been seen before, which are the new opening's jambs. The tracker is
                        // updated during this filter, so these X values stay recorded even if the
                        // count check below rejects the instance.
                        var edgesAtTheLeft = verticalEdgesFamily.Where(x =>
                        {
                            var edgeEndPoint = x.AsCurve().GetEndPoint(0);
                            var edgeIsOnLeftSide = DimensionRefineryHelper.DistanceBetweenPlaneAndPoint(plane, edgeEndPoint).AlmostEquals(0);
                            var xValue = Math.Round(edgeEndPoint.X, 2);
                            if (edgeIsOnLeftSide && !edgeVerticalXValueTrackers.Contains(xValue))
                            {
                                edgeVerticalXValueTrackers.Add(xValue);
                                return true;
                            }
                            return false;
                        }).ToList();

                        // An opening is expected to add exactly two jambs on the face. Any other
                        // count skips the instance without advancing the insertion point.
                        if (edgesAtTheLeft.Count != 2) continue;

                        // From the second instance on, the gap to the previous right jamb is
                        // forced to exactly offset. With the previous jamb at X 10, offset 2 and
                        // this left jamb at 14, the instance moves by 10 + 2 − 14 = −2.
                        if (maxXPoint != null)
                        {
                            var minXValuePoint = edgesAtTheLeft.Select(x => x.AsCurve().GetEndPoint(0).X).Min();
                            var minKnowPoint = new XYZ(minXValuePoint, xOffsetPoint.Y, 0);
                            // Both points share Y and Z 0, so the distance is the X gap. It is
                            // compared with exact equality.
                            if (!minKnowPoint.DistanceTo(maxXPoint).Equals(offset))
                            {
                                var movement = maxXPoint.X + offset - minKnowPoint.X;
                                t.Start("Offset Family Instance");
                                ElementTransformUtils.MoveElement(doc, familyInstance.Id, new XYZ(movement, 0, 0));
                                t.Commit();
                            }
                            // Edges are read again after a possible move. The pre-move X values
                            // are already in the tracker, so the moved jambs show up as new
                            // values.
                            wall.GetWallEdges(out var horizontalEdgesFamilyRetrieval, out var verticalEdgesFamilyRetrieval);
                            edgesAtTheLeft = verticalEdgesFamilyRetrieval.Where(x =>
                            {
                                var edgeEndPoint = x.AsCurve().GetEndPoint(0);
                                var edgeIsOnLeftSide = DimensionRefineryHelper.DistanceBetweenPlaneAndPoint(plane, edgeEndPoint).AlmostEquals(0);
                                var xValue = Math.Round(edgeEndPoint.X, 2);
                                if (edgeIsOnLeftSide && !edgeVerticalXValueTrackers.Contains(xValue))
                                {
                                    return true;
                                }
                                return false;
                            }).ToList();
                            // The horizontal edges from this read replace the earlier list so the
                            // face filter below sees post-move geometry.
                            horizontalEdgesFamily = horizontalEdgesFamilyRetrieval.ToList();
                            edgeVerticalXValueTrackers.AddRange(edgesAtTheLeft.Select(x => Math.Round(x.AsCurve().GetEndPoint(0).X, 2)));
                        }

                        // Keeps face edges whose rounded X has not been used by earlier instances.
                        // Edges whose Z rounds to the wall height (20) or to the level's elevation
                        // are excluded, which removes the wall's own top and bottom.
                        var frontEdges = horizontalEdgesFamily.Where(x =>
                        {
                            var edgeEndPoint = x.AsCurve().GetEndPoint(0);
                            var edgeIsOnFrontSide = DimensionRefineryHelper.DistanceBetweenPlaneAndPoint(plane, edgeEndPoint).AlmostEquals(0);
                            var xValue = Math.Round(edgeEndPoint.X, 2);
                            // Convert.ToInt32 rounds to the nearest whole number, with ties going
                            // to the even number, so an edge at Z 19.7 counts as the wall top and
                            // is excluded.
                            double zValue = Convert.ToInt32(edgeEndPoint.Z);
                            if (edgeIsOnFrontSide && !edgeHorizontalXValueTrackers.Contains(xValue))
                            {
                                if (zValue.Equals(wallHeight) || zValue.Equals(levelToUse.ProjectElevation))
                                    return false;
                                return true;
                            }
                            return false;
                        }).ToList();

                        if (!frontEdges.Any()) continue;

                        // For doors only the highest front horizontal edge, the head, is kept.
                        if (familyInstance.Category.Id.GetElementIdInteger() == (int) BuiltInCategory.OST_Doors)
                        {
                            var zMaxValue = frontEdges.Select(x => x.AsCurve().GetEndPoint(0).Z).Max();
                            var highestEdge = frontEdges.FirstOrDefault(x => x.AsCurve().GetEndPoint(0).Z.Equals(zMaxValue));
                            frontEdges = new List<Edge>() { highestEdge };
                        }

                        // Instances with no usable horizontal edge or more than two are skipped.
                        if(frontEdges.Count.Equals(0) || frontEdges.Count > 2) continue;
                        edgeHorizontalXValueTrackers.AddRange(frontEdges.Select(e => Math.Round(e.AsCurve().GetEndPoint(0).X, 2)));
                        familyAndItsEdges.Add(
                            (FamilyInstance: familyInstance,
                                VerticalStartPoints: edgesAtTheLeft.Select(x => Math.Round(x.AsCurve().GetEndPoint(0).X, 2)).ToList(),
                                convertedHorizontals: frontEdges.Select(e => e.AsCurve().GetEndPoint(0)).ToList())
                        );

                        // The next insertion point is the right jamb plus offset plus 15, on the
                        // same Y and Z. maxXPoint keeps the right jamb for the next gap
                        // correction.
                        var endPointWithMaxX = new XYZ(edgesAtTheLeft.Select(x => x.AsCurve().GetEndPoint(0).X).Max(), xOffsetPoint.Y, xOffsetPoint.Z);
                        xOffsetPoint = endPointWithMaxX.MovePointByVectorAndDistance(XYZ.BasisX, offset + 15);
                        maxXPoint = new XYZ(edgesAtTheLeft.Select(x => x.AsCurve().GetEndPoint(0).X).Max(), xOffsetPoint.Y, 0.0);
                    }
                }
                catch (GlyphException glyEx)
                {
                    if (t.HasStarted()) { t.RollBack(); }
                    throw glyEx;
                }
                catch (Exception ex)
                {
                    if (t.HasStarted()) { t.RollBack(); }
                    throw new GlyphException("Unexpected failure creating wall for legend creation:", ex);
                }
            }

            // Final geometry after all placements and moves. Edges are matched by position,
            // because edges read earlier may not correspond to the final wall's edges.
            wall.GetWallEdges(out var allHorizontalEdges, out var allVerticalEdges);
            // Vertical edges lying on the face plane. Each instance's jambs are found among these
            // by rounded X.
            var backFacingEdges = allVerticalEdges.Where(x =>
            {
                var edgeEndPoint = x.AsCurve().GetEndPoint(0);
                var edgeIsOnBackSide = DimensionRefineryHelper.DistanceBetweenPlaneAndPoint(plane, edgeEndPoint);
                if (edgeIsOnBackSide.AlmostEquals(0))
                {
                    return true;
                }
                return false;
            }).ToList();

            // Horizontal face edges, excluding those whose rounded Z is the wall height or the
            // level elevation, using the same rule as during placement.
            var groundBackEdges = allHorizontalEdges.Where(x =>
            {
                var edgeEndPoint = x.AsCurve().GetEndPoint(0);
                var edgeIsOnBackSide = DimensionRefineryHelper.DistanceBetweenPlaneAndPoint(plane, edgeEndPoint);
                double zValue = Convert.ToInt32(edgeEndPoint.Z);
                if (edgeIsOnBackSide.AlmostEquals(0))
                {
                    if(zValue.Equals(wallHeight) || zValue.Equals(levelToUse.ProjectElevation))
                        return false;
                    return true;
                }
                return false;
            }).ToList();
            
            var correctlyAttachedEdges = new List<(FamilyInstance, List<Edge>, List<Edge>, Edge)>();
            var allEndpointsFromAllEdges = new List<XYZ>();
            // Pools both endpoints of every horizontal edge of the wall. It is used below to find
            // the edge nearest a door jamb's lower end.
            allEndpointsFromAllEdges.AddRange(allHorizontalEdges.Select(x => x.AsCurve().GetEndPoint(0)));
            allEndpointsFromAllEdges.AddRange(allHorizontalEdges.Select(x => x.AsCurve().GetEndPoint(1)));

            foreach (var familyInstance in familyAndItsEdges)
            {
                var correctVerticalEdges = new List<Edge>();
                foreach (var verticalStartPoint in familyInstance.VerticalStartPoints)
                {
                    // The first face vertical edge whose rounded X equals a recorded jamb X. A
                    // jamb with no match is dropped, leaving fewer than two edges.
                    var edge = backFacingEdges.FirstOrDefault(x => Math.Round(x.AsCurve().GetEndPoint(0).X, 2).Equals(verticalStartPoint));
                    if(edge == null) continue;
                    correctVerticalEdges.Add(edge);
                }

                var correctHorizontalEdgeOnTop = familyInstance.convertedHorizontals;

                var correctHorizontalEndingEdges = new List<Edge>();
                foreach(var point in correctHorizontalEdgeOnTop)
                {
                    // A horizontal edge matches only when its start point equals the recorded
                    // point exactly in X, Y and Z.
                    var correctHorizontalEdge = groundBackEdges.FirstOrDefault(x => 
                    { 
                        if(x.AsCurve().GetEndPoint(0).X.Equals(point.X))
                        {
                            if(x.AsCurve().GetEndPoint(0).Y.Equals(point.Y))
                            {
                                return x.AsCurve().GetEndPoint(0).Z.Equals(point.Z);
                            }
                        }
                        return false;
                    });
                    if(correctHorizontalEdge == null) continue;
                    correctHorizontalEndingEdges.Add(correctHorizontalEdge);
                }

                Edge firstEdge = null;
                // For doors the reference edge is the horizontal wall edge that has an endpoint
                // nearest the lower end of the first matched jamb. If the door has no matched
                // jamb, it is left out of the result.
                if (familyInstance.FamilyInstance.Category.Id.GetElementIdInteger() == (int)BuiltInCategory.OST_Doors)
                {
                    var correctMinEdge = correctVerticalEdges.FirstOrDefault();
                    if(correctMinEdge is null) continue;

                    var pointToCompare = correctMinEdge.AsCurve().GetEndPoint(0).Z <
                                         correctMinEdge.AsCurve().GetEndPoint(1).Z
                        ? correctMinEdge.AsCurve().GetEndPoint(0)
                        : correctMinEdge.AsCurve().GetEndPoint(1);
                    var minDistance = allEndpointsFromAllEdges.Select(x => x.DistanceTo(pointToCompare)).Min();

                    firstEdge = allHorizontalEdges
                        .FirstOrDefault(x => x.AsCurve().GetEndPoint(0).DistanceTo(pointToCompare).Equals(minDistance) ||
                                            x.AsCurve().GetEndPoint(1).DistanceTo(pointToCompare).Equals(minDistance));
                }
                else
                {
                    // For other categories the reference edge is the first horizontal edge whose
                    // start Z equals the level elevation exactly, and it may be null.
                    firstEdge = allHorizontalEdges.FirstOrDefault(x => x.AsCurve().GetEndPoint(0).Z.Equals(levelToUse.ProjectElevation));
                }

                correctlyAttachedEdges.Add((FamilyInstance: familyInstance.FamilyInstance, VerticalEdges: correctVerticalEdges, HorizontalEdges: correctHorizontalEndingEdges, FirstEdge: firstEdge));

            }

            GlyphLogger.Log(new TaskLog { ElementId = $"{wall.Id}", ElementName = $"Walls and family instances", Status = Status.Success, ElementAction = ElementAction.WallPlaced, Notes = "Walls and family instances placed." });
            
            // The list keeps placement order, left to right by X, which the split into separate
            // elevations relies on.
            return (wall, correctlyAttachedEdges);
        }

        /// <summary>
        /// Places an elevation marker at the wall midpoint, 1 unit beyond the -Y face, and creates
        /// the marker's view at index 1 in the given plan. It names the view, applies the template,
        /// sets the phase and crops it to the wall profile. It returns null when the wall has no
        /// curve location.
        /// </summary>
        private View CreateElevationBasedOnWall(Document doc, Wall wall, View planView, ElementRefined elementRefined, string uniqueName, Phase phase, View viewTemplate)
        {
            if(!(wall.Location is LocationCurve locationCurve && locationCurve.Curve != null)) return null;

            XYZ wallMidPoint = locationCurve.Curve.Midpoint();
            var placementPoint = wallMidPoint.MovePointByVectorAndDistance(-XYZ.BasisY, wall.Width / 2 + 1);
            View elevationView = null;
            
            using (Transaction t = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
            {
                try
                {
                    t.Start("Create elevation View");
                    // Marker scale is 48, and the view family type is found by the localized
                    // elevation name.
                    var elevationMarker = ElevationMarker.CreateElevationMarker(doc, GetViewTypeIdByType(doc, ViewType.Elevation), placementPoint, 48);
                    if (elevationMarker == null) { throw new GlyphException("Create elevation failed. Elevation marker is invalid"); }
                    elevationView = elevationMarker.CreateElevation(doc, planView.Id, 1);
                    if (elevationView == null) { throw new GlyphException("Create elevation failed. Elevation is invalid"); }
                    elevationView.Name = uniqueName;
                    GlyphLogger.Log(new TaskLog { ElementId = $"{elevationView.Id}", ElementName = elevationView.Name, Status = Status.Success, ElementAction = ElementAction.CreateElevationView });
                    GlyphLogger.Log(new TaskLog { ElementId = $"{elevationView.Id}", ElementName = uniqueName, Status = Status.Success, ElementAction = ElementAction.CreateElevationView });
                    elevationView.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE).Set(2);
                    // The template is applied only when the element really is a template.
                    if (viewTemplate != null && viewTemplate.IsTemplate) elevationView.ViewTemplateId = viewTemplate.Id;
                    var phaseParameter = elevationView.get_Parameter(BuiltInParameter.VIEW_PHASE);
                    if (phaseParameter != null && !phaseParameter.IsReadOnly)
                    {
                        if (phase != null) { phaseParameter.Set(phase.Id); }
                    }
                    GlyphLogger.Log(new TaskLog { ElementId = $"{elevationView.Id}", ElementName = uniqueName, Status = Status.Success, ElementAction = ElementAction.ChangedPhase });
                    t.Commit();


                    // The crop box and helper crop box are checked before reshaping, so a view
                    // without them fails with a clear message instead of inside the crop helper.
                    var elevationBoundingBox = elevationView.CropBox;
                    if (elevationBoundingBox == null) { throw new GlyphException("View did not have a bounding box"); }

                    //Override Crop Box to create a slice
                    var viewCropBox = CreateViewsByCategoryCommand.GetViewCropBox(elevationView);
                    if (viewCropBox == null) { throw new GlyphException("View did not have a crop box"); }

                    t.Start("Set Crop Box");
                    // Reshaping is a separate transaction after the view is committed, so the crop
                    // region exists when the shape is set.
                    ChangeCropBoxCurvesForElevationLegend(elevationView, elementRefined);
                    t.Commit();
                }
                catch (GlyphException glyEx)
                {
                    if (t.HasStarted()) { t.RollBack(); }
                    throw glyEx;
                }
                catch (Exception ex)
                {
                    if (t.HasStarted()) { t.RollBack(); }
                    throw new GlyphException("Unexpected failure creating Elevation:", ex);
                }
            }

            return elevationView;
        }

        /// <summary>
        /// Creates a plan view on the refined element's level, names it, crops it around the
        /// element with the given offsets, and sets its phase when one was found. Creation, crop
        /// and phase each use a separate transaction on the same Transaction object.
        /// </summary>
        private View CreatePlanViewByElement(Document doc, ElementRefined elementRefined, string uniqueName, ElementId viewFamilyTypeId, Phase phase, (double left, double right, double up, double down) viewCropOffset)
        {
            ViewPlan planView = null;

            using (Transaction t = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
            {
                try
                {
                    t.Start("Create Plan View");
                    // ViewPlan.Create takes a view family type. An invalid id from the name lookup
                    // makes this throw, and the exception is wrapped below.
                    planView = ViewPlan.Create(doc, viewFamilyTypeId, elementRefined.LevelId);
                    if (planView == null) { throw new GlyphException("View Plan Failed"); }
                    planView.Name = uniqueName;
                    t.Commit();
                    GlyphLogger.Log(new TaskLog { ElementId = $"{planView.Id}", ElementName = uniqueName, Status = Status.Success, ElementAction = ElementAction.CreatePlanView, Notes = "Legend plan view created." });

                    t.Start("Set Crop Box");
                    // The crop is set after the create commit so the new view is a committed
                    // element when its crop box is changed.
                    CreateViewsByCategoryCommand.SetCropBox(elementRefined, planView, viewCropOffset);
                    t.Commit();

                    //Change phase
                    t.Start("Change Phase");
                    var phaseParameter = planView.get_Parameter(BuiltInParameter.VIEW_PHASE);
                    if (phaseParameter != null && !phaseParameter.IsReadOnly)
                    {
                        if (phase != null) { phaseParameter.Set(phase.Id); }
                    }
                    t.Commit();

                    GlyphLogger.Log(new TaskLog { ElementId = $"{planView.Id}", ElementName = uniqueName, Status = Status.Success, ElementAction = ElementAction.ChangedPhase });
                    GlyphLogger.Log(new TaskLog { ElementId = $"{planView.Id}", ElementName = uniqueName, Status = Status.Success, ElementAction = ElementAction.CreatePlanView, Notes = "Legend plan view created." });
                }
                catch (GlyphException glyEx)
                {
                    if (t.HasStarted()) { t.RollBack(); }
                    throw glyEx;
                }
                catch (Exception ex)
                {
                    if (t.HasStarted()) { t.RollBack(); }
                    throw new GlyphException("Unexpected failure creating Plans:", ex);
                }
            }
            return planView;
        }

        /// <summary>
        /// Builds two dimensions per instance that has vertical edges. A vertical string to the
        /// left measures its horizontal edges plus the reference edge; a horizontal string above
        /// measures its jambs. Each dimension is created in its own transaction, so one failure
        /// does not stop the others. When requested, the text of each created dimension is
        /// overridden.
        /// </summary>
        private List<Dimension> CreateLegendDimensions(View elevationView,
            List<(FamilyInstance FamilyInstance, List<Edge> VerticalEdges,List<Edge> HorizontalEdges, Edge FirstEdge)> familyInstancesAndTheirEdges, string dimensionTypeId, double dimensionOffset, bool overrideDimension, string overrideText)
        {
            var dimensionsCreated = new List<Dimension>();
            var doc = elevationView.Document;

            // The dimension type is looked up by unique id. If it is missing or not a
            // DimensionType, no dimension is committed.
            var dimensionType = doc.GetElement(dimensionTypeId);

            var dimensionsNeedingRefinery = new List<DimensionRefinery>();
            foreach (var tuple in familyInstancesAndTheirEdges)
            {
                var verticalEdges = tuple.VerticalEdges;
                var horizontalEdges = tuple.HorizontalEdges;
                if (verticalEdges.Any())
                {
                    // Adds the reference edge to the tuple's own list, so the instance's stored
                    // horizontal edges now include it.
                    if (tuple.FirstEdge != null) horizontalEdges.Add(tuple.FirstEdge);
                    var xMinValue = verticalEdges.Select(x => x.AsCurve().GetEndPoint(0).X).Min();
                    var minCurve = verticalEdges.FirstOrDefault(e => e.AsCurve().GetEndPoint(0).X.Equals(xMinValue)).AsCurve();
                    // The vertical dimension line starts at the lower-X jamb's start, moved
                    // dimensionOffset toward -X, and runs 2 units up along Z.
                    var newStartPoint = minCurve.GetEndPoint(0).MovePointByVectorAndDistance(-XYZ.BasisX, dimensionOffset);
                    var dimensioningLine = Line.CreateBound(newStartPoint, newStartPoint.MovePointByVectorAndDistance(XYZ.BasisZ, 2));
                    var dimensionRefinery = new DimensionRefinery(dimensioningLine, horizontalEdges.Select(d => new DimElement(new ModelElement(tuple.FamilyInstance), d)).ToList());
                    dimensionsNeedingRefinery.Add(dimensionRefinery);
                    
                    if (!horizontalEdges.Any()) continue;
                    var zMaxValue = horizontalEdges.Select(e => e.AsCurve().GetEndPoint(0).Z).Max();
                    var firstHorizontalEdgeCurve = horizontalEdges.Select(e => e.AsCurve()).FirstOrDefault(c => c.GetEndPoint(0).Z.Equals(zMaxValue));
                    if (firstHorizontalEdgeCurve is null) continue;

                    // The horizontal dimension line starts at the highest horizontal edge, moved
                    // dimensionOffset up, and runs 2 units along X.
                    var newStartPointTwo = firstHorizontalEdgeCurve.GetEndPoint(0).MovePointByVectorAndDistance(XYZ.BasisZ, dimensionOffset);
                    var dimensioningLineTwo = Line.CreateBound(newStartPointTwo, newStartPointTwo.MovePointByVectorAndDistance(XYZ.BasisX, 2));
                    var dimensionRefineryTwo = new DimensionRefinery(dimensioningLineTwo, verticalEdges.Select(d => new DimElement(new ModelElement(tuple.FamilyInstance), d)).ToList());
                    dimensionsNeedingRefinery.Add(dimensionRefineryTwo);
                }
            }

            var dimensionsCreatedBuild = new List<Dimension>();
            foreach (var dim in dimensionsNeedingRefinery)
            {
                if (dim == null || !dim.ElementsBeingDimensioned.Any()) continue;

                var ra = new ReferenceArray();
                foreach (var item in dim.ElementsBeingDimensioned)
                {
                    ra.Append(item.Edge.Reference);
                }
                // A dimension needs at least two references, so strings with one or none are
                // skipped.
                if (ra.Size <= 1) continue;
                
                dim.References = ra;
                using (Transaction t = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
                {
                    try
                    {
                        t.Start("Create Dimension");
                        Dimension dimension = doc.Create.NewDimension(elevationView, dim.Line, dim.References);
                        if (dimension == null || dimensionType == null || !(dimensionType is DimensionType type)) continue;
                        dimension.DimensionType = type;
                        dimensionsCreatedBuild.Add(dimension);
                        t.Commit();
                    }
                    catch
                    {
                        if (t.HasStarted()) { t.RollBack(); }
                        continue;
                    }
                }
            }

            if (!overrideDimension) return dimensionsCreated;
            
            foreach (var item in dimensionsCreatedBuild)
            {
                using (Transaction t = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
                {
                    try
                    {
                        t.Start("Override Dimension Text");
                        // Multi-segment dimensions have their text set per segment; a
                        // single-segment dimension is set directly.
                        if (item.Segments.Size > 1)
                        {
                            foreach (DimensionSegment segment in item.Segments)
                            {
                                segment.ValueOverride = overrideText;
                            }
                        }
                        else
                        {
                            item.ValueOverride = overrideText;
                        }
                        t.Commit();
                    }
                    catch
                    {
                        if (t.HasStarted()) { t.RollBack(); }
                        continue;
                    }
                }
            }

            GlyphLogger.Log(new TaskLog { ElementId = $"{elevationView.Id.GetElementIdInteger()}", ElementName = elevationView.Title, Status = Status.Success, ElementAction = ElementAction.LegendDimensions, Notes = $"{dimensionsCreatedBuild.Count} dimensions created." });
            return dimensionsCreated;
        }

        /// <summary>
        /// Splits the legend elevation into several views. Instances are grouped in order so that
        /// each group's left jambs lie within maxElevationLength of the group's first left jamb.
        /// The first group keeps the original view, and each later group gets a duplicate with
        /// detailing. Each view's crop is narrowed to its group's jambs plus 1 on each side. It
        /// returns the instances and view of each group that succeeded.
        /// </summary>
        private List<(List<Element>, View)> ChangeGraphicsOfElevation(View elevationView,
            List<(FamilyInstance FamilyInstance, List<Edge> VerticalEdges, List<Edge> HorizontalEdges, Edge FirstEdge)> familyInstancesAndTheirEdges, double maxElevationLength)
        {
            var promptViews = new List<(List<Element>, View)>();
            // Returns nothing when there are no instances or the first has no vertical edges,
            // since the first edge seeds the grouping.
            if (!familyInstancesAndTheirEdges.Any() || !familyInstancesAndTheirEdges.FirstOrDefault().Item2.Any())
                return promptViews;

            /*
             * Create a list of tuples. Each item is a sublist of tuples all within a certain range.
             */
            double previousXMinValue = familyInstancesAndTheirEdges.FirstOrDefault().VerticalEdges.FirstOrDefault().AsCurve().GetEndPoint(0).X;

            var controlPointsAndData = new List<(int, List<(FamilyInstance FamilyInstance, List<Edge> VerticalEdges, List<Edge> HorizontalEdges, Edge FirstEdge)>)>();
            var incrementalList = new List<(FamilyInstance, List<Edge>, List<Edge>, Edge)>();

            int index = 0;
            foreach (var tuple in familyInstancesAndTheirEdges)
            {
                var xMinValue = tuple.VerticalEdges.Select(x => x.AsCurve().GetEndPoint(0).X).Min();
                // A new group starts once a left jamb is more than the limit past the current
                // group's start. With jambs at 0, 17, 35, 52 and 70 and a limit of 40, the groups
                // are {0, 17, 35} and {52, 70}.
                if (xMinValue - previousXMinValue > maxElevationLength)
                {
                    controlPointsAndData.Add((incrementalList.Count, incrementalList));
                    incrementalList = new List<(FamilyInstance, List<Edge>, List<Edge>, Edge)>();
                    incrementalList.Add(tuple);
                    previousXMinValue = xMinValue;
                    index++;

                    // The final group is only added when the last instance is reached, in either
                    // branch.
                    if (index == familyInstancesAndTheirEdges.Count)
                    {
                        controlPointsAndData.Add((incrementalList.Count, incrementalList));
                    }
                }
                else
                {
                    incrementalList.Add(tuple);
                    index++;

                    if (index == familyInstancesAndTheirEdges.Count)
                    {
                        controlPointsAndData.Add((incrementalList.Count, incrementalList));
                    }
                }
            }

            int counter = 0;
            foreach (var item in controlPointsAndData)
            {
                using (var t = TransactionUtilities.SetFailureHandling(new Transaction(elevationView.Document)))
                {
                    try
                    {
                        t.Start("Duplicate ELevation");
                        // The first group reuses the original elevation; each later group
                        // duplicates it with detailing so dimensions come along.
                        var elevation = counter == 0 ? elevationView : elevationView.Document.GetElement(elevationView.Duplicate(ViewDuplicateOption.WithDetailing)) as View;
                        t.Commit();

                        // Group extents come from the smallest and largest jamb X across the
                        // group's instances.
                        var xMinValue = item.Item2.Select(t2 => t2.VerticalEdges.Select(x => x.AsCurve().GetEndPoint(0).X).Min()).Min();
                        var xMaxValue = item.Item2.Select(t2 => t2.VerticalEdges.Select(x => x.AsCurve().GetEndPoint(0).X).Max()).Max();

                        t.Start("Move Left And Right CropBox");
                        MoveCropBoxLeftAndRightForElevationLegend(elevation, xMinValue - 1, xMaxValue + 1);
                        t.Commit();

                        promptViews.Add((item.Item2.Select(x => x.FamilyInstance as Element).ToList(), elevation));
                    }
                    catch
                    {
                        // A failed group is rolled back and left out of the result. The counter
                        // still advances, so later groups still duplicate.
                        if (t.HasStarted()) { t.RollBack(); }
                    }
                }
                counter++;
            }
            return promptViews;
        }

        /// <summary>
        /// Width used for spacing: the plan diagonal of the symbol's bounding box, which is 5 when
        /// there is none. For example, a box from (0,0) to (3,4) gives 5.
        /// </summary>
        private double GetWidthOfFamilySymbol(FamilySymbol familySymbol)
        {
            BoundingBoxXYZ bounding = familySymbol.get_BoundingBox(null);
            if (bounding == null) return 5;
            return new XYZ(bounding.Min.X, bounding.Min.Y, 0).DistanceTo(new XYZ(bounding.Max.X, bounding.Max.Y, 0));
        }

        private List<Element> CollectLegendComponentsFromView(View view)
        {
            // Limited to the view's own elements, and WhereElementIsNotElementType keeps only
            // placed components.
            var dimCollector = new FilteredElementCollector(view.Document, view.Id);
            var filter = new ElementCategoryFilter(BuiltInCategory.OST_LegendComponents);
            return dimCollector.WherePasses(filter).WhereElementIsNotElementType().ToElements().ToList();
        }

        /// <summary>
        /// Sets the elevation crop to a closed four-sided loop from the refined element's bottom
        /// and top profile curves. Start-side points move by +ElementDirection, end-side points by
        /// -ElementDirection, and all four points drop one unit in Z. The crop box is made visible
        /// and active before the shape is set. Failures are logged and rethrown.
        /// </summary>
        private void ChangeCropBoxCurvesForElevationLegend(View view, ElementRefined elementRefined)
        {
            var point1 = elementRefined.BottomProfileCurve.GetEndPoint(0) - (elementRefined.ElementDirection * -1) - XYZ.BasisZ * 1;
            var point2 = elementRefined.TopProfileCurve.GetEndPoint(0) - (elementRefined.ElementDirection * -1) + XYZ.BasisZ * -1;
            var point3 = elementRefined.TopProfileCurve.GetEndPoint(1) + (elementRefined.ElementDirection * -1) + XYZ.BasisZ * -1;
            var point4 = elementRefined.BottomProfileCurve.GetEndPoint(1) + (elementRefined.ElementDirection * -1) - XYZ.BasisZ * 1;

            // Repeating the first point closes the loop, so the four lines join end to end as a
            // CurveLoop needs.
            var points = new List<XYZ>() { point1, point2, point3, point4, point1 };

            CurveLoop profile = new CurveLoop();
            for (int xi = 0; xi < points.Count - 1; xi++)
            {
                var detailLine = Line.CreateBound(points[xi], points[xi + 1]);
                profile.Append(detailLine);
            }

            try
            {
                view.CropBoxVisible = true;
                view.CropBoxActive = true;

                ViewCropRegionShapeManager vcsm = view.GetCropRegionShapeManager();
                vcsm.SetCropShape(profile);
            }
            catch (Exception ex)
            {
                GlyphLogger.Log(new TaskLog { Name = elementRefined.Name, Status = Status.Failed, ElementAction = ElementAction.SetCropBox, Notes = "Unable to crop view. Crop region curves were invalid." });
                throw ex;
            }
        }

        /// <summary>
        /// Narrows an elevation's crop to the range between xMinValue and xMaxValue. The vertical
        /// extent and constant Y are kept from the current crop shape. Missing crop data or a shape
        /// with other than four curves leaves the view unchanged. Errors while applying are
        /// swallowed.
        /// </summary>
        private void MoveCropBoxLeftAndRightForElevationLegend(View view, double xMinValue, double xMaxValue)
        {
            var boundingBox = CreateViewsByCategoryCommand.GetViewCropBox(view);
            if (boundingBox == null) return;
            var geometry = view.GetCropRegionShapeManager();

            if (geometry == null) return;

            var curveloop = geometry.GetCropShape().FirstOrDefault();

            if (curveloop == null) return;

            var revitCurves = new List<Autodesk.Revit.DB.Curve>();
            foreach (Autodesk.Revit.DB.Curve curve in curveloop)
            {
                revitCurves.Add(curve);
            }

            // Curves are used by index: Y from index 3, and Z from the starts of index 2 and index
            // 0. This depends on the order in which the crop loop returns its curves.
            if (revitCurves.Count != 4) return;

            var topLine = revitCurves[3];
            var bottomLine = revitCurves[0];
            var rightLine = revitCurves[2];

            var topYPoint = topLine.GetEndPoint(0).Y;

            var point1 = new XYZ(xMinValue, topYPoint, rightLine.GetEndPoint(0).Z);
            var point2 = new XYZ(xMinValue, topYPoint, bottomLine.GetEndPoint(0).Z);
            var point3 = new XYZ(xMaxValue, topYPoint, bottomLine.GetEndPoint(0).Z);
            var point4 = new XYZ(xMaxValue, topYPoint, rightLine.GetEndPoint(0).Z);
            
            var points = new List<XYZ>() { point1, point2, point3, point4, point1 };

            CurveLoop profile = new CurveLoop();
            for (int xi = 0; xi < points.Count - 1; xi++)
            {
                var detailLine = Line.CreateBound(points[xi], points[xi + 1]);
                profile.Append(detailLine);
            }

            try
            {
                view.CropBoxVisible = true;
                view.CropBoxActive = true;

                ViewCropRegionShapeManager vcsm = view.GetCropRegionShapeManager();
                vcsm.SetCropShape(profile);
                // The crop box is hidden again after reshaping, while cropping stays active.
                view.CropBoxVisible = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finds a view family type by its localized type name: each supported view kind maps to a
        /// name from LanguageConverter, and the first ViewFamilyType whose type name equals it
        /// exactly is returned. Unsupported kinds return null; no match returns
        /// ElementId.InvalidElementId.
        /// </summary>
        public static ElementId GetViewTypeIdByType(Document doc, ViewType vt)
        {
            string tempType;

            switch (vt)
            {
                case ViewType.Plan:
                    tempType = LanguageConverter.FloorPlanString();
                    break;
                case ViewType.ReflectedCeilingPlan:
                    tempType = LanguageConverter.CeilingPlanString();
                    break;
                case ViewType.Elevation:
                    tempType = LanguageConverter.ElevationString();
                    break;
                case ViewType.Section:
                    tempType = LanguageConverter.SectionString();
                    break;
                case ViewType.ThreeD:
                    tempType = LanguageConverter.ThreeDViewString();
                    break;
                case ViewType.Detail:
                    tempType = LanguageConverter.DetailViewString();
                    break;
                case ViewType.AreaPlan:
                    tempType = LanguageConverter.AreaPlanString();
                    break;
                case ViewType.StructuralPlan:
                    tempType = LanguageConverter.StructuralPlanString();
                    break;
                default:
                    return null;
            }

            // Filters on the type-name parameter, so the lookup depends on the document's type
            // names matching the localized strings exactly.
            FilterableValueProvider provider = new ParameterValueProvider(new ElementId(BuiltInParameter.SYMBOL_NAME_PARAM));
            FilterRule rule = new FilterStringRule(provider, new FilterStringEquals(), tempType);
            ElementFilter paramFilter = new ElementParameterFilter(rule);
            ElementId viewTypeId = doc.NewCollector().OfClass(typeof(ViewFamilyType)).WherePasses(paramFilter).FirstElementId();
            return viewTypeId;
        }
    }
}
