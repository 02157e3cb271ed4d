/*
 * Creates Revit views for every pairing of a selected level with a selected scope box.
 * SettingsPreprocessor splits the selection into levels and scope boxes, turns each enabled view
 * type setting into a tuple of resolved Revit elements, and throws a logged GlyphException at the
 * first unusable setting. Execute passes those tuples to MakeScopeBoxViewList, which loops over
 * level × scope box inside one transaction group. For each view type whose tuple is filled, it
 * builds unique names and calls the matching Make… method, which creates, names, templates,
 * scope-box-binds and parameterises the views in committed stages. Most failures are logged per
 * view type and skipped, and each pair comes back as one GlyphElementUnit.
 */
#region Namespaces
using Autodesk.Revit.Attributes;
using RalveZo.Common;
using RalveZo.Common.Math;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Views;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.Revit.Commands.General.ParameterSetter;
using RalveZo.Glyph.Revit.Commands.Views.Helpers;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using DB = Autodesk.Revit.DB;
#endregion

namespace RalveZo.Glyph.Revit.Commands.Views
{
    /// <summary>
    /// Manual mode lets the command open and commit its own TransactionGroup and Transactions,
    /// which MakeScopeBoxViewList and every Make… method rely on.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class CreateViewsByScopeBoxCommand : GlyphExternalCommand
    {
        public CreateViewsByScopeBoxCommand() { }

        /// <summary>
        /// Validates the selection and settings and returns a fixed nine-item tuple. Item1 holds
        /// the levels and Item2 the scope boxes. Items 3 and 4 are plan and RCP as (setting, type,
        /// parent view, template). Items 5 to 7 are elevation, section and 3D as (setting, type,
        /// template). Items 8 and 9 are structural plan and area plan in the four-item form. A view
        /// type with no enabled setting stays at its default, with every item null, and
        /// MakeScopeBoxViewList reads that as "skip this type". Every failure writes a TaskLog
        /// first and then throws a GlyphException.
        /// </summary>
        private (List<DB.Level>, List<DB.Element>, (ViewCreationSetting, DB.ViewFamilyType, DB.View, DB.View), (ViewCreationSetting, DB.ViewFamilyType, DB.View, DB.View), (ViewCreationSetting, DB.ViewFamilyType, DB.View), (ViewCreationSetting, DB.ViewFamilyType, DB.View), (ViewCreationSetting, DB.ViewFamilyType, DB.View), (ViewCreationSetting, DB.ViewFamilyType, DB.View, DB.View), (ViewCreationSetting, DB.ViewFamilyType, DB.View, DB.View)) SettingsPreprocessor(DB.Document doc, IGlyphTaskSettings taskSettings, List<GlyphElementUnit> glyphElementUnits)
        {
            #region Checks
            // An empty or null selection is reported as SuccessSeeNotes rather than as a failure,
            // because there is simply nothing to do.
            if (glyphElementUnits == null || !glyphElementUnits.Any())
            {
                // Each check logs before it throws, so the note reaches the task log. Execute
                // rethrows every GlyphException with Status.Failed, so the status chosen here
                // survives only in this log entry.
                GlyphLogger.Log(new TaskLog()
                {
                    Status = Status.SuccessSeeNotes,
                    Notes = "No elements selected.",
                });
                throw new GlyphException(Status.SuccessSeeNotes, "No elements selected.");
            }

            // Check if taskSettings is null
            if (taskSettings is not ViewCreationSettings viewSettings)
            {
                // The is-not pattern also fails for a null taskSettings, so a missing settings
                // object and a settings object of another type both end here with Failed.
                GlyphLogger.Log(new TaskLog()
                {
                    Status = Status.Failed,
                    Notes = "Task settings were not found.",
                });
                throw new GlyphException(Status.Failed, "Task settings were not found.");
            }

            // Check that any view type settings were chosen
            var viewCreationSettings = viewSettings.AllViewCreationSettings.Where(x => x.MakeView).ToList();
            // viewCreationSettings holds every enabled setting but is used only for this emptiness
            // check. The per-type blocks below look their settings up again from
            // AllViewCreationSettings.
            if (viewSettings == null || !viewCreationSettings.Any())
            {
                GlyphLogger.Log(new TaskLog()
                {
                    Status = Status.SuccessSeeNotes,
                    Notes = "No view type settings were chosen.",
                });
                throw new GlyphException(Status.SuccessSeeNotes, "No view type settings were chosen.");
            }

            // Check if any levels or scope boxes were selected
            var uniqueLevelsAndScopeBoxes = glyphElementUnits.SelectMany(u => u.InputUniqueIds).Distinct().ToArray();
            // The InputUniqueIds of all units are flattened and de-duplicated, so an element
            // picked in several units is resolved only once. For example, units holding [A, B] and
            // [B, C] give [A, B, C].
            if (uniqueLevelsAndScopeBoxes == null || !uniqueLevelsAndScopeBoxes.Any())
            {
                GlyphLogger.Log(new TaskLog()
                {
                    Status = Status.SuccessSeeNotes,
                    Notes = "No levels or scope boxes were selected.",
                });
                throw new GlyphException(Status.SuccessSeeNotes, "No levels or scope boxes were selected.");
            }

            // Split apart levels and scoped boxes.
            List<DB.Level> levels = new List<DB.Level>();
            List<DB.Element> scopeBoxes = new List<DB.Element>();
            foreach (var unId in uniqueLevelsAndScopeBoxes)
            {
                // A unique id that does not resolve gives null. Null fails the Level test, reaches
                // the else branch and throws on Category inside the try, so it is dropped without
                // a log entry.
                var element = doc.GetElement(unId);
                if (element is DB.Level level)
                {
                    levels.Add(level);
                }
                else
                {
                    // Any element that is neither a Level nor in the scope box category
                    // (OST_VolumeOfInterest) is skipped silently. Elements without a category
                    // throw on Category.Id, and the empty catch turns that into the same skip.
                    try
                    {
                        // The category id is turned into an int so it can be compared with the
                        // BuiltInCategory enum value cast to int.
                        var categoryId = FamilyElementUtil.GetElementIdInteger(element.Category.Id);
                        if (categoryId == (int)DB.BuiltInCategory.OST_VolumeOfInterest)
                        {
                            scopeBoxes.Add(element);                            
                        }
                    }
                    catch
                    {
                        // Do nothing.
                    }
                }
            }

            // Check on levels
            if (!levels.Any())
            {
                // Both lists must be non-empty, because every view is made for a level and scope
                // box pair. An empty list here means the selection held only unusable elements,
                // which is reported as Failed.
                GlyphLogger.Log(new TaskLog()
                {
                    Status = Status.Failed,
                    Notes = "No levels selected are valid.",
                });
                throw new GlyphException(Status.Failed, "No levels selected are valid.");
            }

            // Check on scope boxes
            if (!scopeBoxes.Any())
            {
                GlyphLogger.Log(new TaskLog()
                {
                    Status = Status.Failed,
                    Notes = "No scopeboxes selected are valid.",
                });
                throw new GlyphException(Status.Failed, "No scopeboxes selected are valid.");
            }

            // Verity plan view type exists.
            (ViewCreationSetting rootSetting1, DB.ViewFamilyType viewFamilyType1, DB.View parentView1, DB.View viewTemplate1) planSettings = default;
            // Only the first enabled Plan setting is used, and any further enabled Plan settings
            // are ignored. If none is enabled, planSettings keeps its default of four nulls and no
            // plans are made.
            var viewCreationSetting1 = viewSettings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.Plan);
            if (viewCreationSetting1 != null)
            {
                // A null type id, and an id that resolves to something other than a
                // ViewFamilyType, both fail here. The pattern variable planViewFamilyType is
                // definitely assigned only past this guard, which is why the code below can use
                // it.
                if (viewCreationSetting1.ViewFamilyTypeId == null ||
                    !(doc.GetElement(viewCreationSetting1.ViewFamilyTypeId) is DB.ViewFamilyType planViewFamilyType))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        Status = Status.Failed,
                        Notes = "Plan view family type selected is invalid.",
                    });
                    throw new GlyphException(Status.Failed, "Plan view family type selected is invalid.");
                }
                // The type must belong to the Revit view family that ViewTypeToRevitViewFamilyName
                // gives for the setting's ViewType. This stops, for example, a section type being
                // used to create plans.
                if (!planViewFamilyType.FamilyName.Equals(viewCreationSetting1.ViewType.ViewTypeToRevitViewFamilyName()))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        ElementAction = ElementAction.CreatePlanView,
                        Status = Status.Failed,
                        Notes = $"View family type is not valid to create {viewCreationSetting1.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    });
                    throw new GlyphException(Status.Failed, $"View family type is not valid to create {viewCreationSetting1.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
                }
                // Duplicate mode needs no parent, so the third item is null. The template is
                // resolved with an as-cast and becomes null when the id is missing or not a view.
                if (viewCreationSetting1.CreationModeSelected == ViewCreationMode.Duplicate)
                {
                    planSettings = (viewCreationSetting1, planViewFamilyType, null, doc.GetElement(viewCreationSetting1.ViewTemplate) as DB.View);
                }
                // Dependent and Callout both need a parent view that Revit allows to be duplicated
                // as dependent. A mode other than Duplicate, Dependent or Callout leaves
                // planSettings at its default, so no plans are made.
                if (viewCreationSetting1.CreationModeSelected == ViewCreationMode.Dependent || viewCreationSetting1.CreationModeSelected == ViewCreationMode.Callout)
                {
                    // The parent fails when its id does not resolve to a View, or when
                    // CanViewBeDuplicated(AsDependent) is false.
                    if (doc.GetElement(viewCreationSetting1.ParentViewIdSelected) is not DB.View parentView || !parentView.CanViewBeDuplicated(DB.ViewDuplicateOption.AsDependent))
                    {
                        GlyphLogger.Log(new TaskLog()
                        {
                            Status = Status.Failed,
                            Notes = "Parent view selected is invalid.",
                        });
                        throw new GlyphException(Status.Failed, "Parent view selected is invalid.");
                    }
                    // This parent is only a starting point. MakePlanViews replaces it with another
                    // view when it is on a different level from the one being processed.
                    planSettings = (viewCreationSetting1, planViewFamilyType, parentView, doc.GetElement(viewCreationSetting1.ViewTemplate) as DB.View);
                }
            }

            // Verity RCP view type exists.
            (ViewCreationSetting rootSetting1, DB.ViewFamilyType viewFamilyType1, DB.View parentView1, DB.View viewTemplate1) rcpSettings = default;
            // The reflected ceiling plan setting is checked exactly like the plan setting: first
            // enabled one only, family name match, and a parent view for the Dependent and Callout
            // modes.
            var viewCreationSetting2 = viewSettings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.ReflectedCeilingPlan);
            if (viewCreationSetting2 != null)
            {
                if (viewCreationSetting2.ViewFamilyTypeId == null ||
                    !(doc.GetElement(viewCreationSetting2.ViewFamilyTypeId) is DB.ViewFamilyType rcpViewFamilyType))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        Status = Status.Failed,
                        Notes = "RCP view family type selected is invalid.",
                    });
                    throw new GlyphException(Status.Failed, "RCP view family type selected is invalid.");
                }
                // The family name must match the one for ReflectedCeilingPlan, so a floor plan
                // type picked by mistake is rejected here rather than later.
                if (!rcpViewFamilyType.FamilyName.Equals(viewCreationSetting2.ViewType.ViewTypeToRevitViewFamilyName()))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        ElementAction = ElementAction.CreatePlanView,
                        Status = Status.Failed,
                        Notes = $"View family type is not valid to create {viewCreationSetting2.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    });
                    throw new GlyphException(Status.Failed, $"View family type is not valid to create {viewCreationSetting2.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
                }
                if (viewCreationSetting2.CreationModeSelected == ViewCreationMode.Duplicate)
                {
                    rcpSettings = (viewCreationSetting2, rcpViewFamilyType, null, doc.GetElement(viewCreationSetting2.ViewTemplate) as DB.View);
                }
                // Callout shares the dependent path. A mode outside the three handled ones leaves
                // rcpSettings at its default and skips RCPs.
                if (viewCreationSetting2.CreationModeSelected == ViewCreationMode.Dependent || viewCreationSetting2.CreationModeSelected == ViewCreationMode.Callout)
                {
                    if (doc.GetElement(viewCreationSetting2.ParentViewIdSelected) is not DB.View parentView || !parentView.CanViewBeDuplicated(DB.ViewDuplicateOption.AsDependent))
                    {
                        GlyphLogger.Log(new TaskLog()
                        {
                            Status = Status.Failed,
                            Notes = "Parent view selected is invalid.",
                        });
                        throw new GlyphException(Status.Failed, "Parent view selected is invalid.");
                    }
                    rcpSettings = (viewCreationSetting2, rcpViewFamilyType, parentView, doc.GetElement(viewCreationSetting2.ViewTemplate) as DB.View);
                }
            }

            // Verity elevation view type exists.
            (ViewCreationSetting rootSetting1, DB.ViewFamilyType viewFamilyType1, DB.View viewTemplate1) elevationSettings = default;
            // Elevations, sections and 3D views use a three-item tuple with no parent view,
            // because they are built from the scope box geometry. CreationModeSelected is not read
            // for them.
            var viewCreationSetting3 = viewSettings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.Elevation);
            if (viewCreationSetting3 != null)
            {
                if (viewCreationSetting3.ViewFamilyTypeId == null ||
                    !(doc.GetElement(viewCreationSetting3.ViewFamilyTypeId) is DB.ViewFamilyType elevationViewFamilyType))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        Status = Status.Failed,
                        Notes = "Elevation view family type selected is invalid.",
                    });
                    throw new GlyphException(Status.Failed, "Elevation view family type selected is invalid.");
                }
                if (!elevationViewFamilyType.FamilyName.Equals(viewCreationSetting3.ViewType.ViewTypeToRevitViewFamilyName()))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        ElementAction = ElementAction.CreateElevationView,
                        Status = Status.Failed,
                        Notes = $"View family type is not valid to create {viewCreationSetting3.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    });
                    throw new GlyphException(Status.Failed, $"View family type is not valid to create {viewCreationSetting3.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
                }
                // Only the type and template are resolved here. Where elevation markers are placed
                // is decided later, in MakeElevationViews.
                elevationSettings = (viewCreationSetting3, elevationViewFamilyType, doc.GetElement(viewCreationSetting3.ViewTemplate) as DB.View);
            }

            // Verity section view type exists.
            (ViewCreationSetting rootSetting1, DB.ViewFamilyType viewFamilyType1, DB.View viewTemplate1) sectionSettings = default;
            // Sections follow the same three-item form as elevations, with the type validated
            // against the Section family name.
            var viewCreationSetting4 = viewSettings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.Section);
            if (viewCreationSetting4 != null)
            {
                if (viewCreationSetting4.ViewFamilyTypeId == null ||
                    !(doc.GetElement(viewCreationSetting4.ViewFamilyTypeId) is DB.ViewFamilyType sectionViewFamilyType))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        Status = Status.Failed,
                        Notes = "Section view family type selected is invalid.",
                    });
                    throw new GlyphException(Status.Failed, "Section view family type selected is invalid.");
                }
                if (!sectionViewFamilyType.FamilyName.Equals(viewCreationSetting4.ViewType.ViewTypeToRevitViewFamilyName()))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        ElementAction = ElementAction.CreateSectionView,
                        Status = Status.Failed,
                        Notes = $"View family type is not valid to create {viewCreationSetting4.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    });
                    throw new GlyphException(Status.Failed, $"View family type is not valid to create {viewCreationSetting4.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
                }
                sectionSettings = (viewCreationSetting4, sectionViewFamilyType, doc.GetElement(viewCreationSetting4.ViewTemplate) as DB.View);
            }

            // Verity 3d view type exists.
            (ViewCreationSetting rootSetting1, DB.ViewFamilyType viewFamilyType1, DB.View viewTemplate1) threeDSettings = default;
            // 3D views follow the same three-item form. The ViewFamilyType must belong to the
            // ThreeD family.
            var viewCreationSetting5 = viewSettings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.ThreeD);
            if (viewCreationSetting5 != null)
            {
                if (viewCreationSetting5.ViewFamilyTypeId == null ||
                    !(doc.GetElement(viewCreationSetting5.ViewFamilyTypeId) is DB.ViewFamilyType threeDViewFamilyType))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        Status = Status.Failed,
                        Notes = "ThreeD view family type selected is invalid.",
                    });
                    throw new GlyphException(Status.Failed, "ThreeD view family type selected is invalid.");
                }
                if (!threeDViewFamilyType.FamilyName.Equals(viewCreationSetting5.ViewType.ViewTypeToRevitViewFamilyName()))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        ElementAction = ElementAction.Create3DView,
                        Status = Status.Failed,
                        Notes = $"View family type is not valid to create {viewCreationSetting5.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    });
                    throw new GlyphException(Status.Failed, $"View family type is not valid to create {viewCreationSetting5.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
                }
                // The template is again resolved with an as-cast, so a missing template simply
                // means none is applied.
                threeDSettings = (viewCreationSetting5, threeDViewFamilyType, doc.GetElement(viewCreationSetting5.ViewTemplate) as DB.View);
            }

            // Verity structural plan view type exists.
            (ViewCreationSetting rootSetting1, DB.ViewFamilyType viewFamilyType1, DB.View parentView1, DB.View viewTemplate1) structuralPlanSettings = default;
            // The structural plan setting is validated like the plan setting and also accepts
            // Callout. Its failure messages reuse the plan wording.
            var viewCreationSetting6 = viewSettings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.StructuralPlan);
            if (viewCreationSetting6 != null)
            {
                if (viewCreationSetting6.ViewFamilyTypeId == null ||
                    !(doc.GetElement(viewCreationSetting6.ViewFamilyTypeId) is DB.ViewFamilyType streuturalPlanViewFamilyType))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        Status = Status.Failed,
                        Notes = "Plan view family type selected is invalid.",
                    });
                    throw new GlyphException(Status.Failed, "Plan view family type selected is invalid.");
                }
                if (!streuturalPlanViewFamilyType.FamilyName.Equals(viewCreationSetting6.ViewType.ViewTypeToRevitViewFamilyName()))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        ElementAction = ElementAction.CreatePlanView,
                        Status = Status.Failed,
                        Notes = $"View family type is not valid to create {viewCreationSetting6.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    });
                    throw new GlyphException(Status.Failed, $"View family type is not valid to create {viewCreationSetting6.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
                }
                // Duplicate mode stores no parent. A structural plan is then created directly on
                // the level in MakePlanViews.
                if (viewCreationSetting6.CreationModeSelected == ViewCreationMode.Duplicate)
                {
                    structuralPlanSettings = (viewCreationSetting6, streuturalPlanViewFamilyType, null, doc.GetElement(viewCreationSetting6.ViewTemplate) as DB.View);
                }
                if (viewCreationSetting6.CreationModeSelected == ViewCreationMode.Dependent || viewCreationSetting6.CreationModeSelected == ViewCreationMode.Callout)
                {
                    if (doc.GetElement(viewCreationSetting6.ParentViewIdSelected) is not DB.View parentView || !parentView.CanViewBeDuplicated(DB.ViewDuplicateOption.AsDependent))
                    {
                        GlyphLogger.Log(new TaskLog()
                        {
                            Status = Status.Failed,
                            Notes = "Parent view selected is invalid.",
                        });
                        throw new GlyphException(Status.Failed, "Parent view selected is invalid.");
                    }
                    structuralPlanSettings = (viewCreationSetting6, streuturalPlanViewFamilyType, parentView, doc.GetElement(viewCreationSetting6.ViewTemplate) as DB.View);
                }
            }

            // Verity areaplan view type exists.
            (ViewCreationSetting rootSetting1, DB.ViewFamilyType viewFamilyType1, DB.View parentView1, DB.View viewTemplate1) areaPlanSettings = default;
            // The area plan setting is validated like the plan setting for type and family name.
            var viewCreationSetting7 = viewSettings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.AreaPlan);
            if (viewCreationSetting7 != null)
            {
                if (viewCreationSetting7.ViewFamilyTypeId == null ||
                    !(doc.GetElement(viewCreationSetting7.ViewFamilyTypeId) is DB.ViewFamilyType areaPlanViewFamilyType))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        Status = Status.Failed,
                        Notes = "Plan view family type selected is invalid.",
                    });
                    throw new GlyphException(Status.Failed, "Plan view family type selected is invalid.");
                }
                if (!areaPlanViewFamilyType.FamilyName.Equals(viewCreationSetting7.ViewType.ViewTypeToRevitViewFamilyName()))
                {
                    GlyphLogger.Log(new TaskLog()
                    {
                        ElementAction = ElementAction.CreatePlanView,
                        Status = Status.Failed,
                        Notes = $"View family type is not valid to create {viewCreationSetting7.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    });
                    throw new GlyphException(Status.Failed, $"View family type is not valid to create {viewCreationSetting7.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
                }
                if (viewCreationSetting7.CreationModeSelected == ViewCreationMode.Duplicate)
                {
                    areaPlanSettings = (viewCreationSetting7, areaPlanViewFamilyType, null, doc.GetElement(viewCreationSetting7.ViewTemplate) as DB.View);
                }
                // Only Dependent mode reads a parent here, not Callout. An area plan setting in
                // Callout mode therefore leaves areaPlanSettings at its default, and no area plans
                // are made.
                if (viewCreationSetting7.CreationModeSelected == ViewCreationMode.Dependent)
                {
                    if (doc.GetElement(viewCreationSetting7.ParentViewIdSelected) is not DB.View parentView || !parentView.CanViewBeDuplicated(DB.ViewDuplicateOption.AsDependent))
                    {
                        GlyphLogger.Log(new TaskLog()
                        {
                            Status = Status.Failed,
                            Notes = "Parent view selected is invalid.",
                        });
                        throw new GlyphException(Status.Failed, "Parent view selected is invalid.");
                    }
                    areaPlanSettings = (viewCreationSetting7, areaPlanViewFamilyType, parentView, doc.GetElement(viewCreationSetting7.ViewTemplate) as DB.View);
                }
            }

            // Execute unpacks this tuple by position (Item1 to Item9), so changing the order here
            // needs the same change there and in MakeScopeBoxViewList's parameters.
            return (levels, scopeBoxes, planSettings, rcpSettings, elevationSettings, sectionSettings, threeDSettings, 
                structuralPlanSettings, areaPlanSettings);
            #endregion
        }

        /// <summary>
        /// Runs the whole command: validate, create views, then map each level and scope box pair
        /// to a GlyphElementUnit. Each unit has the level and scope box as inputs and the views
        /// made for that pair as outputs. MakeScopeBoxViewList moves updateProgressBar from 0
        /// towards 90, and Execute sets it to 100 at the end.
        /// </summary>
        public override List<GlyphElementUnit> Execute(IGlyphTaskSettings taskSettings, List<GlyphElementUnit> glyphElementUnits, Action<int> updateProgressBar)
        {
            try
            {
                #region Process Settings
                // Validation and creation both use RevitState.Document. MakeElevationViews also
                // reads it directly when it matches levels by name.
                var document = RevitState.Document;
                // Any validation failure throws from here, before the transaction group is
                // started, so nothing has been changed in the document.
                var settings = SettingsPreprocessor(document, taskSettings, glyphElementUnits);
                var levels = settings.Item1;
                var scopeBoxes = settings.Item2;

                var planViewSettings = settings.Item3;
                var rcpViewSettings = settings.Item4;
                var elevationViewSettings = settings.Item5;
                var sectionViewSettings = settings.Item6;
                var threeDViewSettings = settings.Item7;
                var structuralPlanViewSettings = settings.Item8;
                var areaPlanViewSettings = settings.Item9;
                #endregion Process Settings

                // Every pair produces a unit, even when none of its views were made, in which case
                // OutputUniqueIds is an empty list. InputUniqueIds always lists the level first
                // and the scope box second.
                var outputList = MakeScopeBoxViewList(
                    document,
                    levels,
                    scopeBoxes,
                    planViewSettings,
                    rcpViewSettings,
                    elevationViewSettings,
                    sectionViewSettings,
                    threeDViewSettings,
                    structuralPlanViewSettings,
                    areaPlanViewSettings,
                    updateProgressBar).Select(e => new GlyphElementUnit()
                    {
                        InputUniqueIds = new List<string> { e.LevelScopeBox.Item1.UniqueId, e.LevelScopeBox.Item2.UniqueId },
                        OutputUniqueIds = e.Views.Select(v => v.UniqueId).ToList(),
                    })
                    .ToList();
                // MakeScopeBoxViewList stops at 90 or lower because of integer steps, so the bar
                // is completed here.
                updateProgressBar(100);
                return outputList;
            }
            catch (GlyphException ex)
            {
                // Every GlyphException is rethrown with Status.Failed and the same message,
                // including the SuccessSeeNotes ones raised for an empty selection.
                throw new GlyphException(Status.Failed, ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception is logged with ToString, which includes the type, message
                // and stack trace, and is then rethrown.
                GlyphLogger.Log(new TaskLog()
                {
                    Status = Status.Failed,
                    Notes = ex.ToString(),
                });
                throw ex;
            }
        }

        /// <summary>
        /// Runs the nested level × scope box loop. Within one pair the view types are tried in a
        /// fixed order: plan, RCP, elevation, section, 3D, structural plan, then area plan. Each
        /// type has its own try/catch, so a failure is logged with the pair's ids and names and the
        /// next type still runs. The views made for each pair are collected in a LevelScopeboxViews
        /// entry.
        /// </summary>
        private List<LevelScopeboxViews> MakeScopeBoxViewList(DB.Document doc, List<DB.Level> levels, List<DB.Element> scopeBoxes,
            (ViewCreationSetting, DB.ViewFamilyType, DB.View, DB.View) planViewSettings,
            (ViewCreationSetting, DB.ViewFamilyType, DB.View, DB.View) rcpViewSettings,
            (ViewCreationSetting, DB.ViewFamilyType, DB.View) elevationViewSettings,
            (ViewCreationSetting, DB.ViewFamilyType, DB.View) sectionViewSettings,
            (ViewCreationSetting, DB.ViewFamilyType, DB.View) threeDViewSettings,
            (ViewCreationSetting, DB.ViewFamilyType, DB.View, DB.View) structuralPlanViewSettings,
            (ViewCreationSetting, DB.ViewFamilyType, DB.View, DB.View) areaPlanViewSettings,
            Action<int> updateProgressBar)
        {
            // Names of all views in the document are read once and then extended as views are
            // made, so names chosen for later pairs in this run are checked against earlier ones
            // too.
            var existingViewNames = ElementCollector.CollectAllViewsInDocument(doc).Select(x => x.Name).ToList();
            var curProgress = 0;
            // This is the integer progress step per pair, chosen so that all pairs together reach
            // at most 90. For example, 2 levels × 3 boxes = 6 pairs gives 15 each and ends at 90.
            // 4 × 4 = 16 pairs gives 5 each and ends at 80. 7 × 13 = 91 pairs gives 0, so the bar
            // stays at 0 until Execute sets 100. The empty-list guard prevents a division by zero.
            var incrode = !levels.Any() || !scopeBoxes.Any()
                ? 0 : (90 / (levels.Count * scopeBoxes.Count));
            updateProgressBar(curProgress);

            var results = new List<LevelScopeboxViews>();
            // Create view for each level
            using (var tg = new DB.TransactionGroup(doc))
            {
                // All transactions committed by the Make… methods are nested in this group.
                // Assimilate at the end merges them into a single undo step with this name.
                tg.Start("Create Views By Scope Box");
                // These are the suffixes for the two section names. They are matched by index to
                // the two sections that CreateSectionsByScopeBox returns.
                var elevations = new[] { "E-W", "N-S" };
                foreach (var level in levels)
                {
                    foreach (var scopeBox in scopeBoxes)
                    {
                        // Progress is advanced before the pair's work starts, so the first pair
                        // already shows one step.
                        curProgress += incrode;
                        updateProgressBar(curProgress);
                        var levelscopeboxList = new List<DB.View>();

                        // Plans
                        var (planSetting1, planViewFamilyType1, planParentView1, planViewTemplate1) = planViewSettings;
                        // The tuple is all null when plans were not enabled or their mode matched
                        // no branch. When SettingsPreprocessor filled it, the setting and the type
                        // are always both non-null.
                        if (planSetting1 != null || planViewFamilyType1 != null || planParentView1 != null || planViewTemplate1 != null)
                        {
                            // Make unique view name ahead of creation
                            var planViewName = planSetting1.ViewNaming.GetSettingString(scopeBox, level);
                            var uniquePlanViewName = ViewUtil.GetUniqueViewName(planViewName, existingViewNames, out _);
                            try
                            {
                                // The view family type id and the creation mode decide whether
                                // MakePlanViews creates a fresh plan or a dependent of a parent.
                                var planView = MakePlanViews(doc, level, uniquePlanViewName, scopeBox, planViewFamilyType1.Id,
                                    planSetting1.CreationModeSelected, planParentView1, planViewTemplate1, planSetting1.ParameterSetter);
                                if (planView == null)
                                {
                                    throw new GlyphException("Plan view failed");
                                }
                                levelscopeboxList.Add(planView);
                                // A name is reserved only after the view was made, so a failed
                                // attempt leaves that name free for later pairs.
                                existingViewNames.Add(uniquePlanViewName);

                            }
                            catch (GlyphException ex)
                            {
                                // Per-pair failures are logged with the level and scope box
                                // combined as "level - scopeBox", so a failed pair can be
                                // identified even though no view exists.
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.CreatePlanView,
                                    Status = Status.Failed,
                                    Notes = ex.Message
                                });
                            }
                            catch (Exception ex)
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.CreatePlanView,
                                    Status = Status.Failed,
                                    Notes = ex.ToString()
                                });
                            }
                        }

                        // RCPs
                        var (rcpSetting1, rcpViewFamilyType1, rcpParentView1, rcpViewTemplate1) = rcpViewSettings;
                        // RCPs go through the same MakePlanViews as plans. The ceiling plan type
                        // passed in decides what kind of plan is made, and MakePlanViews logs it
                        // as RCP creation.
                        if (rcpSetting1 != null || rcpViewFamilyType1 != null || rcpParentView1 != null || rcpViewTemplate1 != null)
                        {
                            // Make unique view name ahead of creation
                            var rcpViewName = rcpSetting1.ViewNaming.GetSettingString(scopeBox, level);
                            var uniqueRcpViewName = ViewUtil.GetUniqueViewName(rcpViewName, existingViewNames, out _);
                            try
                            {
                                var rcpView = MakePlanViews(doc, level, uniqueRcpViewName, scopeBox, rcpViewFamilyType1.Id,
                                    rcpSetting1.CreationModeSelected, rcpParentView1, rcpViewTemplate1, rcpSetting1.ParameterSetter);
                                if (rcpView == null)
                                {
                                    // The message reads "Plan view failed" for RCPs as well. The
                                    // log entry still carries CreateRCPView as its action.
                                    throw new GlyphException("Plan view failed");
                                }
                                levelscopeboxList.Add(rcpView);
                                existingViewNames.Add(uniqueRcpViewName);
                            }
                            catch (GlyphException ex)
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.CreateRCPView,
                                    Status = Status.Failed,
                                    Notes = ex.Message
                                });
                            }
                            catch (Exception ex)
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.CreateRCPView,
                                    Status = Status.Failed,
                                    Notes = ex.ToString()
                                });
                            }
                        }

                        // elevations
                        var (setting1, viewFamilyType1, viewTemplate1) = elevationViewSettings;
                        if (setting1 != null || viewFamilyType1 != null || viewTemplate1 != null)
                        {
                            // There are four direction suffixes, in the order East, South, West,
                            // North, upper-cased when the naming scheme is all caps.
                            // MakeElevationViews assigns them by index to the four elevations that
                            // CreateElevationsByScopeBox returns in that order.
                            var directions = setting1.ViewNaming.AllCaps ? new List<string> { "EAST", "SOUTH", "WEST", "NORTH" } : new List<string> { "East", "South", "West", "North" };
                            IList<string> uniqueElevationNames = new List<string>();
                            // The separator defaults to a space. When the scheme uses separators,
                            // the first character of its first separator unit replaces it. For
                            // example, a root name "L1 SB1" with separator '-' gives "L1
                            // SB1-East".
                            var separator = ' ';
                            if (setting1.ViewNaming.UseSeparators)
                            {
                                if (setting1.ViewNaming.GetNamingSchemeUnits().FirstOrDefault(n => n is UserNamingUnit { IsSeparator: true }) is UserNamingUnit userNamingUnit)
                                {
                                    separator = userNamingUnit.Value.FirstOrDefault();
                                }
                            }
                            var rootName = setting1.ViewNaming.GetSettingString(scopeBox, level);
                            foreach (var direction in directions)
                            {                                
                                // These names are not added to existingViewNames here. The four
                                // suffixes already differ from each other, and the names are added
                                // after the views exist, taken from view.Name.
                                var elevationName = ViewUtil.GetUniqueViewName($"{rootName}{separator}{direction}", existingViewNames, out _);
                                uniqueElevationNames.Add(elevationName);
                            }

                            try
                            {
                                // Nulls are filtered out. MakeElevationViews returns an empty list
                                // when it cannot find a host plan for the scope box's level, and
                                // then the pair simply gets no elevations.
                                var elevationViews = MakeElevationViews(
                                    doc, scopeBox, uniqueElevationNames, viewFamilyType1, viewTemplate1, setting1.ParameterSetter)
                                    .Where(x => x != null)
                                    .ToList();

                                if (elevationViews == null)
                                {
                                    throw new GlyphException("Elevation view failed");
                                }
                                foreach (var view in elevationViews)
                                {
                                    levelscopeboxList.Add(view);
                                    // The names added here are the names the views now carry,
                                    // which are the unique names set inside MakeElevationViews.
                                    existingViewNames.Add(view.Name);
                                }
                            }
                            catch (GlyphException ex)
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.CreateElevationView,
                                    Status = Status.Failed,
                                    Notes = ex.Message
                                });
                            }
                            catch (Exception ex)
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.CreateElevationView,
                                    Status = Status.Failed,
                                    Notes = ex.ToString()
                                });
                            }
                        }

                        // Sections
                        var (setting2, viewFamilyType2, viewTemplate2) = sectionViewSettings;
                        // Sections are made only when the section tuple was filled, using the same
                        // all-null test as the other types.
                        if (setting2 != null || viewFamilyType2 != null || viewTemplate2 != null)
                        {
                            IList<string> uniqueSectionNames = new List<string>();
                            // The separator is chosen the same way as for elevations: a space
                            // unless the scheme supplies a separator unit.
                            var separator = ' ';
                            if (setting2.ViewNaming.UseSeparators)
                            {
                                if (setting2.ViewNaming.GetNamingSchemeUnits().FirstOrDefault(n => n is UserNamingUnit { IsSeparator: true }) is UserNamingUnit userNamingUnit)
                                {
                                    separator = userNamingUnit.Value.FirstOrDefault();
                                }
                            }
                            var rootName = setting2.ViewNaming.GetSettingString(scopeBox, level);
                            // This throw is outside the try below, so the per-type catch does not
                            // handle it. It leaves the loop and the using block before Assimilate
                            // and reaches Execute, ending the whole run.
                            if (rootName == null)
                            {
                                throw new GlyphException("Section naming failed");
                            }
                            // Section names are reserved before creation, unlike the other types,
                            // so they stay taken even if the sections fail. For example, root "L1
                            // SB1" gives "L1 SB1 E-W" and "L1 SB1 N-S".
                            foreach (var elevation in elevations)
                            {
                                var elevationName = ViewUtil.GetUniqueViewName($"{rootName}{separator}{elevation}", existingViewNames, out _);
                                uniqueSectionNames.Add(elevationName);
                                existingViewNames.Add(elevationName);
                            }

                            try
                            {
                                // MakeSectionViews names the sections by index only when exactly
                                // two are made. Otherwise the sections keep their default names.
                                var sectionViews = MakeSectionViews(
                                    doc, scopeBox, uniqueSectionNames, viewFamilyType2, viewTemplate2, setting2.ParameterSetter)
                                    .Where(x => x != null)
                                    .ToList();

                                if (sectionViews == null)
                                {
                                    throw new GlyphException("Section view failed");
                                }
                                foreach (var view in sectionViews)
                                {
                                    levelscopeboxList.Add(view);
                                }
                            }
                            catch (GlyphException ex)
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.CreateSectionView,
                                    Status = Status.Failed,
                                    Notes = ex.Message
                                });
                            }
                            catch (Exception ex)
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.CreateSectionView,
                                    Status = Status.Failed,
                                    Notes = ex.ToString()
                                });
                            }
                        }

                        // 3d views
                        var (settings3, viewFamilyType3, viewTemplate3) = threeDViewSettings;
                        // A 3D view is made per pair from the scope box alone. The level affects
                        // only its name.
                        if (settings3 != null || viewFamilyType3 != null || viewTemplate3 != null)
                        {
                            // Make unique view name ahead of creation
                            var threeDViewName = settings3.ViewNaming.GetSettingString(scopeBox, level);
                            // The variable name says "plan", but it holds the unique name for the
                            // 3D view.
                            var uniqueplanViewName = ViewUtil.GetUniqueViewName(threeDViewName, existingViewNames, out _);
                            try
                            {
                                // The view family type element and a crop offset of 0 are passed
                                // to Make3DViews.
                                var plan3DView = Make3DViews(doc, scopeBox, uniqueplanViewName, viewFamilyType3, viewTemplate3, 0, settings3.ParameterSetter);
                                if (plan3DView == null)
                                {
                                    throw new GlyphException("Plan view failed");
                                }
                                levelscopeboxList.Add(plan3DView);
                                existingViewNames.Add(uniqueplanViewName);
                            }
                            catch (GlyphException ex)
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.Create3DView,
                                    Status = Status.Failed,
                                    Notes = ex.Message
                                });
                            }
                            catch (Exception ex)
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.Create3DView,
                                    Status = Status.Failed,
                                    Notes = ex.ToString()
                                });
                            }
                        }

                        // Structural Plans
                        var (sPlanSetting1, sPlanViewFamilyType1, sPlanParentView1, sPlanViewTemplate1) = structuralPlanViewSettings;
                        // Structural plans use the same path as plans and are logged with the
                        // CreatePlanView action.
                        if (sPlanSetting1 != null || sPlanViewFamilyType1 != null || sPlanParentView1 != null || sPlanViewTemplate1 != null)
                        {
                            // Make unique view name ahead of creation
                            var sPlanViewName = sPlanSetting1.ViewNaming.GetSettingString(scopeBox, level);
                            // The structural plan name is made unique against the same shared
                            // list, so it cannot collide with the plan name made earlier for this
                            // pair.
                            var sUniquePlanViewName = ViewUtil.GetUniqueViewName(sPlanViewName, existingViewNames, out _);
                            try
                            {
                                var planView = MakePlanViews(doc, level, sUniquePlanViewName, scopeBox, sPlanViewFamilyType1.Id,
                                    sPlanSetting1.CreationModeSelected, sPlanParentView1, sPlanViewTemplate1, sPlanSetting1.ParameterSetter);
                                if (planView == null)
                                {
                                    throw new GlyphException("Plan view failed");
                                }
                                levelscopeboxList.Add(planView);
                                existingViewNames.Add(sUniquePlanViewName);

                            }
                            catch (GlyphException ex)
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.CreatePlanView,
                                    Status = Status.Failed,
                                    Notes = ex.Message
                                });
                            }
                            catch (Exception ex)
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.CreatePlanView,
                                    Status = Status.Failed,
                                    Notes = ex.ToString()
                                });
                            }
                        }

                        // Area Plans
                        var (aPlanSetting1, aPlanViewFamilyType1, aPlanParentView1, aPlanViewTemplate1) = areaPlanViewSettings;
                        // Area plans use the same path as plans. In Dependent mode the stored
                        // parent is only used when it is on this level.
                        if (aPlanSetting1 != null || aPlanViewFamilyType1 != null || aPlanParentView1 != null || aPlanViewTemplate1 != null)
                        {
                            // Make unique view name ahead of creation
                            var aPlanViewName = aPlanSetting1.ViewNaming.GetSettingString(scopeBox, level);
                            // The area plan name is made unique against the names already taken by
                            // this pair's other views and by earlier pairs.
                            var aUniquePlanViewName = ViewUtil.GetUniqueViewName(aPlanViewName, existingViewNames, out _);
                            try
                            {
                                var planView = MakePlanViews(doc, level, aUniquePlanViewName, scopeBox, aPlanViewFamilyType1.Id,
                                    aPlanSetting1.CreationModeSelected, aPlanParentView1, aPlanViewTemplate1, aPlanSetting1.ParameterSetter);
                                if (planView == null)
                                {
                                    throw new GlyphException("Plan view failed");
                                }
                                levelscopeboxList.Add(planView);
                                existingViewNames.Add(aUniquePlanViewName);

                            }
                            catch (GlyphException ex)
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.CreatePlanView,
                                    Status = Status.Failed,
                                    Notes = ex.Message
                                });
                            }
                            catch (Exception ex)
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{level.Id} - {scopeBox.Id}",
                                    ElementName = $"{level.Name} - {scopeBox.Name}",
                                    ElementAction = ElementAction.CreatePlanView,
                                    Status = Status.Failed,
                                    Notes = ex.ToString()
                                });
                            }
                        }

                        // An entry is added for every pair, even with an empty view list. The
                        // result therefore has levels × scope boxes entries unless an exception
                        // escapes the loop.
                        results.Add(new LevelScopeboxViews()
                        {
                            LevelScopeBox = (level, scopeBox),
                            Views = levelscopeboxList,
                        });
                    }
                }
                // Merges every committed inner transaction into one undo entry.
                tg.Assimilate();
            }
            return results;
        }

        /// <summary>
        /// Creates one plan-kind view on the level, then names it, applies the template, binds the
        /// scope box, adjusts the annotation crop, hides outside markers and sets parameters. Each
        /// stage commits its own transaction on the shared Transaction object. A failure therefore
        /// rolls back only the stage in progress, and earlier stages stay in the document. Returns
        /// the view, or throws a GlyphException.
        /// </summary>
        private DB.View MakePlanViews(DB.Document doc, DB.Level level, string uniqueName, DB.Element scopeBox,
            DB.ElementId viewFamilyTypeId, ViewCreationMode viewCreationMode, DB.View parentView, DB.View viewTemplate, GlyphFilterSet glyphParameterSetter)
        {
            DB.ViewPlan planView = null;

            using (var trans = TransactionUtilities.SetFailureHandling(new DB.Transaction(doc)))
            {
                try
                {
                    trans.Start("Create Plan View");
                    // In Duplicate mode a fresh ViewPlan of the selected type is created directly
                    // on the level. No parent is involved.
                    if (viewCreationMode == ViewCreationMode.Duplicate)
                    {
                        planView = DB.ViewPlan.Create(doc, viewFamilyTypeId, level.Id);
                    }
                    else
                    {
                        // In Dependent or Callout mode the chosen parent is used only if its
                        // GenLevel is this level. Otherwise the first view whose GenLevel is this
                        // level is taken, and the as-cast gives null when that view is not a
                        // ViewPlan. For example, a parent on Level 1 while Level 2 is processed
                        // leads to a search for a Level 2 view.
                        if(parentView == null || !parentView.GenLevel.Id.Equals(level.Id))
                        {
                            var view = new DB.FilteredElementCollector(doc)
                                .OfClass(typeof(DB.View))
                                .OfType<DB.View>()
                                .Where(x => x.GenLevel != null)
                                .ToList();
                            parentView = view.FirstOrDefault(x => x.GenLevel.Id.Equals(level.Id)) as DB.ViewPlan;
                        }
                        if(parentView == null)
                        {
                            // When no usable view exists for the level, a fresh plan of the
                            // selected type is created to act as the parent, so a dependent can
                            // still be made from it.
                            parentView = DB.ViewPlan.Create(doc, viewFamilyTypeId, level.Id);
                        }
                        // Callout mode also ends here, as a dependent duplicate. ChangeTypeId then
                        // gives the dependent the selected type, because the parent found by the
                        // search may be of another type.
                        planView = doc.GetElement(parentView.Duplicate(DB.ViewDuplicateOption.AsDependent)) as DB.ViewPlan;
                        if (planView == null)
                        {
                            throw new GlyphException("Unable to create plan view.");
                        }
                        planView.ChangeTypeId(viewFamilyTypeId);
                    }

                    if (planView == null)
                    {
                        throw new GlyphException("Unable to create plan view.");
                    }

                    // The name was made unique by the caller, so this assignment does not clash
                    // with views known at the start of the run or made earlier in it.
                    planView.Name = uniqueName;

                    // Logging
                    if (planView.ViewType == DB.ViewType.CeilingPlan)
                    {
                        // The log action depends on the view's actual ViewType. Ceiling plans are
                        // logged as RCP creation, and every other plan kind as plan creation.
                        GlyphLogger.Log(new TaskLog()
                        {
                            ElementId = $"{planView.Id}",
                            ElementName = planView.Name,
                            ElementAction = ElementAction.CreateRCPView,
                            Status = Status.Success
                        });
                    }
                    else
                    {
                        GlyphLogger.Log(new TaskLog()
                        {
                            ElementId = $"{planView.Id}",
                            ElementName = planView.Name,
                            ElementAction = ElementAction.CreatePlanView,
                            Status = Status.Success
                        });
                    }

                    GlyphLogger.Log(new TaskLog()
                    {
                        ElementId = $"{planView.Id}",
                        ElementName = planView.Name,
                        ElementAction = ElementAction.NameChanged,
                        Status = Status.Success
                    });

                    // A template is applied only when the resolved view really is a template. A
                    // non-template view id leaves the new view without one.
                    if (viewTemplate != null)
                    {
                        if (viewTemplate.IsTemplate == true)
                        {
                            planView.ViewTemplateId = viewTemplate.Id;
                        }
                    }

                    GlyphLogger.Log(new TaskLog()
                    {
                        ElementId = $"{planView.Id}",
                        ElementName = planView.Name,
                        ElementAction = ElementAction.ViewTemplateApplied,
                        Status = Status.Success
                    });

                    // Creation, naming and template are committed together before the scope box
                    // stage, so they remain even if a later stage fails.
                    trans.Commit();

                    trans.Start("Update scope box view parameter");
                    // VIEWER_VOLUME_OF_INTEREST_CROP is the view's Scope Box parameter, and
                    // setting it to the scope box id links the view to the box. A read-only
                    // parameter is logged as Failed instead of throwing.
                    var param = planView.get_Parameter(DB.BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP);
                    if (!param.IsReadOnly)
                    {
                        param.Set(scopeBox.Id);
                        GlyphLogger.Log(new TaskLog()
                        {
                            ElementId = $"{planView.Id}",
                            ElementName = planView.Name,
                            ElementAction = ElementAction.UpdateScopeBoxParameter,
                            Status = Status.Success
                        });
                    }
                    else
                    {
                        GlyphLogger.Log(new TaskLog()
                        {
                            ElementId = $"{planView.Id}",
                            ElementName = planView.Name,
                            ElementAction = ElementAction.UpdateScopeBoxParameter,
                            Status = Status.Failed
                        });
                    }
                    trans.Commit();

                    trans.Start("Adjust Annotation Crop");
                    // This uses CreateViewsByRoomCommand's annotation crop routine with an offset
                    // of 0. It runs after the scope box stage has committed.
                    CreateViewsByRoomCommand.AdjustViewAnnotationCrop(planView, 0);
                    trans.Commit();

                    trans.Start("Hide Views and Sections");
                    // Hiding runs in its own transaction after the crop has been set. The helper
                    // swallows its own exceptions, so this stage does not roll back.
                    HideSectionsAndViewsThatCrossViewBoundingBox(planView);
                    trans.Commit();

                    // Each filter sets one parameter on the new plan. The log entries carry the
                    // level's id and name, not the view's.
                    if (glyphParameterSetter != null && glyphParameterSetter.Filters.Any())
                    {
                        trans.Start("Set Parameters");
                        foreach (var filter in glyphParameterSetter.Filters)
                        {
                            var success = ParameterSetterUtil.SetParameter(planView, filter.ParameterName, filter.Input, out var message);
                            GlyphLogger.Log(new TaskLog()
                            {
                                ElementId = $"{level.Id}",
                                ElementName = $"{level.Name}",
                                Status = success ? Status.Success : Status.Failed,
                                ElementAction = ElementAction.SetParameter,
                                Notes = $"Parameter Name:{filter.ParameterName}. {message}"
                            });
                        }
                        trans.Commit();
                    }
                }
                catch (GlyphException ex)
                {
                    // Rolls back only the stage whose transaction is open. Stages already
                    // committed stay inside the caller's transaction group.
                    if (trans.HasStarted())
                    {
                        trans.RollBack();
                    }
                    throw ex;
                }
                catch (Exception ex)
                {
                    if (trans.HasStarted())
                    {
                        trans.RollBack();
                    }
                    // Unexpected exceptions are wrapped in a GlyphException. The caller then logs
                    // the wrapper's message for this view type.
                    throw new GlyphException("Unexpected failure creating Plans:", ex);
                }
            }
            return planView;
        }

        /// <summary>
        /// Makes four elevations around the scope box from markers placed on one host plan, then
        /// names, templates and binds each to the scope box, and sets parameters. elevationNames
        /// must hold one name per elevation, four from the caller. Otherwise a GlyphException is
        /// thrown after the elevations are already committed. Returns an empty list when a host
        /// plan had to be made but the scope box's level has no namesake in the document.
        /// </summary>
        private List<DB.View> MakeElevationViews(DB.Document doc, DB.Element scopeBox, IList<string> elevationNames, DB.ViewFamilyType viewFamilyType,
            DB.View viewTemplate, GlyphFilterSet glyphParameterSetter)
        {
            var elevations = new List<DB.View>();
            // The host plan is the non-template ViewPlan whose level lies nearest to elevation
            // zero, and it does not depend on the level being processed. For example, plans on
            // levels at -10, 12 and 30 give the -10 plan.
            var levelPlan = new DB.FilteredElementCollector(doc)
                .OfClass(typeof(DB.ViewPlan))
                .WhereElementIsNotElementType()
                .OfType<DB.ViewPlan>()
                .Where(p => !p.IsTemplate)
                .OrderBy(v => System.Math.Abs(0 - v.GenLevel.ProjectElevation))
                .FirstOrDefault();

            // If no plan view exists, create one on the scope box's level.
            if (levelPlan == null)
            {
                // The scope box's LevelId is used only in this fallback, when no plan exists at
                // all.
                var elementRef = doc.GetElement(scopeBox.LevelId);
                if(elementRef is DB.Level level)
                {
                    var levels = ElementCollector.CollectLevels(RevitState.Document).ToList();
                    // Levels are matched by upper-cased name, so "Level 1" and "LEVEL 1" match.
                    // The levels searched are those of RevitState.Document.
                    var matchingLevel = levels.FirstOrDefault(x => x.Name.ToUpper().Equals(level.Name.ToUpper()));
                    if (matchingLevel != null)
                    {
                        var viewFamilyTypes = new DB.FilteredElementCollector(doc)
                            .OfClass(typeof(DB.ViewFamilyType))
                            .ToElements()
                            .OfType<DB.ViewFamilyType>()
                            .OrderBy(v => v.FamilyName)
                            .ToList();
                        // View family types are sorted by FamilyName, and the first one in the
                        // FloorPlan view family becomes the type of the new host plan.
                        var floorViewFamilyType = viewFamilyTypes.FirstOrDefault(x => x.ViewFamily == DB.ViewFamily.FloorPlan);
                        if (floorViewFamilyType != null)
                        {
                            using (var trans = TransactionUtilities.SetFailureHandling(new DB.Transaction(doc)))
                            {
                                try
                                {
                                    // The host plan is committed in its own transaction, so it
                                    // stays even if creating the elevations fails.
                                    trans.Start("Create Room Elevation View");
                                    levelPlan = DB.ViewPlan.Create(doc, floorViewFamilyType.Id, matchingLevel.Id);
                                    trans.Commit();
                                }
                                catch
                                {
                                    // Do nothing.
                                }
                            }
                            // The note tells the user that a floor plan was added only to host the
                            // elevation markers, and names the level it uses.
                            GlyphLogger.Log(new TaskLog()
                            {
                                ElementId = $"{levelPlan.Id}",
                                ElementName = levelPlan.Name,
                                ElementAction = ElementAction.CreateElevationView,
                                Status = Status.SuccessSeeNotes,
                                Notes = "To place elevations, Glyph had to create a floor plan called \"" + levelPlan.Title + "\", since there was no existing floor plan using the level \""
                                + matchingLevel.Name + "\"."
                            });
                        }
                    }

                    // Null here means there was no same-named level or no floor plan type. The
                    // method returns empty instead of throwing, so the caller gets no elevations
                    // and no error for this pair.
                    if (levelPlan == null)
                    {
                        GlyphLogger.Log(new TaskLog()
                        {
                            ElementId = $"{scopeBox.Id}",
                            ElementName = scopeBox.Name,
                            ElementAction = ElementAction.CreateElevationView,
                            Status = Status.SuccessSeeNotes,
                            Notes = $"Linked scopeboxes associated level not found. The level associated with the linked scope box must match a level in your current document by name.",
                        });
                        return new List<DB.View>();
                    }
                }
            }

            // Reached when no plan exists and the scope box's LevelId does not resolve to a Level.
            if (levelPlan == null)
            {
                throw new GlyphException("Level to place elevation marker was not found.");
            }

            using (var trans = TransactionUtilities.SetFailureHandling(new DB.Transaction(doc)))
            {
                try
                {
                    trans.Start("Create Elevations");
                    // Markers and elevations are committed in one transaction before the count
                    // check, so they stay in the document when the count differs from the name
                    // count.
                    var elevationViews = CreateElevationsByScopeBox(doc, levelPlan, scopeBox, viewFamilyType.Id).Where(x => x != null).ToList();
                    trans.Commit();
                    // Names are assigned by index. This is why exactly as many elevations as names
                    // must come back, normally four.
                    if (elevationViews.Count == elevationNames.Count)
                    {
                        var curIndex = 0;
                        foreach (var elevation in elevationViews)
                        {
                            // Set names and view templates
                            trans.Start("Set Parameters");
                            // Naming and the template for each elevation share one transaction,
                            // which is committed before that elevation's scope box transaction.
                            // The same Transaction object is restarted for each stage.
                            elevation.Name = elevationNames[curIndex];

                            GlyphLogger.Log(new TaskLog()
                            {
                                ElementId = $"{elevation.Id}",
                                ElementName = elevation.Name,
                                ElementAction = ElementAction.CreateElevationView,
                                Status = Status.Success
                            });

                            GlyphLogger.Log(new TaskLog()
                            {
                                ElementId = $"{elevation.Id}",
                                ElementName = elevation.Name,
                                ElementAction = ElementAction.NameChanged,
                                Status = Status.Success
                            });

                            if (viewTemplate != null)
                            {
                                if (viewTemplate.IsTemplate == true)
                                {
                                    elevation.ViewTemplateId = viewTemplate.Id;
                                }
                            }

                            GlyphLogger.Log(new TaskLog()
                            {
                                ElementId = $"{elevation.Id}",
                                ElementName = elevation.Name,
                                ElementAction = ElementAction.ViewTemplateApplied,
                                Status = Status.Success
                            });

                            trans.Commit();
                            trans.Start("Update scope box view parameter");
                            // Binds the elevation to the scope box. A read-only parameter is
                            // logged as Failed with a note and is otherwise skipped.
                            var param = elevation.get_Parameter(DB.BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP);
                            if (!param.IsReadOnly)
                            {
                                param.Set(scopeBox.Id);
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{elevation.Id}",
                                    ElementName = elevation.Name,
                                    ElementAction = ElementAction.UpdateScopeBoxParameter,
                                    Status = Status.Success
                                });
                            }
                            else
                            {
                                GlyphLogger.Log(new TaskLog()
                                {
                                    ElementId = $"{elevation.Id}",
                                    ElementName = elevation.Name,
                                    ElementAction = ElementAction.UpdateScopeBoxParameter,
                                    Status = Status.Failed,
                                    Notes = "ScopeBox parameter is set to ReadOnly"
                                });
                            }

                            trans.Commit();
                            curIndex += 1;
                            // Only elevations that reached this point are collected, and only
                            // these are returned and get parameters set.
                            elevations.Add(elevation);
                        }
                    }
                    else
                    {
                        throw new GlyphException("Creating elevations failed.");
                    }

                    // Parameters for all elevations are set in one transaction. The log entries
                    // carry the scope box name and the elevation id.
                    if (glyphParameterSetter != null && glyphParameterSetter.Filters.Any())
                    {
                        trans.Start("Set Parameters");
                        foreach (var elevation in elevations)
                        {
                            foreach (var filter in glyphParameterSetter.Filters)
                            {
                                var success = ParameterSetterUtil.SetParameter(elevation, filter.ParameterName, filter.Input, out var message);
                                GlyphLogger.Log(new TaskLog()
                                {
                                    Name = scopeBox.Name,
                                    ElementId = $"{elevation.Id}",
                                    Status = success ? Status.Success : Status.Failed,
                                    ElementAction = ElementAction.SetParameter,
                                    Notes = $"Parameter Name:{filter.ParameterName}. {message}"
                                });
                            }
                        }
                        trans.Commit();
                    }
                }
                catch (GlyphException ex)
                {
                    // Rolls back the open stage only. Elevations committed by earlier stages
                    // remain.
                    if (trans.HasStarted())
                    {
                        trans.RollBack();
                    }
                    throw ex;
                }
                catch (Exception ex)
                {
                    if (trans.HasStarted())
                    {
                        trans.RollBack();
                    }
                    throw ex;
                }
            }
            return elevations;
        }

        /// <summary>
        /// Makes two sections through the scope box, one facing each pair of side faces. They are
        /// named E-W and N-S by index, then templated, bound to the scope box and given parameters.
        /// Creation, naming and templates share one transaction, and the scope box binding and the
        /// parameters each commit separately. Returns the sections made, or throws a
        /// GlyphException.
        /// </summary>
        private List<DB.View> MakeSectionViews(DB.Document doc, DB.Element scopeBox, IList<string> sectionNames,
            DB.ViewFamilyType viewFamilyType, DB.View viewTemplate, GlyphFilterSet glyphParameterSetter)
        {
            var sections = new List<DB.View>();
            // The same host plan search as for elevations, but with no fallback. The plan is
            // passed to MakeCubeFromScopeBox to build the box solid.
            var levelPlan = new DB.FilteredElementCollector(doc)
                .OfClass(typeof(DB.ViewPlan))
                .WhereElementIsNotElementType()
                .OfType<DB.ViewPlan>()
                .Where(p => !p.IsTemplate)
                .OrderBy(v => System.Math.Abs(0 - v.GenLevel.ProjectElevation))
                .FirstOrDefault();

            if (levelPlan == null)
            {
                // With no non-template plan in the document there is nothing to build the solid
                // from, so the pair gets no sections.
                throw new GlyphException("Level to place section marker was not found.");
            }

            using (var trans = TransactionUtilities.SetFailureHandling(new DB.Transaction(doc)))
            {
                try
                {
                    trans.Start("Create Sections");
                    var sectionViews = CreateSectionsByScopeBox(doc, levelPlan, scopeBox, viewFamilyType.Id).Where(x => x != null).ToList();
                    // The sections list is filled at once, so the parameter stage at the end
                    // reaches every section made, named or not.
                    sections.AddRange(sectionViews);
                    // When the count differs, the sections keep the names Revit gave them and
                    // NameChanged is logged as Failed. The run still goes on to the template and
                    // scope box stages.
                    if (sectionViews.Count == sectionNames.Count)
                    {
                        var curIndex = 0;
                        foreach (var section in sectionViews)
                        {
                            // Set names
                            section.Name = sectionNames[curIndex];
                            GlyphLogger.Log(new TaskLog()
                            {
                                ElementId = $"{section.Id}",
                                ElementName = section.Name,
                                ElementAction = ElementAction.CreateSectionView,
                                Status = Status.Success
                            });

                            GlyphLogger.Log(new TaskLog()
                            {
                                ElementId = $"{section.Id}",
                                ElementName = section.Name,
                                ElementAction = ElementAction.NameChanged,
                                Status = Status.Success
                            });

                            curIndex += 1;
                        }
                    }
                    else
                    {
                        foreach (var section in sectionViews)
                        {
                            GlyphLogger.Log(new TaskLog()
                            {
                                ElementId = $"{section.Id}",
                                ElementName = section.Name,
                                ElementAction = ElementAction.CreateSectionView,
                                Status = Status.Success
                            });

                            GlyphLogger.Log(new TaskLog()
                            {
                                ElementId = $"{section.Id}",
                                ElementName = section.Name,
                                ElementAction = ElementAction.NameChanged,
                                Status = Status.Failed
                            });
                        }
                    }
                    // Templates are applied to every section made, whether or not naming
                    // succeeded.
                    foreach (var section in sectionViews)
                    {
                        if (viewTemplate != null)
                        {
                            if (viewTemplate.IsTemplate == true)
                            {
                                section.ViewTemplateId = viewTemplate.Id;
                            }
                        }

                        GlyphLogger.Log(new TaskLog()
                        {
                            ElementId = $"{section.Id}",
                            ElementName = section.Name,
                            ElementAction = ElementAction.ViewTemplateApplied,
                            Status = Status.Success
                        });
                    }
                    // Creation, naming and templates are committed here as one stage, so a failure
                    // in the scope box or parameter stages does not undo them.
                    trans.Commit();
                    trans.Start("Update scope box view parameter");
                    foreach (var section in sectionViews)
                    {
                        // Each section is bound to the scope box when its parameter is writable.
                        // The binding runs in a transaction of its own.
                        var param = section.get_Parameter(DB.BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP);
                        if (!param.IsReadOnly)
                        {
                            param.Set(scopeBox.Id);
                        }
                        GlyphLogger.Log(new TaskLog()
                        {
                            ElementId = $"{section.Id}",
                            ElementName = section.Name,
                            ElementAction = ElementAction.UpdateScopeBoxParameter,
                            Status = Status.Success
                        });
                    }
                    trans.Commit();

                    if (glyphParameterSetter != null && glyphParameterSetter.Filters.Any())
                    {
                        trans.Start("Set Parameters");
                        // Parameters are set on every section in one transaction. The log entries
                        // carry the scope box name.
                        foreach (var section in sections)
                        {
                            foreach (var filter in glyphParameterSetter.Filters)
                            {
                                var success = ParameterSetterUtil.SetParameter(section, filter.ParameterName, filter.Input, out var message);
                                GlyphLogger.Log(new TaskLog()
                                {
                                    Name = scopeBox.Name,
                                    ElementId = $"{section.Id}",
                                    Status = success ? Status.Success : Status.Failed,
                                    ElementAction = ElementAction.SetParameter,
                                    Notes = $"Parameter Name:{filter.ParameterName}. {message}"
                                });
                            }
                        }
                        trans.Commit();
                    }
                }
                catch (GlyphException ex)
                {
                    // Only the open stage is rolled back. Earlier committed stages remain inside
                    // the caller's transaction group.
                    if (trans.HasStarted())
                    {
                        trans.RollBack();
                    }
                    throw ex;
                }
                catch (Exception ex)
                {
                    if (trans.HasStarted())
                    {
                        trans.RollBack();
                    }
                    throw ex;
                }
            }
            return sections;
        }

        /// <summary>
        /// Creates one 3D view from the scope box through ViewCreation.CreateElement3DView, passing
        /// cropOffset through (0 from the caller). It then names the view, applies the template,
        /// binds the scope box and sets parameters in three committed stages. Log entries use the
        /// integer form of the view id.
        /// </summary>
        private DB.View Make3DViews(DB.Document doc, DB.Element scopeBox, string uniqueName, DB.ViewFamilyType viewFamilyType,
            DB.View viewTemplate, double cropOffset, GlyphFilterSet glyphParameterSetter)
        {
            DB.View _3dView = null;
            using (var trans = TransactionUtilities.SetFailureHandling(new DB.Transaction(doc)))
            {
                try
                {
                    trans.Start("Create 3D View");
                    _3dView = ViewCreation.CreateElement3DView(scopeBox, viewFamilyType.Id, cropOffset);
                    if (_3dView == null)
                    {
                        throw new GlyphException("Unable to create 3D view.");
                    }

                    // The caller has already made uniqueName unique against the running list of
                    // names.
                    _3dView.Name = uniqueName;

                    GlyphLogger.Log(new TaskLog()
                    {
                        ElementId = $"{FamilyElementUtil.GetElementIdInteger(_3dView.Id)}",
                        ElementName = _3dView.Name,
                        ElementAction = ElementAction.Create3DView,
                        Status = Status.Success
                    });

                    GlyphLogger.Log(new TaskLog()
                    {
                        ElementId = $"{FamilyElementUtil.GetElementIdInteger(_3dView.Id)}",
                        ElementName = _3dView.Name,
                        ElementAction = ElementAction.NameChanged,
                        Status = Status.Success
                    });

                    if (viewTemplate != null)
                    {
                        if (viewTemplate.IsTemplate == true)
                        {
                            // The template is applied only when the resolved view really is a
                            // template, as in the other Make… methods.
                            _3dView.ViewTemplateId = viewTemplate.Id;
                        }
                    }
                    GlyphLogger.Log(new TaskLog()
                    {
                        ElementId = $"{FamilyElementUtil.GetElementIdInteger(_3dView.Id)}",
                        ElementName = _3dView.Name,
                        ElementAction = ElementAction.ViewTemplateApplied,
                        Status = Status.Success
                    });

                    // Creation, naming and template are committed before the scope box stage, so
                    // they survive a failure there.
                    trans.Commit();
                    trans.Start("Set scope box parameter");
                    var param = _3dView.get_Parameter(DB.BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP);
                    // Unlike the plan and elevation paths, a missing parameter is checked for
                    // here. Missing and read-only are both logged as Failed.
                    if (param != null && !param.IsReadOnly)
                    {
                        param.Set(scopeBox.Id);
                        GlyphLogger.Log(new TaskLog()
                        {
                            ElementId = $"{FamilyElementUtil.GetElementIdInteger(_3dView.Id)}",
                            ElementName = _3dView.Name,
                            ElementAction = ElementAction.UpdateScopeBoxParameter,
                            Status = Status.Success
                        });
                    }
                    else
                    {
                        GlyphLogger.Log(new TaskLog()
                        {
                            ElementId = $"{FamilyElementUtil.GetElementIdInteger(_3dView.Id)}",
                            ElementName = _3dView.Name,
                            ElementAction = ElementAction.UpdateScopeBoxParameter,
                            Status = Status.Failed,
                        });
                    }
                    trans.Commit();

                    if (glyphParameterSetter != null && glyphParameterSetter.Filters.Any())
                    {
                        trans.Start("Set Parameters");
                        foreach (var filter in glyphParameterSetter.Filters)
                        {
                            var success = ParameterSetterUtil.SetParameter(_3dView, filter.ParameterName, filter.Input, out var message);
                            // Parameter log entries carry the scope box's id and name, not the 3D
                            // view's.
                            GlyphLogger.Log(new TaskLog()
                            {
                                ElementId = $"{scopeBox.Id}",
                                ElementName = scopeBox.Name,
                                Status = success ? Status.Success : Status.Failed,
                                ElementAction = ElementAction.SetParameter,
                                Notes = $"Parameter Name:{filter.ParameterName}. {message}"
                            });
                        }
                        trans.Commit();
                    }
                }
                catch (GlyphException ex)
                {
                    // Rolls back only the stage in progress. The view remains if its creation
                    // stage was already committed.
                    if (trans.HasStarted())
                    {
                        trans.RollBack();
                    }
                    throw ex;
                }
                catch (Exception ex)
                {
                    if (trans.HasStarted())
                    {
                        trans.RollBack();
                    }
                    throw ex;
                }
            }
            return _3dView;
        }

        /// <summary>
        /// Places four elevation markers, each on the side face of the scope box outline nearest a
        /// target direction, and creates one elevation per marker. It must run inside an open
        /// transaction. The outline is extruded by 1 along Z so its side faces carry the edge
        /// normals, and the top and bottom faces are dropped. Returns the four ViewSections in
        /// creation order, or throws at the first marker that fails.
        /// </summary>
        private IList<DB.ViewSection> CreateElevationsByScopeBox(
            DB.Document doc,
            DB.ViewPlan levelPlan,
            DB.Element scopeBox,
            DB.ElementId elevationViewTypeId,
            int scale = 48)
        {
            IList<DB.ViewSection> elevations = new List<DB.ViewSection>();
            var angle = 0.0;
            // Rotating by an angle of 0 leaves this vector unchanged, so the search starts from
            // +Y.
            var initialDirection = new DB.XYZ(0, 1, 0);
            var directionToMatchFaceNormal = XYZUtil.RotateUnitVector2D(initialDirection, angle);

            // The outline is taken in the host plan. A null loop means the scope box could not be
            // outlined there.
            var curveLoop = ViewCreation.MakeCurveLoopFromScopeBoxInPlanView(levelPlan, scopeBox);
            if (curveLoop == null)
            {
                throw new GlyphException("Elevation curve loop failed.");
            }

            IList<DB.CurveLoop> loops = new List<DB.CurveLoop> { curveLoop };
            // The extrusion height of 1.0 only has to produce side faces. The elevations take
            // their extents from the markers, not from this solid.
            var solid = DB.GeometryCreationUtilities.CreateExtrusionGeometry(loops, DB.XYZ.BasisZ, 1.0);
            if (solid == null)
            {
                throw new GlyphException("Solid Extrusion failed.");
            }
            // Faces whose normal is nearly +Z or -Z are removed, leaving one face per outline
            // edge. A rectangular box leaves four.
            IList<DB.Face> faces = solid.Faces.ToList().Where(f =>
            {
                var faceNormal = f.ComputeNormal(FaceUtil.GetFaceCenter(f));
                return !faceNormal.IsAlmostEqualTo(DB.XYZ.BasisZ)
                && !faceNormal.IsAlmostEqualTo(-DB.XYZ.BasisZ);
            }).ToList();

            // The rotation found from the outline is passed to every marker, so all four markers
            // use the same angle.
            var angleToRotate = ViewUtil.FindAngleToRotate(curveLoop);

            var start = -90;
            // The target turns by -90 degrees before the first marker and again after each one.
            // The four markers therefore look for faces at four successive quarter turns, and the
            // caller's East, South, West, North names follow this order by index.
            directionToMatchFaceNormal = XYZUtil.RotateUnitVector2D(directionToMatchFaceNormal, RalveZo.Common.Math.Math.Angle2Rads(start));

            for (var i = 0; i < 4; i++)
            {
                // Sorting by angle picks the face whose centre normal points closest to the target
                // direction.
                var face = faces.OrderBy(f => f.ComputeNormal(FaceUtil.GetFaceCenter(f)).AngleTo(directionToMatchFaceNormal)).FirstOrDefault();
                var elevationMarker = ViewCreation.CreateElevationMarkerAtFace(face, levelPlan, elevationViewTypeId, scale, angleToRotate);
                if (elevationMarker == null)
                {
                    throw new GlyphException("Elevation Marker creation failed.");
                }
                // Index i is the marker slot for the new elevation. The four markers get slots 0
                // to 3 in turn, one elevation each.
                var elevation = elevationMarker.CreateElevation(doc, levelPlan.Id, i);

                directionToMatchFaceNormal = XYZUtil.RotateUnitVector2D(directionToMatchFaceNormal, RalveZo.Common.Math.Math.Angle2Rads(start));

                elevations.Add(elevation);
            }

            return elevations;
        }

        /// <summary>
        /// Builds a solid from the scope box, keeps one side face per normal direction, and creates
        /// two sections through the solid's centroid, one along each kept face normal. Exactly two
        /// distinct side directions are required, as a rectangular box gives, and any other count
        /// throws. It runs inside the caller's open transaction.
        /// </summary>
        private IList<DB.ViewSection> CreateSectionsByScopeBox(DB.Document doc, DB.ViewPlan plan, DB.Element scopeBox, DB.ElementId viewFamilyTypeId)
        {
            IList<DB.ViewSection> sections = new List<DB.ViewSection>();
            var solid = ViewCreation.MakeCubeFromScopeBox(plan, scopeBox);
            if (solid == null)
            {
                throw new GlyphException("Solid creation failed.");
            }

            // Top and bottom faces are dropped by their normals, just as in
            // CreateElevationsByScopeBox.
            IList<DB.Face> faces = solid.Faces.ToList().Where(f =>
            {
                var faceNormal = f.ComputeNormal(FaceUtil.GetFaceCenter(f));
                return !faceNormal.IsAlmostEqualTo(DB.XYZ.BasisZ)
                && !faceNormal.IsAlmostEqualTo(-DB.XYZ.BasisZ);
            }).ToList();

            IList<DB.Face> uniqueFaces = new List<DB.Face>();

            foreach (var f in faces)
            {
                // A face is kept only if its normal is not parallel to one already kept. The check
                // below requires this to leave exactly two faces.
                if (!uniqueFaces.Any(x => x.FaceNormal().IsParallel(f.FaceNormal())))
                {
                    uniqueFaces.Add(f);
                }
            }

            if (uniqueFaces.Count() != 2)
            {
                throw new GlyphException("Section creation failed.");
            }

            // Both sections pass through this centroid, so they cross at the middle of the box.
            var origin = solid.ComputeCentroid();
            var faceOne = uniqueFaces.FirstOrDefault();
            if (faceOne == null)
            {
                throw new GlyphException("Section creation failed.");
            }

            var faceOneNormal = faceOne.FaceNormal();

            var faceeOneCurveLoop = faceOne.GetEdgesAsCurveLoops().FirstOrDefault();
            if (faceeOneCurveLoop == null)
            {
                throw new GlyphException("Section creation failed.");
            }
            // Width and height start at 1.0 and are replaced from the face's edge loop. Vertical
            // edges set the height, and the first non-vertical edge sets the width and ends the
            // loop. For example, a loop that starts with a vertical edge of 10 and then a
            // horizontal edge of 30 gives height 10 and width 30. A loop that starts with a
            // horizontal edge keeps height at 1.0.
            var faceOneWidth = 1.0;
            var sectionHeight = 1.0;
            foreach (DB.Curve curve in faceeOneCurveLoop)
            {
                if (curve.Direction().IsParallel(DB.XYZ.BasisZ))
                {
                    sectionHeight = curve.Length;
                }
                else
                {
                    faceOneWidth = curve.Length;
                    break;
                }
            }

            // uniqueFaces has exactly two entries here because of the count check above.
            var faceTwo = uniqueFaces[1];
            if (faceTwo == null)
            {
                throw new GlyphException("Section creation failed.");
            }
            var faceTwoNormal = faceTwo.FaceNormal();
            var faceTwoCurveLoop = faceTwo.GetEdgesAsCurveLoops().FirstOrDefault();
            if (faceTwoCurveLoop == null)
            {
                throw new GlyphException("Section creation failed.");
            }
            // Only the width of the second face is read, from its first non-vertical edge. The
            // height comes from the first face.
            var sectionWidth = 1.0;

            foreach (DB.Curve curve in faceTwoCurveLoop)
            {
                if (!curve.Direction().IsParallel(DB.XYZ.BasisZ))
                {
                    sectionWidth = curve.Length;
                    break;
                }
            }

            // Section A faces face one's normal with face one's width, then the common height,
            // then face two's width as the last argument. Section B swaps the two widths. For
            // example, face one 30 wide and face two 20 wide give A (30, h, 20) and B (20, h, 30).
            var sectionA = ViewCreation.CreateSection(doc, viewFamilyTypeId, origin, faceOneNormal, faceOneWidth, sectionHeight, sectionWidth);
            sections.Add(sectionA);
            var sectionB = ViewCreation.CreateSection(doc, viewFamilyTypeId, origin, faceTwoNormal, sectionWidth, sectionHeight, faceOneWidth);
            sections.Add(sectionB);
            return sections;
        }

        /// <summary>
        /// Hides viewer elements (category OST_Viewers) that reach outside the view's own bounding
        /// box, unless their type is in the Detail view family. Any exception, such as a null
        /// bounding box, is swallowed. Hiding happens once at the end, so in that case nothing is
        /// hidden. It must run inside an open transaction, and it is public and static.
        /// </summary>
        public static void HideSectionsAndViewsThatCrossViewBoundingBox(DB.View view)
        {
            try
            {
                var hiddenElements = new List<DB.ElementId>();
                // These are the bounds of the view itself, taken with a null view argument. Every
                // viewer is compared against them.
                var boundingBox = view.get_BoundingBox(null);
                var min = boundingBox.Min;
                var max = boundingBox.Max;

                // The collector is scoped to the view's id, so only elements visible in this view
                // are tested.
                var viewElements = new DB.FilteredElementCollector(view.Document, view.Id);
                var viewportFilter = new DB.ElementCategoryFilter(DB.BuiltInCategory.OST_Viewers);
                var fullViewElements = viewElements.WherePasses(viewportFilter).WhereElementIsNotElementType().ToElements().ToList();

                foreach (var e in fullViewElements)
                {
                    // Check the viewer's view family type.
                    var typeIdP = e.GetTypeId();
                    if (typeIdP != null)
                    {
                        var viewFamilyType = view.Document.GetElement(typeIdP) as DB.ViewFamilyType;
                        // Viewers whose type is not a ViewFamilyType are never hidden, and neither
                        // are viewers whose family is Detail.
                        if (viewFamilyType != null && viewFamilyType.ViewFamily != DB.ViewFamily.Detail)
                        {
                            var elementBoundingBox = e.get_BoundingBox(view);
                            // Plan kinds compare only X and Y. For example, with a view box of X
                            // 0..100 and a marker spanning X 95..105, Max.X 105 > 100, so the
                            // marker is hidden.
                            if (view.ViewType == DB.ViewType.FloorPlan ||
                                 view.ViewType == DB.ViewType.CeilingPlan ||
                                 view.ViewType == DB.ViewType.EngineeringPlan ||
                                 view.ViewType == DB.ViewType.AreaPlan)
                            {
                                // Don't care about Z
                                if (elementBoundingBox.Max.X > max.X ||
                                    elementBoundingBox.Max.Y > max.Y ||
                                    elementBoundingBox.Min.X < min.X ||
                                    elementBoundingBox.Min.Y < min.Y)
                                {
                                    hiddenElements.Add(e.Id);
                                }
                            }
                            else
                            {
                                // All other view kinds also compare Z, so a viewer sticking out
                                // above or below the box is hidden too.
                                if (elementBoundingBox.Max.X > max.X ||
                                    elementBoundingBox.Max.Y > max.Y ||
                                    elementBoundingBox.Max.Z > max.Z ||
                                    elementBoundingBox.Min.X < min.X ||
                                    elementBoundingBox.Min.Y < min.Y ||
                                    elementBoundingBox.Min.Z < min.Z)
                                {
                                    hiddenElements.Add(e.Id);
                                }
                            }
                        }
                    }
                }
                // Hide Elements
                if (hiddenElements.Any())
                {
                    // All collected ids are hidden in one call. An exception earlier in the loop
                    // therefore leaves everything visible.
                    view.HideElements(hiddenElements);
                }
            }
            catch (Exception)
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// Pairs one level and scope box with the views made for them. Execute reads
        /// LevelScopeBox.Item1 as the level and Item2 as the scope box when it builds the input
        /// ids.
        /// </summary>
        private struct LevelScopeboxViews
        {
            /// <summary>
            /// Both members are typed as Element. Only their UniqueId values are used when the
            /// output units are built.
            /// </summary>
            public (DB.Element, DB.Element) LevelScopeBox;
            /// <summary>
            /// The views for this pair in creation order, and an empty list when every view type
            /// failed.
            /// </summary>
            public List<DB.View> Views;
        }
    }
}
