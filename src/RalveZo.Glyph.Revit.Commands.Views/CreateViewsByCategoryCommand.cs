/*
 * Creates Revit views for each selected element from per-view-type settings: a plan, a reflected
 * ceiling plan, an elevation and an isometric 3D view. Execute passes the task settings and
 * selected units to SettingsPreprocessor. That method checks them, resolves each chosen view
 * family type and template, and keeps only elements that resolve and have a bounding box.
 * MakeCategoryViewList then builds every chosen view for each element inside one transaction
 * group, keeping names unique, and can sort the results by a parameter. Each view is built in a
 * chain of committed transactions (create, crop, rotate, set parameters), using static crop and
 * rotation helpers that plan and elevation paths share.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Views;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Revit.Commands.General.ParameterSetter;
using RalveZo.Glyph.Revit.Commands.Views.Helpers;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Glyph.Core.State;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using View = Autodesk.Revit.DB.View;
using ViewType = RalveZo.Glyph.Model.Enums.ViewType;
using StorageType = Autodesk.Revit.DB.StorageType;

namespace RalveZo.Glyph.Revit.Commands.Views
{
    /// <summary>
    /// Manual mode lets the command open its own Transaction and TransactionGroup objects, which
    /// every builder below depends on.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class CreateViewsByCategoryCommand : GlyphExternalCommand
    {
        /// <summary>
        /// Checks input and settings before any model change and returns the surviving elements
        /// plus one settings tuple per view type. A tuple keeps its default value, with all three
        /// members null, when that view type is not chosen, and MakeCategoryViewList skips such
        /// tuples. Each failure is logged and thrown as a GlyphException, so nothing is created
        /// unless every chosen view type resolves to a matching family type and at least one
        /// element is usable.
        /// </summary>
        private (
    List<ElementRefined> elementsToCreateViews,
    (ViewCreationSetting ViewCreationSetting, ViewFamilyType viewFamilyType, View viewTemplate) planViewSettings,
    (ViewCreationSetting ViewCreationSetting, ViewFamilyType viewFamilyType, View viewTemplate) rcpViewSettings,
    (ViewCreationSetting ViewCreationSetting, ViewFamilyType viewFamilyType, View viewTemplate) elevationViewSettings,
    (ViewCreationSetting ViewCreationSetting, ViewFamilyType viewFamilyType, View viewTemplate) threeDViewSettings
) SettingsPreprocessor(Document doc, IGlyphTaskSettings taskSettings, List<GlyphElementUnit> glyphElementUnits)
        {
            // A null or empty unit list ends the run with SuccessSeeNotes rather than Failed, so
            // an empty selection shows up as a note, not an error.
            if (glyphElementUnits == null || !glyphElementUnits.Any())
            {
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.SuccessSeeNotes,
                    Notes = $"No elements were selected."
                });
                throw new GlyphException(Status.SuccessSeeNotes, "No elements were selected.");
            }

            // A unit can carry several ids or none; after flattening, a list of units that all
            // hold empty id lists is still treated as no selection.
            var selectedUniqueIds = glyphElementUnits.SelectMany(u => u.InputUniqueIds).ToList();
            if (selectedUniqueIds == null || !selectedUniqueIds.Any())
            {
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.SuccessSeeNotes,
                    Notes = $"No elements were selected."
                });
                throw new GlyphException(Status.SuccessSeeNotes, "No elements were selected.");
            }

            // The settings must be the view-creation type; any other IGlyphTaskSettings object is
            // rejected as Failed.
            var settings = taskSettings as ViewCreationSettings;
            if (settings == null)
            {
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.Failed,
                    Notes = $"Setting are invalid."
                });
                throw new GlyphException(Status.Failed, "Setting are invalid.");
            }

            // Only settings with MakeView set count; if none are set there is nothing to build, so
            // the run stops with a note.
            var viewCreationSettings = settings.AllViewCreationSettings.Where(x => x.MakeView).ToList();

            if (settings == null || !viewCreationSettings.Any())
            {
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.SuccessSeeNotes,
                    Notes = $"No view type settings were chosen."
                });
                throw new GlyphException(Status.SuccessSeeNotes, "No view type settings were chosen.");
            }

            var planViewSettings = default((ViewCreationSetting ViewCreationSetting, ViewFamilyType viewFamilyType, View viewTemplate));
            // If several chosen settings share the Plan type, only the first in list order is
            // used; each view type below picks its setting the same way.
            var planViewSetting = settings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.Plan);
            // The family type id must resolve to a ViewFamilyType whose FamilyName equals the name
            // ViewTypeToRevitViewFamilyName returns for this view type, so a family type meant for
            // another kind of view is rejected here before any view is made.
            if (planViewSetting != null)
            {
                // check if view family type is correct
                if (planViewSetting.ViewFamilyTypeId == null || !(doc.GetElement(planViewSetting.ViewFamilyTypeId) is ViewFamilyType planViewFamilyType))
                {
                    GlyphLogger.Log(new TaskLog
                    {
                        Status = Status.Failed,
                        Notes = $"Plan view family type selected is invalid."
                    });
                    throw new GlyphException(Status.Failed, "Plan view family type selected is invalid.");
                }

                // check if view family type is correct
                if (!planViewFamilyType.FamilyName.Equals(planViewSetting.ViewType.ViewTypeToRevitViewFamilyName()))
                {
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementAction = ElementAction.CreatePlanView,
                        Status = Status.Failed,
                        Notes = $"View family type is not valid to create {planViewSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    });
                    throw new GlyphException(Status.Failed, $"View family type is not valid to create {planViewSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
                }

                // The template is fetched with an as-View cast, so an id that is missing or not a
                // view gives a null template, which the builders treat as no template.
                planViewSettings = (planViewSetting, planViewFamilyType, doc.GetElement(planViewSetting.ViewTemplate) as View);
            }

            var rcpViewSettings = default((ViewCreationSetting ViewCreationSetting, ViewFamilyType viewFamilyType, View viewTemplate));
            // Reflected ceiling plans pass the same two checks and are later built by the same
            // plan method as plans; only their family type and settings differ.
            var rcpViewSetting = settings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.ReflectedCeilingPlan);
            if (rcpViewSetting != null)
            {
                // check if view family type is correct
                if (rcpViewSetting.ViewFamilyTypeId == null || !(doc.GetElement(rcpViewSetting.ViewFamilyTypeId) is ViewFamilyType revitViewFamilyType))
                {
                    GlyphLogger.Log(new TaskLog
                    {
                        Status = Status.Failed,
                        Notes = $"Plan view family type selected is invalid."
                    });
                    throw new GlyphException(Status.Failed, "Plan view family type selected is invalid.");
                }

                // check if view family type is correct
                if (!revitViewFamilyType.FamilyName.Equals(rcpViewSetting.ViewType.ViewTypeToRevitViewFamilyName()))
                {
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementAction = ElementAction.CreatePlanView,
                        Status = Status.Failed,
                        Notes = $"View family type is not valid to create {rcpViewSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    });
                    throw new GlyphException(Status.Failed, $"View family type is not valid to create {rcpViewSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
                }

                rcpViewSettings = (rcpViewSetting, revitViewFamilyType, doc.GetElement(rcpViewSetting.ViewTemplate) as View);
            }

            var elevationViewSettings = default((ViewCreationSetting ViewCreationSetting, ViewFamilyType viewFamilyType, View viewTemplate));
            // Elevation settings get the same family-type and family-name checks; their template
            // is fetched the same way.
            var elevationViewSetting = settings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.Elevation);
            if (elevationViewSetting != null)
            {
                if (elevationViewSetting.ViewFamilyTypeId == null || !(doc.GetElement(elevationViewSetting.ViewFamilyTypeId) is ViewFamilyType elevationViewFamilyType))
                {
                    GlyphLogger.Log(new TaskLog
                    {
                        Status = Status.Failed,
                        Notes = $"Elevation view family type selected is invalid."
                    });
                    throw new GlyphException(Status.Failed, "Elevation view family type selected is invalid.");
                }

                // check if view family type is correct
                if (!elevationViewFamilyType.FamilyName.Equals(elevationViewSetting.ViewType.ViewTypeToRevitViewFamilyName()))
                {
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementAction = ElementAction.CreateElevationView,
                        Status = Status.Failed,
                        Notes = $"View family type is not valid to create {elevationViewSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    });
                    throw new GlyphException(Status.Failed, $"View family type is not valid to create {elevationViewSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
                }

                elevationViewSettings = (elevationViewSetting, elevationViewFamilyType, elevationViewSetting != null ? doc.GetElement(elevationViewSetting.ViewTemplate) as View : null);
            }

            var threeDViewSettings = default((ViewCreationSetting ViewCreationSetting, ViewFamilyType viewFamilyType, View viewTemplate));
            // The 3D setting is checked like the others, and its family type is later passed whole
            // to View3D.CreateIsometric rather than by id.
            var threeDViewSetting = settings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.ThreeD);
            if (threeDViewSetting != null)
            {
                if (threeDViewSetting.ViewFamilyTypeId == null || !(doc.GetElement(threeDViewSetting.ViewFamilyTypeId) is ViewFamilyType threeDviewFamilyType))
                {
                    GlyphLogger.Log(new TaskLog
                    {
                        Status = Status.Failed,
                        Notes = $"Elevation view family type selected is invalid."
                    });
                    throw new GlyphException(Status.Failed, "Elevation view family type selected is invalid.");
                }

                // check if view family type is correct
                if (!threeDviewFamilyType.FamilyName.Equals(threeDViewSetting.ViewType.ViewTypeToRevitViewFamilyName()))
                {
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementAction = ElementAction.CreateElevationView,
                        Status = Status.Failed,
                        Notes = $"View family type is not valid to create {threeDViewSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    });
                    throw new GlyphException(Status.Failed, $"View family type is not valid to create {threeDViewSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
                }


                threeDViewSettings = (threeDViewSetting, threeDviewFamilyType, threeDViewSetting != null ? doc.GetElement(threeDViewSetting.ViewTemplate) as View : null);
            }

            // Each selected id is looked up in the document. An id that no longer resolves, or
            // whose element has no model bounding box (get_BoundingBox with a null view), is
            // logged for that id and skipped, because the crop, marker and section-box steps all
            // depend on that geometry.
            var elementsToCreateViews = new List<ElementRefined>();

            foreach (var selectedUniqueId in selectedUniqueIds)
            {
                var selectedElement = doc.GetElement(selectedUniqueId);
                if (selectedElement == null)
                {
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = selectedUniqueId,
                        ElementName = "",
                        Status = Status.Failed,
                        Notes = $"Element Invalid."
                    });
                    continue;
                }

                if (selectedElement.get_BoundingBox(null) == null)
                {
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = selectedUniqueId,
                        ElementName = "",
                        Status = Status.Failed,
                        Notes = $"Element boundingBox Invalid."
                    });
                    continue;
                }

                // ElementRefined wraps the element together with values read later, such as
                // LevelId, LineMidpoint, ElOrient and Name.
                var elementRefined = new ElementRefined(doc, selectedElement);

                elementsToCreateViews.Add(elementRefined);
            }

            // The run fails as a whole only when every selected id was skipped; otherwise skipped
            // ids stay as per-element log entries.
            if (!elementsToCreateViews.Any())
            {
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.Failed,
                    Notes = $"No elements selected are valid."
                });
                throw new GlyphException(Status.Failed, "No elements selected are valid.");
            }

            return (elementsToCreateViews, planViewSettings, rcpViewSettings, elevationViewSettings, threeDViewSettings);
        }
        /// <summary>
        /// Entry point: preprocesses, builds the views, and maps each processed element to the
        /// views produced for it. updateProgressBar receives values from 0 to 90 during building
        /// and then 100 at the end.
        /// </summary>
        public override List<GlyphElementUnit> Execute(IGlyphTaskSettings taskSettings, List<GlyphElementUnit> selectedElementLists,
            Action<int> updateProgressBar)
        {
            try
            {
                // Preprocessing throws before any transaction starts, so settings or selections
                // that fail its checks leave the model unchanged.
                var (elementsToCreateViews, planViewSettings, rcpViewSettings, elevationViewSettings, threeDViewSettings) = SettingsPreprocessor(RevitState.Document, taskSettings, selectedElementLists);

                // analyze
                var resultVs = MakeCategoryViewList(
                    RevitState.Document
                    , elementsToCreateViews
                    , planViewSettings
                    , rcpViewSettings
                    , elevationViewSettings
                    , threeDViewSettings
                    , updateProgressBar
                    );

                // One output unit per processed element, in the returned order (sorted when
                // sorting applies). An element whose views all failed still appears, with an empty
                // OutputUniqueIds list.
                var output = resultVs.Select(e => new GlyphElementUnit()
                {
                    InputUniqueIds = new List<string> { e.element.UniqueId },
                    OutputUniqueIds = e.producedViews.Select(v => v.UniqueId).ToList()
                }).ToList();

                // Building advances the bar by whole steps that total 90 or less, so this call
                // finishes it.
                updateProgressBar(100);

                return output;
            }
            catch (GlyphException e)
            {
                // Any GlyphException, including the SuccessSeeNotes ones from preprocessing, is
                // rethrown with Status.Failed and its message only.
                throw new GlyphException(Status.Failed, $"{e.Message}");
            }
            catch (Exception e)
            {
                // Other exceptions are logged with their full text, stack included, before being
                // rethrown.
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.Failed,
                    Notes = e.ToString()
                });
                throw e;
            }
        }

        /// <summary>
        /// For each element, builds the chosen plan, ceiling plan, elevation and 3D view in that
        /// order, then sorts the list if a plan or elevation setting asks for it. Builder failures
        /// raised as GlyphException are logged and the element's remaining view types still run.
        /// Other exceptions from the plan, ceiling and elevation builders abort the whole run.
        /// </summary>
        private List<(Element element, List<View> producedViews)> MakeCategoryViewList(
            Document doc
            , List<ElementRefined> elementsToCreateViews
            , (ViewCreationSetting ViewCreationSetting, ViewFamilyType viewFamilyType, View viewTemplate) planViewSettings
            , (ViewCreationSetting ViewCreationSetting, ViewFamilyType viewFamilyType, View viewTemplate) rcpViewSettings
            , (ViewCreationSetting ViewCreationSetting, ViewFamilyType viewFamilyType, View viewTemplate) elevationViewSettings
            , (ViewCreationSetting ViewCreationSetting, ViewFamilyType viewFamilyType, View viewTemplate) threeDViewSettings
            , Action<int> updateProgressBar
            )
        {
            // get all current view names
            var uniqueNames = RalveZo.Revit.Elements.ElementCollector.CollectAllViewsInDocument(doc).Select(x => x.Name)
                .ToList();

            // One entry per processed element is kept, in selection order, even when no view was
            // produced for it.
            var returnVs = new List<(Element element, List<View> producedViews)>();

            int currentProgress = 0;
            // Integer division spreads 90 points over the elements: with 7 elements each step is
            // 12, reaching 84; with more than 90 elements each step is 0 and the bar stays at 0
            // until Execute sets 100.
            int progressPerElement = elementsToCreateViews?.Any() == true ? 90 / elementsToCreateViews.Count : 0;
            updateProgressBar(currentProgress);

            // All per-view transactions run inside this group, and Assimilate merges them into one
            // undo step. An exception that escapes the loop leaves the group without Assimilate
            // when it is disposed.
            using (TransactionGroup tg = new TransactionGroup(doc))
            {
                tg.Start("Create Views By Category");
                foreach (var elementRefined in elementsToCreateViews)
                {
                    currentProgress += progressPerElement;
                    updateProgressBar(currentProgress);

                    var producedViews = new List<View>();

                    // plan view
                    View planView = null;
                    // Preprocessing sets all three members when a view type is chosen (the
                    // template may still be null), so in practice this test is true exactly when a
                    // plan setting was chosen.
                    if (planViewSettings.ViewCreationSetting != null || planViewSettings.viewFamilyType != null || planViewSettings.viewTemplate != null)
                    {
                        // get settings
                        var planViewCreationSetting = planViewSettings.ViewCreationSetting;
                        var planViewFamilyType = planViewSettings.viewFamilyType;
                        var planViewViewTemplate = planViewSettings.viewTemplate;

                        // ViewNaming builds the base name from the current element, for example
                        // from its parameters, so several elements can give the same base name.
                        var name = $"{planViewCreationSetting.ViewNaming.GetSettingString(elementRefined.Element)}";
                        // GetUniqueViewName works against every existing view name plus those
                        // reserved earlier in this run. Its out flag reports that prohibited
                        // characters were stripped, which is logged below as SuccessSeeNotes.
                        var uniqueName = ViewUtil.GetUniqueViewName(name, uniqueNames, out var uniqueWithoutProhibitedCharacters);
                        // The name is reserved before creation is tried, so it stays reserved even
                        // if this plan later fails.
                        uniqueNames.Add(uniqueName);

                        if (uniqueWithoutProhibitedCharacters)
                        {
                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = elementRefined.Element.Id.ToString(),
                                ElementName = elementRefined.Element.Name,
                                ElementAction = ElementAction.CreatePlanView,
                                Status = Status.SuccessSeeNotes,
                                Notes = $"View name '{name}' contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{uniqueName}'"
                            });
                        }

                        try
                        {
                            // Builds the plan on the element's level with this setting's crop
                            // offsets, parameter values and orientation options; an elevation for
                            // the same element later uses this view as its host plan.
                            planView = CreatePlanViewByElement(doc, elementRefined, uniqueName, planViewFamilyType.Id, planViewViewTemplate, planViewCreationSetting.GetCropOffsetTupleClockWise(), planViewCreationSetting.ParameterSetter, planViewCreationSetting.IsOrientationEnabled, planViewCreationSetting.SelectedViewOrientation);

                            if (planView == null)
                            {
                                throw new GlyphException("View plan failed");
                            }

                            producedViews.Add(planView);
                        }
                        catch (GlyphException e)
                        {
                            // A GlyphException for this view type is logged for the element, and
                            // the loop goes on to the element's other view types.
                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = elementRefined.Element.Id.ToString(),
                                ElementName = elementRefined.Element.Name,
                                ElementAction = ElementAction.CreatePlanView,
                                Status = Status.Failed,
                                Notes = e.Message
                            });
                        }
                        catch (Exception e)
                        {
                            // Any other exception is logged in full and rethrown as a
                            // GlyphException. Execute turns that into a failed run, so the
                            // remaining elements are not processed.
                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = elementRefined.Element.Id.ToString(),
                                ElementName = elementRefined.Element.Name,
                                ElementAction = ElementAction.CreatePlanView,
                                Status = Status.Failed,
                                Notes = e.ToString()
                            });
                            throw new GlyphException(Status.Failed, $"9012{e.Message}{e.StackTrace}");
                        }
                    }

                    // rcpView
                    if (rcpViewSettings.ViewCreationSetting != null || rcpViewSettings.viewFamilyType != null || rcpViewSettings.viewTemplate != null)
                    {
                        // get settings
                        var rcpViewCreationSetting = rcpViewSettings.ViewCreationSetting;
                        var rcpViewFamilyType = rcpViewSettings.viewFamilyType;
                        var rcpViewTemplate = rcpViewSettings.viewTemplate;

                        // Ceiling plans are named the same way as plans and reserve their unique
                        // name before creation.
                        var name = $"{rcpViewCreationSetting.ViewNaming.GetSettingString(elementRefined.Element)}";
                        var uniqueName = ViewUtil.GetUniqueViewName(name, uniqueNames, out var uniqueWithoutProhibitedCharacters);
                        uniqueNames.Add(uniqueName);
                        if (uniqueWithoutProhibitedCharacters)
                        {
                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = elementRefined.Element.Id.ToString(),
                                ElementName = elementRefined.Element.Name,
                                ElementAction = ElementAction.CreateRCPView,
                                Status = Status.SuccessSeeNotes,
                                Notes = $"View name '{name}' contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{uniqueName}'"
                            });
                        }

                        try
                        {
                            // The ceiling plan goes through the same plan builder; the family type
                            // decides that the result is a ceiling plan, and the view is not kept
                            // for the elevation step.
                            var rcpView = CreatePlanViewByElement(doc, elementRefined, uniqueName, rcpViewFamilyType.Id, rcpViewTemplate, rcpViewCreationSetting.GetCropOffsetTupleClockWise(), rcpViewCreationSetting.ParameterSetter, rcpViewCreationSetting.IsOrientationEnabled, rcpViewCreationSetting.SelectedViewOrientation);

                            if (rcpView == null)
                            {
                                throw new GlyphException("View plan failed");
                            }
                            producedViews.Add(rcpView);
                        }
                        catch (GlyphException e)
                        {
                            // A failed ceiling plan is logged under the plan action, like the plan
                            // case.
                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = elementRefined.Element.Id.ToString(),
                                ElementName = elementRefined.Element.Name,
                                ElementAction = ElementAction.CreatePlanView,
                                Status = Status.Failed,
                                Notes = e.Message
                            });
                        }
                        catch (Exception e)
                        {
                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = elementRefined.Element.Id.ToString(),
                                ElementName = elementRefined.Element.Name,
                                ElementAction = ElementAction.CreatePlanView,
                                Status = Status.Failed,
                                Notes = e.ToString()
                            });
                            throw new GlyphException(Status.Failed, $"9013{e.Message}{e.StackTrace}");
                        }
                    }

                    // make elevations
                    if (elevationViewSettings.ViewCreationSetting != null || elevationViewSettings.viewFamilyType != null || elevationViewSettings.viewTemplate != null)
                    {
                        var elevationViewCreationSetting = elevationViewSettings.ViewCreationSetting;
                        var elevationViewFamilyType = elevationViewSettings.viewFamilyType;
                        var elevationViewViewTemplate = elevationViewSettings.viewTemplate;

                        // Elevations are named and reserved the same way, before the marker is
                        // placed.
                        var name =
                            $"{elevationViewCreationSetting.ViewNaming.GetSettingString(elementRefined.Element)}";
                        var uniqueName = ViewUtil.GetUniqueViewName(name, uniqueNames, out var uniqueWithoutProhibitedCharacters);
                        uniqueNames.Add(uniqueName);
                        if (uniqueWithoutProhibitedCharacters)
                        {
                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = elementRefined.Element.Id.ToString(),
                                ElementName = elementRefined.Element.Name,
                                ElementAction = ElementAction.CreateElevationView,
                                Status = Status.SuccessSeeNotes,
                                Notes = $"View name '{name}' contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{uniqueName}'"
                            });
                        }

                        try
                        {
                            // The elevation needs a host plan view for its marker. The plan made
                            // for this element is used first; if none was made, any existing view
                            // whose GenLevel matches the element's level is used.
                            var viewForReference = planView;
                            if (viewForReference == null)
                            {
                                // Every view class with a GenLevel is considered, so a ceiling
                                // plan on that level can be picked; the first match in collector
                                // order wins.
                                var viewsWithLevel = new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>()
                                    .Where(x => x.GenLevel != null).ToList();
                                viewForReference = viewsWithLevel.FirstOrDefault(x => x.GenLevel.Id.Equals(elementRefined.LevelId));
                            }
                            // With no plan on the element's level, no marker can be placed, so
                            // only this elevation is skipped and logged.
                            if (viewForReference == null)
                            {
                                throw new GlyphException("View to place elevation could not be found.");
                            }

                            // The host view decides where the marker goes and how a family
                            // instance is measured; ElevationMarkerOffset sets the marker distance
                            // for walls with orientation enabled.
                            var elevationView = MakeElevationViews(doc, elementRefined, uniqueName,
                                     elevationViewFamilyType.Id, elevationViewViewTemplate,
                                     elevationViewCreationSetting.GetCropOffsetTupleClockWise(), viewForReference,
                                     elevationViewCreationSetting.ParameterSetter, elevationViewCreationSetting.IsOrientationEnabled, elevationViewCreationSetting.SelectedViewOrientation, elevationViewCreationSetting.ElevationMarkerOffset);

                            if (elevationView == null)
                            {
                                throw new GlyphException("Elevation view failed.");
                            }

                            producedViews.Add(elevationView);
                        }
                        catch (GlyphException e)
                        {
                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = elementRefined.Element.Id.ToString(),
                                ElementName = elementRefined.Element.Name,
                                ElementAction = ElementAction.CreateElevationView,
                                Status = Status.Failed,
                                Notes = e.Message
                            });
                        }
                        catch (Exception e)
                        {
                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = elementRefined.Element.Id.ToString(),
                                ElementName = elementRefined.Element.Name,
                                ElementAction = ElementAction.CreateElevationView,
                                Status = Status.Failed,
                                Notes = e.ToString()
                            });
                            throw new GlyphException(Status.Failed, $"9014{e.Message}{e.StackTrace}");
                        }
                    }

                    // 3dView
                    if (threeDViewSettings.ViewCreationSetting != null || threeDViewSettings.viewFamilyType != null || threeDViewSettings.viewTemplate != null)
                    {
                        var threeDViewCreationSetting = threeDViewSettings.ViewCreationSetting;
                        var threeDViewFamilyType = threeDViewSettings.viewFamilyType;
                        var threeDViewViewTemplate = threeDViewSettings.viewTemplate;

                        // 3D views are named from the same per-element naming setting.
                        var name =
                            $"{threeDViewCreationSetting.ViewNaming.GetSettingString(elementRefined.Element)}";
                        // Unlike the other view types, this name is reserved only after the view
                        // is created, so a failed 3D attempt does not take the name.
                        var uniqueName = ViewUtil.GetUniqueViewName(name, uniqueNames, out var uniqueWithoutProhibitedCharacters);
                        if (uniqueWithoutProhibitedCharacters)
                        {
                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = elementRefined.Element.Id.ToString(),
                                ElementName = elementRefined.Name,
                                ElementAction = ElementAction.Create3DView,
                                Status = Status.SuccessSeeNotes,
                                Notes = $"View name '{name}' contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{uniqueName}'"
                            });
                        }

                        try
                        {
                            // The 3D builder takes the raw element and the whole family type, not
                            // ElementRefined and an id, because it works from the element's own
                            // bounding box.
                            var threeDView = Create3DView(doc, elementRefined.Element, uniqueName,
                                threeDViewFamilyType, threeDViewViewTemplate
                                , threeDViewCreationSetting.GetCropOffsetTupleClockWise(), threeDViewCreationSetting.ParameterSetter, threeDViewCreationSetting.IsOrientationEnabled, threeDViewCreationSetting.SelectedViewOrientation);
                            if (threeDView == null)
                            {
                                throw new GlyphException("3D view failed");
                            }
                            uniqueNames.Add(uniqueName);
                            producedViews.Add(threeDView);
                        }
                        catch (GlyphException e)
                        {
                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = elementRefined.Element.Id.ToString(),
                                ElementName = elementRefined.Name,
                                ElementAction = ElementAction.Create3DView,
                                Status = Status.Failed,
                                Notes = e.Message
                            });
                        }
                        catch (Exception e)
                        {
                            // Unlike the other view types, an unexpected exception here is only
                            // logged, so the element's entry and the later elements are still
                            // processed.
                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = elementRefined.Element.Id.ToString(),
                                ElementName = elementRefined.Name,
                                ElementAction = ElementAction.Create3DView,
                                Status = Status.Failed,
                                Notes = e.ToString()
                            });
                        }
                    }

                    // Whatever views were made for this element, from none to four, are recorded
                    // with it.
                    returnVs.Add(new ValueTuple<Element, List<View>>(elementRefined.Element, producedViews));
                }

                // Merges the many small transactions committed inside the group into one undo
                // entry.
                tg.Assimilate();
            }

            // Sorting runs when either the elevation or the plan setting enables it. When an
            // elevation setting exists, its option and parameter name are used even if only the
            // plan setting enabled sorting; otherwise the plan's are used.
            if (elevationViewSettings.ViewCreationSetting != null && elevationViewSettings.ViewCreationSetting.IsSortingOutputEnabled ||
                planViewSettings.ViewCreationSetting != null && planViewSettings.ViewCreationSetting.IsSortingOutputEnabled)
            {
                if (elevationViewSettings.ViewCreationSetting != null)
                {
                    return SortViewsBasedOnSettings(returnVs, elevationViewSettings.ViewCreationSetting.SelectedViewSortingOption, elevationViewSettings.ViewCreationSetting.SelectedSortingParameterName);
                }
                else
                {
                    return SortViewsBasedOnSettings(returnVs, planViewSettings.ViewCreationSetting.SelectedViewSortingOption, planViewSettings.ViewCreationSetting.SelectedSortingParameterName);
                }
            }

            return returnVs;
        }

        /// <summary>
        /// Orders element-and-views pairs by a cleaned parameter value. If any element lacks a
        /// usable value, the whole list is returned unsorted in its input order. Both directions
        /// use AlphaNumericComparer over the parts from ExtractAlphaNumericParts.
        /// </summary>
        private List<(Element element, List<View> producedViews)> SortViewsBasedOnSettings(List<(Element element, List<View> producedViews)> initialInput
            , ViewSortingOption viewSortingOption, string parameterName)
        {
            var tuples = new List<(Element element, List<View> producedViews, string extractedString)>(); ;

            // Extract alphanumeric parts from the parameter
            foreach (var tuple in initialInput)
            {
                // An empty string means the parameter is missing, has no storage type or holds an
                // empty value; any of these stops sorting for every element.
                var parameterValue = GetParameterValue(tuple.element, parameterName);

                if (string.IsNullOrEmpty(parameterValue))
                {
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = $"{-1}",
                        ElementName = $"All",
                        ElementAction = ElementAction.SortingViews,
                        Status = Status.Failed,
                        Notes = "Sorting Views Failed, parameter not found in family"
                    });
                    // Returning early gives back the original list, so a partly built sort list is
                    // discarded rather than returned.
                    return initialInput;
                }

                // Removes every character except ASCII letters and digits, so "A-12.b" becomes
                // "A12b"; a value made only of such symbols becomes an empty string rather than
                // stopping the sort.
                string pattern = @"[^a-zA-Z0-9]";
                string replacement = string.Empty;
                string result = System.Text.RegularExpressions.Regex.Replace(parameterValue, pattern, replacement);

                tuples.Add(new(tuple.element, tuple.producedViews, result));
            }

            // Ascending uses the comparer's order directly.
            if (viewSortingOption == ViewSortingOption.Ascending)
            {
                tuples = tuples
                    .OrderBy(s => ExtractAlphaNumericParts(s.extractedString), new AlphaNumericComparer()).ToList();
            }
            else
            {
                // Descending reverses the ascending result, so elements with equal keys also
                // appear in reverse input order.
                tuples = tuples
                    .OrderBy(s => ExtractAlphaNumericParts(s.extractedString), new AlphaNumericComparer()).Reverse().ToList();
            }

            var returnVs = new List<(Element element, List<View> producedViews)>();
            foreach (var tuple in tuples)
            {
                returnVs.Add(new(tuple.element, tuple.producedViews));
            }

            // A single success entry for the whole sort, with -1 and All in place of a particular
            // element.
            GlyphLogger.Log(new TaskLog
            {
                ElementId = $"{-1}",
                ElementName = $"All",
                ElementAction = ElementAction.SortingViews,
                Status = Status.Success,
                Notes = ""
            });

            return returnVs;
        }

        /// <summary>
        /// Splits a string into runs of digits and runs of non-digits, in order. For example
        /// "Wall12B3" gives ("Wall",0), (null,12), ("B",0), (null,3). A digit run too large for int
        /// fails TryParse and is returned as text with value 0.
        /// </summary>
        static IEnumerable<(string nonDigits, int value)> ExtractAlphaNumericParts(string input)
        {
            var matches = System.Text.RegularExpressions.Regex.Matches(input, @"([^\d]+|\d+)");
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                // Only digit runs can parse here, because non-digit runs never contain digits.
                if (int.TryParse(match.Value, out int value))
                {
                    yield return (null, value);
                }
                else
                {
                    yield return (match.Value, 0);
                }
            }
        }

        /// <summary>
        /// Returns a parameter's value as text for use as a sort key, or an empty string when the
        /// element is null or has no parameter of that name.
        /// </summary>
        public static string GetParameterValue(Element element, string parameterName)
        {
            if (element == null)
            {
                return string.Empty;
            }

            // LookupParameter finds a parameter by display name; if several share a name, the
            // library returns one of them.
            var parameter = element.LookupParameter(parameterName);
            if (parameter == null)
            {
                // Parameter not found, return an empty string
                return string.Empty;
            }

            switch (parameter.StorageType)
            {
                case StorageType.None:
                    return string.Empty;
                // A string parameter that was never set can give null, which the caller treats the
                // same as empty.
                case StorageType.String:
                    return parameter.AsString();
                case StorageType.Integer:
                    int intValue = parameter.AsInteger();
                    return intValue.ToString();
                // Doubles are written in internal units with the current culture's number format,
                // so the key depends on culture and is not a displayed value with units.
                case StorageType.Double:
                    double doubleValue = parameter.AsDouble();
                    return doubleValue.ToString();
                // Element-id parameters give the referenced element's display text rather than the
                // raw id number.
                case StorageType.ElementId:
                    return parameter.AsValueString();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Makes a plan or ceiling plan on the element's level and then, each step in its own
        /// committed transaction: name and template, crop shape from the element, rotation to the
        /// element's orientation, annotation crop, and parameter values. One Transaction object is
        /// started and committed again for every step. On failure only the current step rolls back,
        /// so a view committed by earlier steps stays in the model even though the caller gets an
        /// exception and does not record it.
        /// </summary>
        private View CreatePlanViewByElement(Document doc, ElementRefined elementRefined, string uniqueName, ElementId viewFamilyTypeId, View viewTemplate, (double topOffsetSider, double rightOffsetSide, double bottomOffsetSide, double letOffsetSide) viewCropOffset, GlyphFilterSet glyphParameterSetter, bool isOrientationEnabled, ViewOrientationEnum viewOrientation)
        {
            ViewPlan view = null;

            // SetFailureHandling wraps the new transaction before use; every Start/Commit pair
            // below reuses this one object.
            using (var t = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
            {
                // make the plan
                try
                {
                    t.Start("Create Plan View");
                    // The view family type decides whether a floor plan or a ceiling plan results;
                    // the level comes from the element.
                    view = ViewPlan.Create(doc, viewFamilyTypeId, elementRefined.LevelId);
                    if (view == null)
                    {
                        throw new GlyphException("View Plan Failed");
                    }
                    // Naming can throw if the name is taken or invalid; the unique-name step
                    // before this call is meant to avoid that.
                    view.Name = uniqueName;
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = ((ElementId)view.Id).ToString(),
                        ElementName = view.Name,
                        Status = Status.Success,
                        ElementAction = ElementAction.CreatePlanView
                    });

                    // A template is applied only if the element really is a template view;
                    // otherwise the view keeps its family type's defaults.
                    if (viewTemplate != null && viewTemplate.IsTemplate)
                    {
                        view.ViewTemplateId = viewTemplate.Id;
                    }
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = ((ElementId)view.Id).ToString(),
                        ElementName = view.Name,
                        Status = Status.Success,
                        ElementAction = ElementAction.ViewTemplateApplied
                    });
                    // The view has to exist in a committed state before its crop region and crop
                    // box element can be edited in the next steps.
                    t.Commit();



                    // The crop shape is set before rotating, so the rotation turns the crop
                    // already fitted to the element.
                    t.Start("Set Crop Box");
                    SetCropBox(elementRefined, view, viewCropOffset);
                    t.Commit();

                    // The crop box and its element are read after the crop commit, and RotateView
                    // uses the box centre as the rotation axis for plans.
                    var bbox = view.CropBox;
                    if (bbox == null)
                    {
                        throw new GlyphException("View did not have a bounding box");
                    }
                    // The crop box element is what rotation turns in the orientation step, so a
                    // missing one stops this view.
                    var cropBoxElement = GetViewCropBox(view);
                    if (cropBoxElement == null)
                    {
                        throw new GlyphException("View did not have a crop box");
                    }

                    // Passing a null marker selects the plan path in RotateView, which turns the
                    // view about the crop-box centre.
                    t.Start("Rotate");
                    RotateView(doc, elementRefined, view, null, bbox, cropBoxElement, isOrientationEnabled, viewOrientation, 0, viewCropOffset);
                    t.Commit();

                    // Annotation crop is adjusted only after the final crop shape and rotation are
                    // in place.
                    t.Start("Adjust Annotation Crop");
                    CreateViewsByRoomCommand.AdjustViewAnnotationCrop(view, 0);
                    t.Commit();

                    // Each filter's ParameterName and Input are set on the new view; one failed
                    // parameter is logged as Failed and does not stop the rest.
                    if (glyphParameterSetter != null &&
                        glyphParameterSetter.Filters.Any())
                    {
                        t.Start("Set Parameters");
                        foreach (var parameter in glyphParameterSetter.Filters)
                        {
                            var status = ParameterSetterUtil.SetParameter(view, parameter.ParameterName,
                                parameter.Input, out var notes);

                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = ((ElementId)view.Id).ToString(),
                                ElementName = view.Name,
                                Status = status ? Status.Success : Status.Failed,
                                ElementAction = ElementAction.SetParameter,
                                Notes = $"Parameter Name:{parameter.ParameterName}. {notes}"
                            });

                        }

                        t.Commit();
                    }
                }
                catch (GlyphException e)
                {
                    // Only the transaction of the failing step rolls back; earlier committed steps
                    // remain.
                    if (t.HasStarted())
                        t.RollBack();
                    throw e;
                }
                catch (Exception e)
                {
                    if (t.HasStarted())
                        t.RollBack();
                    // Non-Glyph exceptions are wrapped, so callers see this view type's failure as
                    // a GlyphException and log it without ending the run.
                    throw new GlyphException("Unexpected failure creating Plans:", e);
                }
            }

            return view;
        }

        // create elevation
        private View MakeElevationViews(Document doc, ElementRefined elementRefined, string uniqueName, ElementId viewFamilyTypeId, View viewTemplate, (double topOffsetSider, double rightOffsetSide, double bottomOffsetSide, double letOffsetSide) viewCropOffset, View planView, GlyphFilterSet glyphParameterSetter, bool isOrientationEnabled, ViewOrientationEnum viewOrientation, double elevationMarkerOffset)
        {
            // Places an elevation marker near the element in the given plan view, creates one
            // elevation on it, and then sets far clip, template, rotation, crop and parameters in
            // separate committed transactions. The marker position, the far-clip depth and the
            // rotation centre all come from the same marker point and offset.
            View view = null;
            // The default marker point is one unit from the element's line midpoint along its
            // orientation vector.
            var markerPoint = elementRefined.LineMidpoint + elementRefined.ElOrient;

            // For walls with orientation enabled, the marker goes on the exterior side (along
            // ElOrient) or the interior side (against it), at the setting's offset.
            if (isOrientationEnabled && elementRefined.Element is Wall wall)
            {
                var direction = wall.Orientation;
                direction = viewOrientation == ViewOrientationEnum.Exterior ? elementRefined.ElOrient : elementRefined.ElOrient.Negate();

                // A non-positive offset becomes 1, so the marker never sits on the wall line; for
                // example an offset of 0 puts the marker 1 unit off the midpoint.
                if (elevationMarkerOffset <= 0)
                {
                    elevationMarkerOffset = 1;
                }
                markerPoint = elementRefined.LineMidpoint + direction * (elevationMarkerOffset);
            }

            // For family instances the offset is replaced whatever the orientation settings,
            // because their size drives both marker distance and far clip.
            if (elementRefined.Element is FamilyInstance familyInstance)
            {
                // The instance is measured in the host plan view; if no box results, the default
                // or wall-based point and offset stay as they were.
                var bbox = BoundingBoxUtil.MakeBoundingBoxFromElements(planView, new List<Element> { familyInstance });
                if (bbox != null)
                {
                    var height = bbox.GetHeight();
                    var width = bbox.GetWidth();

                    // With a 3 by 2 footprint the offset becomes 3 and the marker sits 1.5 from
                    // the midpoint along ElOrient, so the far clip of 3 set later reaches past the
                    // instance.
                    elevationMarkerOffset = Math.Max(width, height);
                    // move the point over to far for the elevation marker
                    markerPoint = elementRefined.LineMidpoint + elementRefined.ElOrient * (elevationMarkerOffset / 2.0);
                }
            }

            using (var t = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
            {
                try
                {
                    t.Start("Create elevation View");
                    // 48 is passed as the marker's initial view scale; the family type id must be
                    // an elevation type, as preprocessing checked.
                    var elevationMarker = ElevationMarker.CreateElevationMarker(doc, viewFamilyTypeId, markerPoint, 48);
                    if (elevationMarker == null)
                    {
                        throw new GlyphException("Create elevation failed. Elevation marker is invalid");
                    }
                    // The slot index given to CreateElevation depends on how many views the marker
                    // family allows: 0 when it allows only one, otherwise 1.
                    if (elevationMarker.MaximumViewCount == 1)
                    {
                        view = elevationMarker.CreateElevation(doc, planView.Id, 0);
                    }
                    else
                    {
                        view = elevationMarker.CreateElevation(doc, planView.Id, 1);
                    }

                    if (view == null)
                    {
                        throw new GlyphException("Create elevation failed. Elevation is invalid");
                    }
                    // Naming and logging happen inside the creation transaction, so a naming
                    // failure rolls back the marker and the view together.
                    view.Name = uniqueName;
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = ((ElementId)view.Id).ToString(),
                        ElementName = view.Name,
                        Status = Status.Success,
                        ElementAction = ElementAction.CreateElevationView
                    });
                    t.Commit();

                    // Far clip sets how deep the elevation looks from the marker.
                    t.Start("Change far clip offset");
                    // change far clip offset
                    if (isOrientationEnabled)
                    {
                        // For walls with orientation enabled the depth is the marker offset plus
                        // the wall's thickness. For example an offset of 1 and a type width of 0.5
                        // give 1.5; curtain walls add a fixed 0.6 instead of their width.
                        var clipOffsiteDistance = elevationMarkerOffset;
                        if (elementRefined.Element is Wall { WallType: { } } wallElement)
                        {
                            if (wallElement.WallType.Kind == WallKind.Curtain)
                            {
                                clipOffsiteDistance = elevationMarkerOffset + 0.6;
                            }
                            else
                            {
                                clipOffsiteDistance = elevationMarkerOffset + wallElement.WallType.Width;
                            }
                        }
                        view.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).Set(clipOffsiteDistance);
                    }
                    else if (elementRefined.Element is FamilyInstance instance)
                    {
                        var clipOffsiteDistance = elevationMarkerOffset;
                        // Family instances without orientation enabled use their measured offset,
                        // which is the larger of width and height.
                        view.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).Set(clipOffsiteDistance);
                    }
                    else
                    {
                        // Every other case uses a fixed depth of 2.0 internal length units.
                        view.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).Set(2.0);
                    }
                    t.Commit();

                    // The template is applied after the far clip, so a template that controls far
                    // clipping can override the value just set.
                    t.Start("Change View Template");
                    if (viewTemplate != null && viewTemplate.IsTemplate)
                    {
                        view.ViewTemplateId = viewTemplate.Id;
                    }
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = ((ElementId)view.Id).ToString(),
                        ElementName = view.Name,
                        Status = Status.Success,
                        ElementAction = ElementAction.ViewTemplateApplied
                    });
                    t.Commit();

                    // The crop box and its element are checked before rotating; a view without
                    // them stops here and the steps already committed remain.
                    var bbox = view.CropBox;
                    if (bbox == null)
                    {
                        throw new GlyphException("View did not have a bounding box");
                    }
                    var cropBoxElement = GetViewCropBox(view);
                    if (cropBoxElement == null)
                    {
                        throw new GlyphException("View did not have a crop box");
                    }

                    // For elevations the marker, not the view, is rotated, about the marker point;
                    // markerPoint is passed so family instances rotate about their own marker
                    // location.
                    t.Start("Rotate");
                    RotateView(doc, elementRefined, view, elevationMarker, bbox, cropBoxElement, isOrientationEnabled, viewOrientation, elevationMarkerOffset, viewCropOffset, markerPoint);
                    t.Commit();


                    // The crop is set after rotation, using the elevation crop builder because
                    // this view's type is Elevation.
                    t.Start("Set Crop Box");
                    SetCropBox(elementRefined, view, viewCropOffset);
                    t.Commit();

                    if (glyphParameterSetter != null &&
                        glyphParameterSetter.Filters.Any())
                    {
                        t.Start("Set Parameters");
                        foreach (var parameter in glyphParameterSetter.Filters)
                        {
                            var status = ParameterSetterUtil.SetParameter(view, parameter.ParameterName,
                                parameter.Input, out var notes);

                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = ((ElementId)view.Id).ToString(),
                                ElementName = view.Name,
                                Status = status ? Status.Success : Status.Failed,
                                ElementAction = ElementAction.SetParameter,
                                Notes = $"Parameter Name:{parameter.ParameterName}. {notes}"
                            });
                        }

                        t.Commit();
                    }
                }
                catch (GlyphException e)
                {
                    if (t.HasStarted())
                        t.RollBack();
                    throw e;
                }
                catch (Exception e)
                {
                    if (t.HasStarted())
                        t.RollBack();
                    throw new GlyphException("Unexpected failure creating Elevation:", e);
                }
            }

            return view;
        }

        /// <summary>
        /// Creates an isometric 3D view with the given name and template, then boxes it around the
        /// element's model bounding box widened by the crop offsets. It then hides section box
        /// elements, optionally aims the camera at a wall, and sets parameters. Each step commits
        /// on its own, and an element with no bounding box gets a view with no section box.
        /// </summary>
        private View Create3DView(Document doc, Element element, string uniqueName, ViewFamilyType viewFamilyType,
            View viewTemplate, (double topOffsetSider, double rightOffsetSide, double bottomOffsetSide, double letOffsetSide) viewCropOffset, GlyphFilterSet glyphParameterSetter, bool isOrientationEnabled, ViewOrientationEnum viewOrientation)
        {
            using (var t = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
            {
                try
                {
                    t.Start("Create 3D View");
                    // The whole family type is passed in, and only its Id is used here.
                    var view3D = View3D.CreateIsometric(doc, viewFamilyType.Id);

                    if (view3D == null)
                    {
                        throw new GlyphException("Unable to create room plan view.");
                    }

                    view3D.Name = uniqueName;
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = FamilyElementUtil.GetElementIdInteger(view3D.Id).ToString(),
                        ElementName = view3D.Name,
                        ElementAction = ElementAction.Create3DView,
                        Status = Status.Success
                    });

                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = FamilyElementUtil.GetElementIdInteger(view3D.Id).ToString(),
                        ElementName = view3D.Name,
                        ElementAction = ElementAction.NameChanged,
                        Status = Status.Success
                    });

                    if (viewTemplate != null && viewTemplate.IsTemplate)
                    {
                        view3D.ViewTemplateId = viewTemplate.Id;
                    }
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = FamilyElementUtil.GetElementIdInteger(view3D.Id).ToString(),
                        ElementName = view3D.Name,
                        ElementAction = ElementAction.ViewTemplateApplied,
                        Status = Status.Success
                    });

                    // The view, name and template are committed before the section box is worked
                    // out from the element.
                    t.Commit();

                    // create view crop
                    var bounds = element.get_BoundingBox(null);
                    // Returning here keeps the committed view without a section box; the caller
                    // still records it as produced.
                    if (bounds == null)
                    {
                        return view3D;
                    }

                    // extend box
                    double topOffsetVal = viewCropOffset.topOffsetSider;
                    double rightOffsetVal = viewCropOffset.rightOffsetSide;
                    double bottomOffsetVal = viewCropOffset.bottomOffsetSide;
                    double leftOffsetVal = viewCropOffset.letOffsetSide;

                    // Offsets follow the box's own transform axes: top and bottom along BasisY,
                    // right and left along BasisX; the vertical extent is never changed.
                    var topOffset = bounds.Transform.BasisY * topOffsetVal;
                    var rightOffset = bounds.Transform.BasisX * rightOffsetVal;

                    var bottomOffset = bounds.Transform.BasisY * bottomOffsetVal;
                    var leftOffset = bounds.Transform.BasisX * leftOffsetVal;

                    // Max grows by top and right and Min shrinks by bottom and left. With an
                    // identity transform and all offsets 1, a box from (0,0,0) to (4,2,3) becomes
                    // (-1,-1,0) to (5,3,3).
                    bounds.Max = bounds.Max + topOffset + rightOffset;
                    bounds.Min = bounds.Min - bottomOffset - leftOffset;

                    t.Start("Set Crop Box");
                    // The section box is applied in model coordinates from the element's bounding
                    // box, not from a crop region shape like the plan and elevation views.
                    view3D.SetSectionBox(bounds);
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = FamilyElementUtil.GetElementIdInteger(view3D.Id).ToString(),
                        ElementName = view3D.Name,
                        ElementAction = ElementAction.SetCropBox,
                        Status = Status.Success
                    });
                    t.Commit();

                    t.Start("Hide Section Boxes");
                    // Hiding section box elements in the new view runs in its own transaction, and
                    // any error inside it is swallowed.
                    HideAllSectionBoxes(view3D);
                    t.Commit();

                    // Only walls change the camera; for other elements SetViewCamera returns at
                    // once and the default isometric camera stays.
                    if (isOrientationEnabled)
                    {
                        t.Start("Set view camera");
                        SetViewCamera(view3D, element, viewOrientation);
                        t.Commit();
                    }

                    if (glyphParameterSetter != null && glyphParameterSetter.Filters.Any())
                    {
                        t.Start("Set Parameters");
                        foreach (var parameter in glyphParameterSetter.Filters)
                        {
                            var status = ParameterSetterUtil.SetParameter(view3D, parameter.ParameterName,
                                parameter.Input, out var notes);

                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = FamilyElementUtil.GetElementIdInteger(view3D.Id).ToString(),
                                ElementName = view3D.Name,
                                Status = status ? Status.Success : Status.Failed,
                                ElementAction = ElementAction.SetParameter,
                                Notes = $"Parameter Name:{parameter.ParameterName}. {notes}"
                            });
                        }

                        t.Commit();
                    }

                    // Returning inside the using block still disposes the transaction after its
                    // last commit.
                    return view3D;
                }
                catch (GlyphException e)
                {
                    if (t.HasStarted())
                        t.RollBack();
                    throw e;
                }
                catch (Exception e)
                {
                    if (t.HasStarted())
                        t.RollBack();
                    throw new GlyphException("Unexpected failure creating 3d view:", e);
                }
            }
        }

        /// <summary>
        /// Points the 3D camera at a wall from one side, picked by the orientation setting and the
        /// wall's Flipped flag. Any error is swallowed and the view keeps its default camera.
        /// </summary>
        private static void SetViewCamera(View3D view, Element element, ViewOrientationEnum viewOrientation)
        {
            try
            {
                // Only walls with a location curve can be aimed at; anything else leaves the
                // camera unchanged.
                if (element is not Wall wall || wall.Location is not LocationCurve lc || lc.Curve is null)
                    return;

                var p0 = lc.Curve.GetEndPoint(0);
                var p1 = lc.Curve.GetEndPoint(1);
                XYZ dir = (p1 - p0).Normalize();

                // The wall's direction is negated in two cases: an unflipped wall when Exterior is
                // chosen, and a flipped wall when Interior is chosen. The perpendicular derived
                // next then points to the opposite side.
                if (viewOrientation == ViewOrientationEnum.Exterior)
                {
                    if (!wall.Flipped)
                        dir = dir.Negate();
                }
                else
                {
                    if (wall.Flipped)
                        dir = dir.Negate();
                }

                // Always compute a proper horizontal right vector
                var right = new XYZ(-dir.Y, dir.X, 0).Normalize();

                // The camera aims at the midpoint of the wall's location line, which sits at the
                // line's height.
                XYZ wallMid = (p0 + p1) / 2.0;

                // The eye is placed 10 units back along the perpendicular, 5 units up, and 2 units
                // along the wall direction, because rotating the perpendicular once more and
                // scaling by -2 gives plus twice the horizontal direction.
                double distFromWall = 10.0;
                double horizontalOffset = -2;
                XYZ horizontalShift = new XYZ(-right.Y, right.X, 0).Normalize() * horizontalOffset;
                XYZ verticalOffset = new XYZ(0, 0, 5);

                // For a wall from (0,0,0) to (10,0,0) with dir (1,0,0), right is (0,1,0), so eye =
                // (5,0,0) - (0,10,0) + (2,0,0) + (0,0,5) = (7,-10,5), looking toward (5,0,0).
                XYZ eye = wallMid - (right * distFromWall) + horizontalShift + verticalOffset;
                XYZ viewDir = (wallMid - eye).Normalize();

                XYZ right0 = XYZ.BasisZ;
                // (Z × v) × v equals v·vz − Z, which is always perpendicular to the view
                // direction; its Z part vz² − 1 is never positive, so the next step flips it to
                // point upward.
                XYZ up = right0.CrossProduct(viewDir).CrossProduct(viewDir).Normalize();
                if (up.Z < 0) up = -up;
                // Eye, up and forward vectors define the camera; forward is the unit vector from
                // the eye to the wall midpoint.
                view.SetOrientation(new ViewOrientation3D(eye, up, viewDir));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Hides every section box element that the view's collector returns; any exception,
        /// including one from HideElements, is swallowed so the 3D view is still returned.
        /// </summary>
        private static void HideAllSectionBoxes(View view)
        {
            try
            {
                List<ElementId> elementsToToggle = new List<ElementId>();

                // A collector limited to the view id returns only elements visible in that view,
                // here narrowed to section box instances.
                var collector = new FilteredElementCollector(view.Document, view.Id);
                ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_SectionBox);
                var sectionBoxes = collector.WherePasses(filter).WhereElementIsNotElementType().ToElements().ToList();

                foreach (var element in sectionBoxes)
                {
                    elementsToToggle.Add(element.Id);
                }

                if (elementsToToggle.Any())
                {
                    view.HideElements(elementsToToggle);
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Replaces a plan's crop with a rectangle around a wall: its length along the wall
        /// direction and its thickness along the wall orientation, each side pushed out by the
        /// matching offset. For a wall of length 10 and width 1 centred at the origin along X with
        /// orientation +Y, the corners are (-5,-0.5), (-5,0.5), (5,0.5) and (5,-0.5); offsets of 1
        /// on every side make them (-6,-1.5), (-6,1.5), (6,1.5) and (6,-1.5).
        /// </summary>
        public static void SetCropBoxFloorPlanBasedOnViewOrientation(View view, Wall wall, XYZ midPoint, Curve wallCurve, ViewOrientationEnum viewOrientation, (double topOffsetSider, double rightOffsetSide, double bottomOffsetSide, double letOffsetSide) planOffsetTb)
        {
            CurveLoop curveLoopCropBox = new CurveLoop();

            try
            {
                // Direction and Length come from the curve passed in, and the thickness from
                // wall.Width.
                var wallDirection = wallCurve.Direction();
                var wallOrientation = wall.Orientation;

                var wallWidth = wall.Width;
                // p1 and p2 sit at the wall's start side, p3 and p4 at its end side; p1 and p4 lie
                // on the side opposite to the orientation, p2 and p3 on the oriented side.
                var p1 = XYZUtil.MovePointByVectorAndDistance(midPoint, wallDirection, -wallCurve.Length / 2);
                p1 = XYZUtil.MovePointByVectorAndDistance(p1, wallOrientation, -wallWidth / 2);

                var p2 = XYZUtil.MovePointByVectorAndDistance(midPoint, wallDirection, -wallCurve.Length / 2);
                p2 = XYZUtil.MovePointByVectorAndDistance(p2, wallOrientation, wallWidth / 2);

                var p3 = XYZUtil.MovePointByVectorAndDistance(midPoint, wallDirection, wallCurve.Length / 2);
                p3 = XYZUtil.MovePointByVectorAndDistance(p3, wallOrientation, wallWidth / 2);

                var p4 = XYZUtil.MovePointByVectorAndDistance(midPoint, wallDirection, wallCurve.Length / 2);
                p4 = XYZUtil.MovePointByVectorAndDistance(p4, wallOrientation, -wallWidth / 2);

                IList<XYZ> pointsOfLines;

                // When all four offsets are zero the rectangle hugs the wall exactly.
                if (planOffsetTb.topOffsetSider != 0 || planOffsetTb.rightOffsetSide != 0 || planOffsetTb.bottomOffsetSide != 0 || planOffsetTb.letOffsetSide != 0)
                {
                    double topOffset = planOffsetTb.topOffsetSider;
                    double rightOffset = planOffsetTb.rightOffsetSide;
                    double bottomOffset = planOffsetTb.bottomOffsetSide;
                    double letOffset = planOffsetTb.letOffsetSide;

                    // Left pushes the start corners back along the wall, right pushes the end
                    // corners forward, top pushes the oriented side out, and bottom pushes the
                    // opposite side out.
                    p1 = XYZUtil.MovePointByVectorAndDistance(p1, wallDirection.Negate(), letOffset);
                    p1 = XYZUtil.MovePointByVectorAndDistance(p1, wallOrientation.Negate(), bottomOffset);

                    p2 = XYZUtil.MovePointByVectorAndDistance(p2, wallDirection.Negate(), letOffset);
                    p2 = XYZUtil.MovePointByVectorAndDistance(p2, wallOrientation, topOffset);

                    p3 = XYZUtil.MovePointByVectorAndDistance(p3, wallDirection, rightOffset);
                    p3 = XYZUtil.MovePointByVectorAndDistance(p3, wallOrientation, topOffset);

                    p4 = XYZUtil.MovePointByVectorAndDistance(p4, wallDirection, rightOffset);
                    p4 = XYZUtil.MovePointByVectorAndDistance(p4, wallOrientation.Negate(), bottomOffset);
                }

                // Repeating p1 closes the loop, so the loop below makes exactly four lines.
                pointsOfLines = new List<XYZ>() { p1, p2, p3, p4, p1 };

                // An exception while building the loop is caught, leaving only the lines appended
                // before it; the loop is then still passed on to SetCropShape.
                for (int i = 0; i < pointsOfLines.Count() - 1; i++)
                {
                    Line boundLine = Line.CreateBound(pointsOfLines[i], pointsOfLines[i + 1]);
                    curveLoopCropBox.Append(boundLine);
                }
            }
            catch (Exception e)
            {

            }

            if (curveLoopCropBox == null)
            {
                return;
            }

            try
            {
                // The crop must be active and visible before the region shape manager accepts a
                // new shape; a failure here is rethrown to the caller.
                view.CropBoxVisible = true;
                view.CropBoxActive = true;

                ViewCropRegionShapeManager viewCRSmanager = view.GetCropRegionShapeManager();
                viewCRSmanager.SetCropShape(curveLoopCropBox);
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Builds a crop loop from the element and the four offsets and applies it as the view's
        /// crop shape. Elevation views use the elevation crop builder and every other view type
        /// uses the plan crop builder. A null loop or a rejected shape is logged and thrown, and
        /// the caller's transaction then rolls back that crop step.
        /// </summary>
        public static void SetCropBox(ElementRefined elementRefined, View view, (double topOffsetSider, double rightOffsetSide, double bottomOffsetSide, double letOffsetSide) viewCropOffset)
        {
            CurveLoop curveLoopCropBox = null;

            // Ceiling plans count as non-elevation here, so they get the same plan crop as floor
            // plans.
            if (view.ViewType != Autodesk.Revit.DB.ViewType.Elevation)
            {
                curveLoopCropBox = ElementRefined.MakePlanCrop(elementRefined.Element, viewCropOffset);
            }
            else
            {
                curveLoopCropBox = ElementRefined.MakeElementRefinedElevationCrop(elementRefined, viewCropOffset);
            }

            // The crop is activated and made visible before the shape is set, because the shape
            // manager works on the active crop.
            if (curveLoopCropBox != null)
            {
                try
                {
                    view.CropBoxVisible = true;
                    view.CropBoxActive = true;

                    ViewCropRegionShapeManager viewCRSmanager = view.GetCropRegionShapeManager();
                    viewCRSmanager.SetCropShape(curveLoopCropBox);
                }
                catch (Exception e)
                {
                    // A shape the API rejects, for example a loop that is not closed, is logged
                    // with the element's name and rethrown.
                    GlyphLogger.Log(new TaskLog
                    {
                        Name = elementRefined.Name,
                        Status = Status.Failed,
                        ElementAction = ElementAction.SetCropBox,
                        Notes = "Unable to crop view. Crop region curves were invalid."
                    });
                    throw e;
                }
            }
            else
            {
                // A null loop means the builder could not fit a crop to this element; the log
                // entry and exception share one message.
                GlyphLogger.Log(new TaskLog
                {
                    Name = elementRefined.Name,
                    Status = Status.Failed,
                    ElementAction = ElementAction.SetCropBox,
                    Notes = "Unable to crop view. Crop region curves were invalid."
                });
                throw new GlyphException("Unable to crop view. Crop region curves were invalid.");
            }
        }

        /// <summary>
        /// Turns a new view to line up with the element's orientation vector. Plans and ceiling
        /// plans rotate the view about its crop-box centre, and elevations rotate their marker
        /// about the marker point. For walls with orientation enabled, plans then turn the crop
        /// again and reshape it around the wall.
        /// </summary>
        private void RotateView(Document doc, ElementRefined elementRefined, View view, ElevationMarker elevationMarker,
            BoundingBoxXYZ bbox, Element cropBoxElement, bool isOrientationEnabled, ViewOrientationEnum viewOrientation, double elevationMarkerOffset, (double topOffsetSider, double rightOffsetSide, double bottomOffsetSide, double letOffsetSide) viewCropOffset, XYZ elevationMarketPoint = null)
        {
            var oX = Math.Round(elementRefined.ElOrient.X, 6);
            var oY = Math.Round(elementRefined.ElOrient.Y, 6);
            // The base angle makes the orientation vector map to "down": ElOrient (0,-1) gives
            // -π/2 + π/2 = 0, so no turn, and ElOrient (1,0) gives π/2.
            double angle = Math.Atan2(elementRefined.ElOrient.Y, elementRefined.ElOrient.X) + Math.PI / 2;

            // Both the box and the crop element must be missing for this early return; the callers
            // check each one before calling.
            if (bbox == null && cropBoxElement == null)
            {
                return;
            }

            // For ElOrient rounding to (-1,0), atan2 gives π and the angle is about 4.7123. If the
            // Y part is a tiny negative number or negative zero, atan2 gives about -π and the
            // angle about -1.5708 instead. This check replaces that with 4.712388980384681 so both
            // cases turn the same way.
            if (!angle.ToString().StartsWith("4.7123") && oX == -1 && oY == 0)
            {
                angle = 4.712388980384681;
            }

            XYZ rootPoint = null;

            // Plans and ceiling plans rotate about the crop-box centre; only elevations use points
            // taken from the element.
            if (view.ViewType != Autodesk.Revit.DB.ViewType.Elevation)
            {
                rootPoint = 0.5 * (bbox.Max + bbox.Min);
            }
            else
            {
                // The default pivot for elevations matches the default marker point in
                // MakeElevationViews: one unit from the midpoint along ElOrient.
                rootPoint = elementRefined.LineMidpoint + elementRefined.ElOrient;
                if (isOrientationEnabled && elementRefined.Element is Wall wall)
                {
                    var direction = viewOrientation == ViewOrientationEnum.Exterior
                        ? elementRefined.ElOrient
                        : elementRefined.ElOrient.Negate();
                    // With orientation enabled for a wall, the pivot is the same offset point that
                    // MakeElevationViews used for the marker, so the marker turns in place.
                    rootPoint = elementRefined.LineMidpoint + (direction * (elevationMarkerOffset));

                    // An interior elevation takes its angle from the reversed orientation; for
                    // ElOrient (0,1) that gives 0 rather than π for the exterior side.
                    if (viewOrientation == ViewOrientationEnum.Interior)
                    {
                        angle = Math.Atan2(elementRefined.ElOrient.Negate().Y, elementRefined.ElOrient.Negate().X) + Math.PI / 2;
                    }
                }
                else if (elementRefined.Element is FamilyInstance)
                {
                    // For family instances the pivot is the marker point passed in, which already
                    // includes their size-based offset.
                    rootPoint = elevationMarketPoint;
                }
            }

            // The axis is vertical through the pivot, so only the heading changes.
            var axis = Line.CreateBound(rootPoint,
                rootPoint + XYZ.BasisZ);
            try
            {
                view.CropBoxVisible = true;
                view.CropBoxActive = true;
                // A null marker identifies the plan path; in that path, for walls with orientation
                // enabled, the crop is then reworked by RotateViewToMatchOrientationSetting.
                if (elevationMarker == null)
                {
                    RotateView(doc, view, angle, axis);
                    if (isOrientationEnabled)
                    {
                        if (elementRefined.Element is Wall)
                        {
                            RotateViewToMatchOrientationSetting(view, elementRefined, viewOrientation, viewCropOffset);
                        }
                    }
                }
                else
                {
                    // Rotating the marker turns the elevation hosted on it.
                    RotateView(doc, elevationMarker, angle, axis);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Rotates an element about an axis in fixed steps of 0.15707963267948966 radians while
        /// more than one step remains, then by the remainder if it is not within 0.001 of zero. For
        /// example 1.0 becomes six steps of about 0.157 and one last turn of about 0.058. A
        /// negative angle skips the loop and turns in a single call.
        /// </summary>
        public static void RotateView(Document doc, Element elementToRotate, double angle, Line axis)
        {
            //// rotate the crop box
            while (angle > 0.15707963267948966)
            {
                // Each step is its own RotateElement call on the same element and axis, so the
                // calls add up to the whole angle.
                double intervalAngle = 0.15707963267948966;
                angle = angle - intervalAngle;
                ElementTransformUtils.RotateElement(doc, elementToRotate.Id, axis, intervalAngle);
            }

            var tolerance = 0.001;
            // A remainder within the tolerance is dropped, so a rotation that lands almost exactly
            // on a whole step adds no tiny extra turn.
            if (!RalveZo.Common.Math.Math.IsAlmostEqual(angle, 0, tolerance))
            {
                ElementTransformUtils.RotateElement(doc, elementToRotate.Id, axis, angle);
            }
        }

        /// <summary>
        /// For walls only, turns the plan's crop box element about the wall midpoint to face the
        /// chosen side, then replaces the crop shape with a rectangle around the wall and its
        /// offsets. Anything other than a wall with a location curve and a wall type returns with
        /// no change.
        /// </summary>
        public static void RotateViewToMatchOrientationSetting(View view, ElementRefined elementRefined, ViewOrientationEnum viewOrientation, (double topOffsetSider, double rightOffsetSide, double bottomOffsetSide, double letOffsetSide) viewCropOffset)
        {
            // Both patterns must match: the location must be a curve and the element a wall with a
            // WallType; otherwise the method returns before making any change.
            if (elementRefined.Element.Location is not LocationCurve { Curve: { } wallCurve } || elementRefined.Element is not Wall { WallType: not null } wall) return;
            view.CropBoxVisible = true;
            var wallWidth = wall.WallType.Width;

            // get line center to match wall
            var wallMidPoint = wallCurve.Evaluate(0.5, true);
            // rotate axis is vertical at wall midpoint
            var cropElement = GetViewCropBox(view);
            var rotationAxis =
                Line.CreateBound(wallMidPoint, wallMidPoint + XYZ.BasisZ);

            // calculate rotation angle based on CW or CCW extrusion line
            double angle = 0;


            // Exterior uses atan2 of ElOrient plus π/2 for flipped walls and minus π/2 otherwise.
            // For ElOrient (0,1) on an unflipped wall that gives π/2 - π/2 = 0.
            if (viewOrientation == ViewOrientationEnum.Exterior)
            {
                angle = wall.Flipped ?
                    Math.Atan2(elementRefined.ElOrient.Y, elementRefined.ElOrient.X) + Math.PI / 2 :
                    Math.Atan2(elementRefined.ElOrient.Y, elementRefined.ElOrient.X) + -Math.PI / 2;
            }
            else
            {
                // Interior starts from the same base angle as exterior and then adds π, so it
                // faces the opposite side; the same unflipped (0,1) wall turns by π.
                angle = wall.Flipped ?
                   Math.Atan2(elementRefined.ElOrient.Y, elementRefined.ElOrient.X) + Math.PI / 2 :
                   Math.Atan2(elementRefined.ElOrient.Y, elementRefined.ElOrient.X) + -Math.PI / 2;
                angle += Math.PI;
            }

            // rotate the crop box
            ElementTransformUtils.RotateElement(view.Document, cropElement.Id, rotationAxis, angle);

            // The crop is rebuilt around the wall after the turn, so the wall's own geometry sets
            // the final crop, not the rotated box.
            SetCropBoxFloorPlanBasedOnViewOrientation(view, wall, wallMidPoint, wallCurve, viewOrientation, viewCropOffset);
        }

        /// <summary>
        /// Finds a view's crop box element: a parameter filter picks elements whose ID_PARAM equals
        /// the view's id, the view itself is excluded, and the first one left is returned, or null
        /// if none.
        /// </summary>
        public static Element GetViewCropBox(View view)
        {
            // The rule compares the element id parameter with the view's id using a numeric
            // equality test.
            var param = new ParameterValueProvider(new ElementId(BuiltInParameter.ID_PARAM));
            var rule = new FilterElementIdRule(param, new FilterNumericEquals(), view.Id);

            var elementParameterFilter = new ElementParameterFilter(rule);
            var elements = new FilteredElementCollector(view.Document).WherePasses(elementParameterFilter).ToElements();
            // Ids are compared as integers from GetElementIdInteger, so the view itself is skipped
            // whatever form its ElementId takes.
            return elements.Where(a => FamilyElementUtil.GetElementIdInteger(a.Id) != FamilyElementUtil.GetElementIdInteger(view.Id)).FirstOrDefault();
        }
    }
}
