/*
 * Creates plan, reflected ceiling plan, structural plan and area plan views for a set of selected
 * levels in a Revit document, and reports which new views belong to which level. Execute first
 * runs SettingsPreprocessor, which resolves the selected unique ids to Level elements. It also
 * turns each enabled view-type setting into a tuple of setting, view family type, optional parent
 * view and optional template, and any invalid setting stops the run before anything is created.
 * CreateViewsByLevel then loops over the levels inside one transaction group and calls
 * CreatePlanView once per configured view type. A shared list of existing view names keeps every
 * generated name distinct, and failures are logged through GlyphLogger and raised as
 * GlyphException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Views;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Revit.Commands.General.ParameterSetter;
using RalveZo.Glyph.Revit.Commands.Views.Helpers;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Views;
using ViewType = RalveZo.Glyph.Model.Enums.ViewType;

namespace RalveZo.Glyph.Revit.Commands.Views;

/// <summary>
/// Manual mode means Revit opens no transaction for the command, so every change goes through the
/// TransactionGroup in CreateViewsByLevel and the Transaction in CreatePlanView.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class CreateViewsByLevelCommand : GlyphExternalCommand
{
    /// <summary>
    /// Validates the task input and settings, then resolves them into the valid levels and one
    /// tuple per view type: ps is the setting, pvft the view family type, pv the parent view and pr
    /// the template. A tuple stays default, with all four members null, when its view type has no
    /// MakeView setting. It also stays default when the creation mode is neither Template nor
    /// Dependent. CreateViewsByLevel reads an all-null tuple as "skip this view type". Each guard
    /// writes a TaskLog before throwing, so the log keeps the reason even though Execute rewraps
    /// the exception.
    /// </summary>
    private (
        List<Level> Levels,
        (ViewCreationSetting ps, ViewFamilyType pvft, View? pv, View? pr) planSettings,
        (ViewCreationSetting ps, ViewFamilyType pvft, View? pv, View? pr) rcpSettings,
        (ViewCreationSetting ps, ViewFamilyType pvft, View? pv, View? pr) structPlanSettings,
        (ViewCreationSetting ps, ViewFamilyType pvft, View? pv, View? pr) areaPlanSettings)
        SettingsPreprocessor(Document doc,
            IGlyphTaskSettings taskSettings,
            List<GlyphElementUnit>? glyphElementUnits)
    {
        #region Preprocessing Guard Clauses

        // Guard clause - Check if there are levels to process
        if (glyphElementUnits == null || !glyphElementUnits.Any())
        {
            // A null list and an empty list both end here, logged as SuccessSeeNotes so an empty
            // selection reads as a note, although Execute rethrows it with Status.Failed.
            GlyphLogger.Log(
                new TaskLog
                {
                    Status = Status.SuccessSeeNotes,
                    Notes = "No levels were selected."
                }
            );
            // Throwing here stops preprocessing before any element in the document is read.
            throw new GlyphException(
                Status.SuccessSeeNotes,
                "No levels were selected.");
        }

        // Ids from all units are flattened into one list of candidate levels, so units that exist
        // but carry no ids still fall through to the next guard.
        var inputUniqueIds =
            glyphElementUnits.SelectMany(u => u.InputUniqueIds).ToList();

        // Guard clause - Check if there are levels to process
        if (!inputUniqueIds.Any())
        {
            GlyphLogger.Log(
                new TaskLog
                {
                    Status = Status.SuccessSeeNotes,
                    Notes = "No levels were selected."
                }
            );
            throw new GlyphException(
                Status.SuccessSeeNotes,
                "No levels were selected.");
        }

        // Guard clause - Check that settings are not null and isinstance of ViewCreationSettings
        if (taskSettings is not ViewCreationSettings vcs)
        {
            // The pattern match rejects both a null taskSettings and settings of any other type,
            // and it binds vcs for every later step.
            GlyphLogger.Log(
                new TaskLog
                {
                    Status = Status.Failed,
                    Notes = "No view creation settings were chosen."
                }
            );
            throw new GlyphException(
                Status.Failed,
                "No view creation settings were chosen.");
        }

        // Guard clause - Check that at least one view creation setting is in Make Mode
        var vcSettings = vcs.AllViewCreationSettings
            .Where(x => x.MakeView)
            .ToList();
        // The filtered list only serves this emptiness check, because each view type is looked up
        // again from AllViewCreationSettings below.
        if (vcs is null || !vcSettings.Any())
        {
            GlyphLogger.Log(
                new TaskLog
                {
                    Status = Status.SuccessSeeNotes,
                    Notes = "No view type settings were chosen."
                }
            );
            throw new GlyphException(
                Status.SuccessSeeNotes,
                "No view type settings were chosen.");
        }

        #endregion

        #region Input Values

        // An id that does not resolve, or that resolves to a non-level element, is logged and
        // skipped, so one bad id does not stop the other levels. For example, ids for two levels
        // and one wall give two valid levels and one Failed log.
        var validLevels = new List<Level>();

        foreach (var levelId in inputUniqueIds)
        {
            // GetElement is given the unique id string here, not an ElementId.
            var levelElement = doc.GetElement(levelId);

            if (levelElement is null || !(levelElement is Level))
            {
                GlyphLogger.Log(
                    new TaskLog
                    {
                        Status = Status.Failed,
                        Notes = "Level selected is invalid."
                    }
                );
            }
            else
            {
                validLevels.Add(levelElement as Level);
            }
        }

        // This is reached only when every id was invalid, and the run stops because there is no
        // level to create views on.
        if (!validLevels.Any())
        {
            GlyphLogger.Log(
                new TaskLog
                {
                    Status = Status.SuccessSeeNotes,
                    Notes = "No Levels were selected."
                }
            );
            throw new GlyphException(
                Status.Failed,
                "No Levels were selected.");
        }

        (ViewCreationSetting ps, ViewFamilyType pvft, View? pv, View? pr)
            planSettings = default;

        // Get Plan View settings
        var vcsPlan = vcs.AllViewCreationSettings.FirstOrDefault(x =>
            x.MakeView && x.ViewType == ViewType.Plan);
        // The same checks run for each of the four view types in turn. The family type id must
        // resolve to a ViewFamilyType, and its family name must match the name mapped from the
        // setting's ViewType. In Dependent mode the parent view must also be duplicable. Only the
        // first MakeView setting of a given type is used, and later settings of the same type are
        // ignored.
        if (vcsPlan != null)
        {
            // Get ViewFamilyType
            if (vcsPlan.ViewFamilyTypeId == null ||
                doc.GetElement(vcsPlan.ViewFamilyTypeId) is not ViewFamilyType
                    viewFamilyType)
            {
                GlyphLogger.Log(
                    new TaskLog
                    {
                        Status = Status.Failed,
                        Notes = "Plan view family type selected is invalid."
                    }
                );

                throw new GlyphException(
                    Status.Failed,
                    "Plan view family type selected is invalid.");
            }

            // Check for errors
            if (!viewFamilyType.FamilyName.Equals(
                    vcsPlan.ViewType.ViewTypeToRevitViewFamilyName()))
            {
                // A family type whose FamilyName differs from the name that
                // ViewTypeToRevitViewFamilyName gives is rejected. string.Equals is ordinal here,
                // so case and spelling must match exactly.
                GlyphLogger.Log(
                    new TaskLog
                    {
                        ElementAction = ElementAction.CreatePlanView,
                        Status = Status.Failed,
                        Notes =
                            $"View family type is not valid to create {vcsPlan.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    }
                );

                throw new GlyphException(
                    Status.Failed,
                    $"View family type is not valid to create {vcsPlan.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
            }

            // Get ViewTemplate - Templates aren't required. Map to null if not provided.
            if (vcsPlan.CreationModeSelected == ViewCreationMode.Template)
            {
                // Template mode keeps no parent view. The template lookup uses a plain as cast, so
                // an id that does not resolve to a View leaves pr null and the view is later
                // created without a template.
                planSettings = (
                    vcsPlan,
                    viewFamilyType,
                    null,
                    doc.GetElement(vcsPlan.ViewTemplate) as View);
            }

            // Get Parent View to duplicate
            if (vcsPlan.CreationModeSelected == ViewCreationMode.Dependent)
            {
                // Dependent mode keeps both the parent view and the template, so CreatePlanView
                // can apply both.
                var parentView =
                    doc.GetElement(vcsPlan.ParentViewIdSelected) as View;
                // CanViewBeDuplicated with the plain Duplicate option tests that the chosen
                // element is a usable source view. A null parent, or one that cannot be
                // duplicated, aborts the whole run.
                if (parentView is null ||
                    !parentView.CanViewBeDuplicated(
                        ViewDuplicateOption.Duplicate))
                {
                    GlyphLogger.Log(
                        new TaskLog
                        {
                            Status = Status.Failed,
                            Notes = "Parent view selected is invalid."
                        }
                    );
                    throw new GlyphException(
                        Status.Failed,
                        "Parent view selected is invalid.");
                }
                else
                {
                    // The template is resolved the same loose way as in Template mode, so pr may
                    // still be null here.
                    planSettings = (
                        vcsPlan,
                        viewFamilyType,
                        parentView,
                        doc.GetElement(vcsPlan.ViewTemplate) as View);
                }
            }
        }

        (ViewCreationSetting ps, ViewFamilyType pvft, View? pv, View? pr)
            rcpSettings = default;

        // Get RCP View settings
        var vcsRcp = vcs.AllViewCreationSettings.FirstOrDefault(x =>
            x.MakeView && x.ViewType == ViewType.ReflectedCeilingPlan);
        // The same steps as for plan views, applied to the ReflectedCeilingPlan setting and logged
        // with the CreateRCPView action.
        if (vcsRcp != null)
        {
            // Get ViewFamilyType
            if (vcsRcp.ViewFamilyTypeId == null ||
                doc.GetElement(vcsRcp.ViewFamilyTypeId) is not ViewFamilyType
                    viewFamilyType)
            {
                GlyphLogger.Log(
                    new TaskLog
                    {
                        Status = Status.Failed,
                        Notes = "RCP view family type selected is invalid."
                    }
                );

                throw new GlyphException(
                    Status.Failed,
                    "RCP view family type selected is invalid.");
            }

            // Check for errors
            if (!viewFamilyType.FamilyName.Equals(
                    vcsRcp.ViewType.ViewTypeToRevitViewFamilyName()))
            {
                GlyphLogger.Log(
                    new TaskLog
                    {
                        ElementAction = ElementAction.CreateRCPView,
                        Status = Status.Failed,
                        Notes =
                            $"View family type is not valid to create {vcsRcp.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    }
                );

                throw new GlyphException(
                    Status.Failed,
                    $"View family type is not valid to create {vcsRcp.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
            }

            // Get ViewTemplate - Templates aren't required. Map to null if not provided.
            if (vcsRcp.CreationModeSelected == ViewCreationMode.Template)
            {
                rcpSettings = (
                    vcsRcp,
                    viewFamilyType,
                    null,
                    doc.GetElement(vcsRcp.ViewTemplate) as View);
            }

            // Get Parent View to duplicate
            if (vcsRcp.CreationModeSelected == ViewCreationMode.Dependent)
            {
                var parentView =
                    doc.GetElement(vcsRcp.ParentViewIdSelected) as View;
                if (parentView is null ||
                    !parentView.CanViewBeDuplicated(
                        ViewDuplicateOption.Duplicate))
                {
                    GlyphLogger.Log(
                        new TaskLog
                        {
                            Status = Status.Failed,
                            Notes = "Parent view selected is invalid."
                        }
                    );
                    throw new GlyphException(
                        Status.Failed,
                        "Parent view selected is invalid.");
                }
                else
                {
                    rcpSettings = (
                        vcsRcp,
                        viewFamilyType,
                        parentView,
                        doc.GetElement(vcsRcp.ViewTemplate) as View);
                }
            }
        }

        (ViewCreationSetting ps, ViewFamilyType pvft, View? pv, View? pr)
            structPlanSettings = default;

        // Get Structural Plan View settings
        var vcsStructPlan = vcs.AllViewCreationSettings.FirstOrDefault(x =>
            x.MakeView && x.ViewType == ViewType.StructuralPlan);
        // The same steps again for the StructuralPlan setting, whose messages and log action reuse
        // the plan-view wording.
        if (vcsStructPlan != null)
        {
            // Get ViewFamilyType
            if (vcsStructPlan.ViewFamilyTypeId == null ||
                doc.GetElement(vcsStructPlan.ViewFamilyTypeId) is not
                    ViewFamilyType viewFamilyType)
            {
                GlyphLogger.Log(
                    new TaskLog
                    {
                        Status = Status.Failed,
                        Notes = "Plan view family type selected is invalid."
                    }
                );

                throw new GlyphException(
                    Status.Failed,
                    "Plan view family type selected is invalid.");
            }

            // Check for errors
            if (!viewFamilyType.FamilyName.Equals(
                    vcsStructPlan.ViewType.ViewTypeToRevitViewFamilyName()))
            {
                GlyphLogger.Log(
                    new TaskLog
                    {
                        ElementAction = ElementAction.CreatePlanView,
                        Status = Status.Failed,
                        Notes =
                            $"View family type is not valid to create {vcsStructPlan.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    }
                );

                throw new GlyphException(
                    Status.Failed,
                    $"View family type is not valid to create {vcsStructPlan.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
            }

            // Get ViewTemplate - Templates aren't required. Map to null if not provided.
            if (vcsStructPlan.CreationModeSelected ==
                ViewCreationMode.Template)
            {
                structPlanSettings = (
                    vcsStructPlan,
                    viewFamilyType,
                    null,
                    doc.GetElement(vcsStructPlan.ViewTemplate) as View);
            }

            // Get Parent View to duplicate
            if (vcsStructPlan.CreationModeSelected == ViewCreationMode.Dependent)
            {
                var parentView =
                    doc.GetElement(vcsStructPlan.ParentViewIdSelected) as
                        View;
                if (parentView is null ||
                    !parentView.CanViewBeDuplicated(
                        ViewDuplicateOption.Duplicate))
                {
                    GlyphLogger.Log(
                        new TaskLog
                        {
                            Status = Status.Failed,
                            Notes = "Parent view selected is invalid."
                        }
                    );
                    throw new GlyphException(
                        Status.Failed,
                        "Parent view selected is invalid.");
                }
                else
                {
                    structPlanSettings = (
                        vcsStructPlan,
                        viewFamilyType,
                        parentView,
                        doc.GetElement(vcsStructPlan.ViewTemplate) as View);
                }
            }
        }

        (ViewCreationSetting ps, ViewFamilyType pvft, View? pv, View? pr)
            areaPlanSettings = default;

        // Get Area Plan View settings
        var vcsAreaPlan = vcs.AllViewCreationSettings.FirstOrDefault(x =>
            x.MakeView && x.ViewType == ViewType.AreaPlan);
        // The same steps for the AreaPlan setting, again with plan-view wording in the log.
        if (vcsAreaPlan != null)
        {
            // Get ViewFamilyType
            if (vcsAreaPlan.ViewFamilyTypeId == null ||
                doc.GetElement(vcsAreaPlan.ViewFamilyTypeId) is not ViewFamilyType
                    viewFamilyType)
            {
                GlyphLogger.Log(
                    new TaskLog
                    {
                        Status = Status.Failed,
                        Notes = "Plan view family type selected is invalid."
                    }
                );

                throw new GlyphException(
                    Status.Failed,
                    "Plan view family type selected is invalid.");
            }

            // Check for errors
            if (!viewFamilyType.FamilyName.Equals(
                    vcsAreaPlan.ViewType.ViewTypeToRevitViewFamilyName()))
            {
                GlyphLogger.Log(
                    new TaskLog
                    {
                        ElementAction = ElementAction.CreatePlanView,
                        Status = Status.Failed,
                        Notes =
                            $"View family type is not valid to create {vcsAreaPlan.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                    }
                );

                throw new GlyphException(
                    Status.Failed,
                    $"View family type is not valid to create {vcsAreaPlan.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
            }

            // Get ViewTemplate - Templates aren't required. Map to null if not provided.
            if (vcsAreaPlan.CreationModeSelected == ViewCreationMode.Template)
            {
                areaPlanSettings = (
                    vcsAreaPlan,
                    viewFamilyType,
                    null,
                    doc.GetElement(vcsAreaPlan.ViewTemplate) as View);
            }

            // Get Parent View to duplicate
            if (vcsAreaPlan.CreationModeSelected == ViewCreationMode.Dependent)
            {
                var parentView =
                    doc.GetElement(vcsAreaPlan.ParentViewIdSelected) as
                        View;
                if (parentView is null ||
                    !parentView.CanViewBeDuplicated(
                        ViewDuplicateOption.Duplicate))
                {
                    GlyphLogger.Log(
                        new TaskLog
                        {
                            Status = Status.Failed,
                            Notes = "Parent view selected is invalid."
                        }
                    );
                    throw new GlyphException(
                        Status.Failed,
                        "Parent view selected is invalid.");
                }
                else
                {
                    areaPlanSettings = (
                        vcsAreaPlan,
                        viewFamilyType,
                        parentView,
                        doc.GetElement(vcsAreaPlan.ViewTemplate) as View);
                }
            }
        }

        #endregion

        // The tuples come back in a fixed order and Execute deconstructs them by position, so
        // reordering them here would feed one view type's settings to another.
        return (
            validLevels,
            planSettings,
            rcpSettings,
            structPlanSettings,
            areaPlanSettings);
    }

    /// <summary>
    /// Entry point that validates through SettingsPreprocessor, builds the views, and converts each
    /// level's result into a GlyphElementUnit. Each unit's input is the level's unique id and its
    /// outputs are the unique ids of the views created for that level. A level that gets no views
    /// still yields a unit, with an empty output list.
    /// </summary>
    public override List<GlyphElementUnit> Execute(IGlyphTaskSettings? taskSettings,
        List<GlyphElementUnit>? selectedElementLists, Action<int> updateProgressBar)
    {
        try
        {
            #region Preprocessing

            // Preprocess Settings and Validate Input Data
            var (levels, planViewSettings, rcpViewSettings,
                    structuralPlanViewSettings, areaPlanViewSettings) =
                SettingsPreprocessor(RevitState.Document, taskSettings,
                    selectedElementLists);

            #endregion

            // Get Glyph Element Units
            var glyphElementUnits = CreateViewsByLevel(RevitState.Document,
                levels,
                planViewSettings, rcpViewSettings, structuralPlanViewSettings,
                areaPlanViewSettings, updateProgressBar).Select(e =>
                new GlyphElementUnit
                {
                    InputUniqueIds = new List<string> { e.Level.UniqueId },
                    OutputUniqueIds = e.NewViews.Select(v => v.UniqueId)
                        .ToList()
                }).ToList();

            // CreateViewsByLevel leaves the bar at 90 or below, so 100 is reported only here,
            // after every view has succeeded.
            updateProgressBar(100);
            return glyphElementUnits;
        }
        catch (GlyphException ge)
        {
            // Every GlyphException leaves this method with Status.Failed, including the
            // SuccessSeeNotes ones raised by the preprocessing guards, and a null message becomes
            // an empty string.
            throw new GlyphException(Status.Failed, ge.Message ?? "");
        }
        catch (Exception e)
        {
            // Exceptions other than GlyphException are logged with their full text before being
            // thrown again.
            GlyphLogger.Log(
                new TaskLog { Status = Status.Failed, Notes = e.ToString() }
            );
            throw e;
        }
    }

    /// <summary>
    /// Creates the configured views for each level in the order plan, RCP, structural plan, area
    /// plan, and pairs each level with the views made for it. All the work sits in one transaction
    /// group. A failure throws out of the loop before Assimilate, and disposing the unfinished
    /// group rolls back the views already made in this run. The loop dereferences levels directly,
    /// so callers pass the non-empty list from SettingsPreprocessor.
    /// </summary>
    private List<(Element Level, List<View> NewViews)> CreateViewsByLevel(
        Document doc,
        List<Level>? levels,
        (ViewCreationSetting ps, ViewFamilyType pvft, View? pv, View? pr)
            planViewSettings,
        (ViewCreationSetting ps, ViewFamilyType pvft, View? pv, View? pr)
            rcpViewSettings,
        (ViewCreationSetting ps, ViewFamilyType pvft, View? pv, View? pr)
            structuralPlanViewSettings,
        (ViewCreationSetting ps, ViewFamilyType pvft, View? pv, View? pr)
            areaPlanViewSettings, Action<int> updateProgressBar)
    {
        // Holds the names of every view already in the document. Each new name is appended after
        // creation, so later levels and view types in the same run cannot reuse it.
        var existingViewNames = ElementCollector.CollectAllViewsInDocument(doc)
            .Select(x => x.Name).ToList();
        var viewsByLevel = new List<(Element, List<View>)>();

        var progress = 0;
        // The loop spreads 90 percent of the bar over the levels in equal integer steps. For
        // example, 4 levels give 90 / 4 = 22 per level and end at 88, while 7 levels give 12 each
        // and end at 84. Above 90 levels the step is 0, and the bar stays at 0 until Execute sets
        // 100.
        var interval = levels != null && levels.Any() ? 90 / levels.Count : 0;
        updateProgressBar(progress);
        
        // Grouping lets each CreatePlanView call commit its own transactions while the whole run
        // still becomes one undo entry through Assimilate. Without Assimilate the group is
        // discarded as a whole.
        using (var tg = new TransactionGroup(doc))
        {
            tg.Start("Create Views By Level");

            foreach (var level in levels)
            {
                // Progress advances before the level's views are built, so the bar counts the
                // level being worked on.
                progress += interval;
                updateProgressBar(progress);

                var newViews = new List<View>();

                #region Plan Views

                // An all-null tuple means SettingsPreprocessor did not configure this view type,
                // so the type is skipped for every level. A tuple that was set always has ps and
                // pvft, so in practice the first test decides.
                if (planViewSettings.ps != null || planViewSettings.pvft != null
                                                || planViewSettings.pv != null ||
                                                planViewSettings.pr != null)
                {
                    // Parse Settings
                    var settings = planViewSettings.ps;
                    var viewFamilyType = planViewSettings.pvft;
                    var viewToDuplicate = planViewSettings.pv;
                    var viewTemplate = planViewSettings.pr;

                    // Get View Name
                    var viewNameCandidate =
                        settings.ViewNaming.GetSettingString(level);
                    // GetUniqueViewName takes the candidate produced by the naming setting plus
                    // the names already taken. Through hasIllegalCharacters it reports whether it
                    // removed characters, and the name it returns is the one applied to the view.
                    var viewName =
                        ViewUtil.GetUniqueViewName(viewNameCandidate,
                            existingViewNames, out var hasIllegalCharacters);
                    if (hasIllegalCharacters)
                    {
                        // Removed characters do not stop creation; the change is logged as a note
                        // showing both the candidate and the final name.
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.CreatePlanView,
                            Status = Status.SuccessSeeNotes,
                            Notes =
                                $"View name '{viewNameCandidate}' contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{viewName}'"
                        });
                    }

                    // Any failure is logged against the level and rethrown as a Status.Failed
                    // GlyphException, which ends the loop and so abandons the whole transaction
                    // group.
                    try
                    {
                        // Get View
                        var newView = CreatePlanView(doc,
                            (Level)level,
                            viewName,
                            viewFamilyType,
                            settings.CreationModeSelected,
                            viewToDuplicate,
                            viewTemplate,
                            settings.ParameterSetter
                        );

                        // CreatePlanView throws rather than returning null on its own failure
                        // paths, so this check is a second guard.
                        if (newView is null)
                        {
                            throw new GlyphException("Plan view failed");
                        }
                        
                        // Only a non-null view reaches the list, so NewViews holds exactly the
                        // views created for this level.
                        newViews.Add(newView);
                        existingViewNames.Add(viewName);
                    }
                    catch (GlyphException ge)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.CreatePlanView,
                            Status = Status.Failed,
                            Notes = ge.Message
                        });
                        throw new GlyphException(Status.Failed, ge.Message);
                    }
                    catch (Exception e)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.CreatePlanView,
                            Status = Status.Failed,
                            Notes = e.ToString()
                        });
                        // The stack trace is appended to the message because the new
                        // GlyphException is built without an inner exception.
                        throw new GlyphException(Status.Failed,
                            e.Message + " " + e.StackTrace);
                    }
                }

                #endregion

                #region RCP Views

                // RCP views go through the same CreatePlanView call, and the kind of plan made is
                // set by the view family type passed to ViewPlan.Create.
                if (rcpViewSettings.ps != null || rcpViewSettings.pvft != null
                                               || rcpViewSettings.pv != null ||
                                               rcpViewSettings.pr != null)
                {
                    // Parse Settings
                    var settings = rcpViewSettings.ps;
                    var viewFamilyType = rcpViewSettings.pvft;
                    var viewToDuplicate = rcpViewSettings.pv;
                    var viewTemplate = rcpViewSettings.pr;

                    // Get View Name
                    var viewNameCandidate =
                        settings.ViewNaming.GetSettingString(level);
                    var viewName =
                        ViewUtil.GetUniqueViewName(viewNameCandidate,
                            existingViewNames, out var hasIllegalCharacters);
                    if (hasIllegalCharacters)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.CreateRCPView,
                            Status = Status.SuccessSeeNotes,
                            Notes =
                                $"View name '{viewNameCandidate}' contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{viewName}'"
                        });
                    }

                    try
                    {
                        // Get View
                        var newView = CreatePlanView(doc,
                            (Level)level,
                            viewName,
                            viewFamilyType,
                            settings.CreationModeSelected,
                            viewToDuplicate,
                            viewTemplate,
                            settings.ParameterSetter
                        );

                        if (newView is null)
                        {
                            throw new GlyphException("View created failed");
                        }
                        
                        newViews.Add(newView);
                        existingViewNames.Add(viewName);
                    }
                    catch (GlyphException ge)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.CreateRCPView,
                            Status = Status.Failed,
                            Notes = ge.Message
                        });
                        throw new GlyphException(Status.Failed, ge.Message);
                    }
                    catch (Exception e)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.CreateRCPView,
                            Status = Status.Failed,
                            Notes = e.ToString()
                        });
                        throw new GlyphException(Status.Failed,
                            e.Message + " " + e.StackTrace);
                    }
                }

                #endregion

                #region Structural Plan Views

                // Structural plans follow the same path and are logged with the CreatePlanView
                // action.
                if (structuralPlanViewSettings.ps != null
                    || structuralPlanViewSettings.pvft != null
                    || structuralPlanViewSettings.pv != null
                    || structuralPlanViewSettings.pr != null)
                {
                    // Parse Settings
                    var settings = structuralPlanViewSettings.ps;
                    var viewFamilyType = structuralPlanViewSettings.pvft;
                    var viewToDuplicate = structuralPlanViewSettings.pv;
                    var viewTemplate = structuralPlanViewSettings.pr;

                    // Get View Name
                    var viewNameCandidate =
                        settings.ViewNaming.GetSettingString(level);
                    var viewName =
                        ViewUtil.GetUniqueViewName(viewNameCandidate,
                            existingViewNames, out var hasIllegalCharacters);
                    if (hasIllegalCharacters)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.CreatePlanView,
                            Status = Status.SuccessSeeNotes,
                            Notes =
                                $"View name '{viewNameCandidate}' contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{viewName}'"
                        });
                    }

                    try
                    {
                        // Get View
                        var newView = CreatePlanView(doc,
                            (Level)level,
                            viewName,
                            viewFamilyType,
                            settings.CreationModeSelected,
                            viewToDuplicate,
                            viewTemplate,
                            settings.ParameterSetter
                        );

                        if (newView is null)
                        {
                            throw new GlyphException("Plan view failed");
                        }
                        
                        newViews.Add(newView);
                        existingViewNames.Add(viewName);
                    }
                    catch (GlyphException ge)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.CreatePlanView,
                            Status = Status.Failed,
                            Notes = ge.Message
                        });
                        throw new GlyphException(Status.Failed, ge.Message);
                    }
                    catch (Exception e)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.CreatePlanView,
                            Status = Status.Failed,
                            Notes = e.ToString()
                        });
                        throw new GlyphException(Status.Failed,
                            e.Message + " " + e.StackTrace);
                    }
                }

                #endregion

                #region Area Plan Views

                // Area plans follow the same path and use the same log action.
                if (areaPlanViewSettings.ps != null ||
                    areaPlanViewSettings.pvft != null
                    || areaPlanViewSettings.pv != null ||
                    areaPlanViewSettings.pr != null)
                {
                    // Parse Settings
                    var settings = areaPlanViewSettings.ps;
                    var viewFamilyType = areaPlanViewSettings.pvft;
                    var viewToDuplicate = areaPlanViewSettings.pv;
                    var viewTemplate = areaPlanViewSettings.pr;

                    // Get View Name
                    var viewNameCandidate =
                        settings.ViewNaming.GetSettingString(level);
                    var viewName =
                        ViewUtil.GetUniqueViewName(viewNameCandidate,
                            existingViewNames, out var hasIllegalCharacters);
                    if (hasIllegalCharacters)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.CreatePlanView,
                            Status = Status.SuccessSeeNotes,
                            Notes =
                                $"View name '{viewNameCandidate}' contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{viewName}'"
                        });
                    }

                    try
                    {
                        // Get View
                        var newView = CreatePlanView(doc,
                            (Level)level,
                            viewName,
                            viewFamilyType,
                            settings.CreationModeSelected,
                            viewToDuplicate,
                            viewTemplate,
                            settings.ParameterSetter
                        );

                        if (newView is null)
                        {
                            throw new GlyphException("Plan view failed");
                        }
                        
                        newViews.Add(newView);
                        existingViewNames.Add(viewName);
                    }
                    catch (GlyphException ge)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.CreatePlanView,
                            Status = Status.Failed,
                            Notes = ge.Message
                        });
                        throw new GlyphException(Status.Failed, ge.Message);
                    }
                    catch (Exception e)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.CreatePlanView,
                            Status = Status.Failed,
                            Notes = e.ToString()
                        });
                        throw new GlyphException(Status.Failed,
                            e.Message + " " + e.StackTrace);
                    }
                }

                #endregion

                // Every level gets an entry, including a level for which no view was made.
                viewsByLevel.Add((level, newViews));
            }

            // Assimilate merges the transactions committed inside the group into a single undo
            // step under the group's name.
            tg.Assimilate();
        }

        return viewsByLevel;
    }

    /// <summary>
    /// Creates one plan view on the level and configures it in up to three successive transactions
    /// on the same Transaction object: creation with name and template, annotation crop adjustment,
    /// and parameter setting. In Template mode the view is built from the family type alone.
    /// Otherwise it is built the same way and then takes parentView's template parameters. The
    /// method returns the new view or throws a GlyphException. A failure rolls back only the step
    /// in progress, and steps already committed stay inside the caller's transaction group.
    /// </summary>
    private View? CreatePlanView(
        Document doc,
        Level level,
        string uniqueName,
        ViewFamilyType viewFamilyType,
        ViewCreationMode viewCreationMode,
        // ReSharper disable once SuggestBaseTypeForParameter
        View? parentView,
        View? viewTemplate,
        GlyphFilterSet? glyphParameterSetter)
    {
        ViewPlan? view = null;
        // SetFailureHandling wraps the new transaction before it is used, and the using block
        // disposes it however the method exits.
        using (var t = TransactionUtilities.SetFailureHandling(
                   new Transaction(doc)
               ))
        {
            try
            {
                t.Start("Create Plan View");

                if (viewCreationMode == ViewCreationMode.Template)
                {
                    // ViewPlan.Create places a new plan on the given level using the given view
                    // family type.
                    view =
                        ViewPlan.Create(doc, viewFamilyType.Id,
                            level.Id); 
                }
                else
                {
                    view =
                        ViewPlan.Create(doc, viewFamilyType.Id,
                            level.Id);
                    // The null-conditional call is skipped when creation returned null, and the
                    // check below then throws.
                    view?.ApplyViewTemplateParameters(parentView);
                }

                if (view is null)
                {
                    throw new GlyphException("Unable to create view.");
                }

                GlyphLogger.Log(
                    new TaskLog
                    {
                        ElementId = level.Id.ToString(),
                        ElementName = level.Name,
                        ElementAction = ElementAction.CreatePlanView,
                        Status = Status.Success
                    }
                );

                // The caller has already made uniqueName distinct from the existing names, which
                // matters because Revit rejects duplicate view names.
                view.Name = uniqueName;

                GlyphLogger.Log(
                    new TaskLog
                    {
                        ElementId = level.Id.ToString(),
                        ElementName = level.Name,
                        Status = Status.Success,
                        ElementAction = ElementAction.NameChanged
                    }
                );
                
                // A template is assigned only when the element really is a template view;
                // otherwise the view is left without one.
                if (viewTemplate != null && viewTemplate.IsTemplate)
                {
                    view.ViewTemplateId = viewTemplate.Id;   
                }
                
                GlyphLogger.Log(
                    new TaskLog
                    {
                        ElementId = level.Id.ToString(),
                        ElementName = level.Name,
                        Status = Status.Success,
                        ElementAction = ElementAction.ViewTemplateApplied
                    }
                );
                
                // Committing first makes the view exist before the crop adjustment runs in its own
                // transaction.
                t.Commit();

                // A Revit Transaction can be started again after Commit, so the same object serves
                // each later step.
                t.Start("Adjust Annotation Crop");
                // Calls the static helper of CreateViewsByRoomCommand with an offset of 0.
                CreateViewsByRoomCommand.AdjustViewAnnotationCrop(view, 0d);
                t.Commit();
                
                // Parameter setting runs only when a setter with at least one filter was supplied.
                if (glyphParameterSetter != null &&
                    glyphParameterSetter.Filters.Any())
                {
                    t.Start("Set Parameters");
                    foreach (var filter in glyphParameterSetter.Filters)
                    {
                        // Each filter names a parameter and its input. A failed set is logged as
                        // Failed with its notes and the loop continues, so one bad parameter does
                        // not cancel the view.
                        var success = ParameterSetterUtil.SetParameter(view,
                            filter.ParameterName,
                            filter.Input,
                            out var notes);
                        GlyphLogger.Log(
                            new TaskLog
                            {
                                ElementId = level.Id.ToString(),
                                ElementName = level.Name,
                                Status = success
                                    ? Status.Success
                                    : Status.Failed, ElementAction =
                                    ElementAction.SetParameter,
                                Notes =
                                    $"Parameter Name:{filter.ParameterName}. {notes}"
                            }
                        );
                    }

                    t.Commit();
                }
            }
            catch (GlyphException ge)
            {
                // RollBack is called only when HasStarted reports the transaction as started,
                // which leaves steps committed earlier in this method untouched.
                if (t.HasStarted())
                {
                    t.RollBack();
                }

                // Rethrows the same GlyphException object, so its message reaches
                // CreateViewsByLevel unchanged.
                throw ge;
            }
            catch (Exception e)
            {
                if (t.HasStarted())
                {
                    t.RollBack();
                }

                // Other exceptions are wrapped with the original as the inner exception, so
                // callers only ever see GlyphException from this method.
                throw new GlyphException("Unexpected failure creating Plans:", e);
            }
        }


        // Every failed path has already thrown by this point, so a view is returned only on
        // success.
        return view;
    }
}
