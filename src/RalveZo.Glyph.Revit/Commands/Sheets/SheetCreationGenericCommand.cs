/*
 * Creates Revit sheets on a title block, either one or more per model element or a fixed count not
 * tied to any element. Execute checks the settings and turns the input units into a list with one
 * id per sheet: resolved element ids in element mode, or placeholder ids in generic mode.
 * SheetCreationExecute passes that list to MakeCreateSettingsFromTemplate, which builds one
 * settings object per sheet with its number, name and source id. MakeSheets then creates those
 * sheets inside one transaction group. Each created sheet is mapped back to a GlyphElementUnit
 * that pairs its source id with the new sheet's UniqueId.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.Revit.Commands.General.ParameterSetter;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Revit.Elements;

using System;
using System.Collections.Generic;
using System.Linq;


namespace RalveZo.Glyph.Revit.Commands.Sheets;

/// <summary>
/// Manual mode means Revit opens no transaction for the command, so MakeSheets starts its own.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class SheetCreationGenericCommand : GlyphExternalCommand
{
    /// <summary>
    /// Prefix for the placeholder source ids made in generic mode, so each sheet still has one
    /// entry in the id list and in SourceElements.
    /// </summary>
    public static string fakeUniqueIdPrefix { get; } = "fakeId";

    public override List<GlyphElementUnit> Execute(IGlyphTaskSettings? taskSettings, List<GlyphElementUnit> glyphElementUnits,
        Action<int> updateProgressBar)
    {
        // The pattern fails for null as well as for any other settings type, and both are logged
        // and thrown as Failed.
        if (taskSettings is not SheetCreationSettings sheetSettings)
        {
            GlyphLogger.Log(new TaskLog()
            {
                Status = Status.Failed,
                Notes = "Task settings were not found."
            });
            throw new GlyphException(Status.Failed, "Task settings were not found.");
        }

        // Distinct keeps an element that is shared by several units from getting its sheets made
        // twice.
        var uniqueIds =
            glyphElementUnits
                .SelectMany(u => u.InputUniqueIds)
                .Distinct()
                .ToList();

        // Handle special condition. If no unique ids are present, check for parameter naming units.
        if (!uniqueIds.Any())
        {
            // If no unique ids, verify. 
            if (sheetSettings.SheetNaming.GetNamingSchemeUnits()
                .OfType<ParameterNamingUnit>()
                .Any())
            {
                // Parameter naming units need an element to read values from, so with no ids the
                // task stops with SuccessSeeNotes instead of Failed.
                GlyphLogger.Log(new TaskLog()
                {
                    Status = Status.SuccessSeeNotes,
                    Notes =
                        "No elements are present in the model based on the category selected. Erase parameter naming scheme units to continue."
                });
                throw new GlyphException(Status.SuccessSeeNotes,
                    "No elements are present in the model based on the category selected. Erase parameter naming scheme units to continue.");
            }

            // Assume user is only putting Date/Time into the parameter name, and that this is okay.
        }

        // Ids that no longer resolve to an element are dropped, and the rest are replaced by the
        // element's own UniqueId.
        uniqueIds = uniqueIds
            ?.Select(i => RevitState.Document.GetElement(i))
            .Where(e => e != null)
            .Select(e => e.UniqueId)
            .ToList();

        // This shouldn't be possible to reach if user is using GUI, but is helpful for API purposes.
        if (RevitState.Document.GetElement(sheetSettings.TitleBlockTypeUniqueId) is null)
        {
            // MakeSheets calls .Id on this lookup for every sheet, so the run stops here before
            // any sheet is created.
            GlyphLogger.Log(new TaskLog()
            {
                Status = Status.Failed,
                Notes = "Title Block selected is invalid."
            });
            throw new GlyphException(Status.Failed, "Title Block selected is invalid.");
        }

        if (!sheetSettings.UseAsGenericTask)
        {
            // NumberOfSheets is overwritten so that it matches the expanded list built below, for
            // example 3 elements with 2 sheets each gives 6.
            sheetSettings.NumberOfSheets = uniqueIds.Count * sheetSettings.NumberOfSheetsPerElement;

            var uniqueIdsPerNumberOfSheets = new List<string>();

            // Each id is repeated once per sheet in order, so [a,b] with 2 per element becomes
            // [a,a,b,b]; index i in MakeCreateSettingsFromTemplate then points to the right
            // element.
            foreach (var uniqueId in uniqueIds)
            foreach (var _ in Enumerable.Range(0, sheetSettings.NumberOfSheetsPerElement))
                uniqueIdsPerNumberOfSheets.Add(uniqueId);

            uniqueIds = uniqueIdsPerNumberOfSheets;
        }
        else
        {
            // In generic mode the model ids are ignored and NumberOfSheets comes from the
            // settings; index 0 gives "fakeId-100000000000000000", and each index gives a distinct
            // string.
            var fakes = new List<string>();
            for (var i = 0; i < sheetSettings.NumberOfSheets; i++)
                fakes.Add(fakeUniqueIdPrefix + (-100000000000000000L + i));
            uniqueIds = fakes;
        }

        // Each per-sheet settings entry becomes one unit, with its single source id as input and
        // the created sheet ids as output.
        return SheetCreationExecute(RevitState.Document, sheetSettings, uniqueIds, updateProgressBar)
            .Select(e => new GlyphElementUnit()
            {
                InputUniqueIds = e.uniqueIds.ToList(),
                OutputUniqueIds = e.sheets.Select(v => v.UniqueId).ToList(),
            })
            .ToList();
    }

    public List<(string[] uniqueIds, List<ViewSheet> sheets)> SheetCreationExecute(
        Document doc, SheetCreationSettings sheetCreationSettings,
        List<string> uniqueIds, Action<int> updateProgressBar)
    {
        var sheetCreateSettings = MakeCreateSettingsFromTemplate(doc, sheetCreationSettings, uniqueIds);

        var sheets = MakeSheets(doc, sheetCreateSettings, updateProgressBar);

        // MakeSheets moves the bar only up to about 90, so completion is reported here.
        updateProgressBar.Invoke(100);
        return sheets;
    }

    /// <summary>
    /// Makes sheets from ISheetCreationSettings passed in, returns a list of SheetNaming models and ViewSheets created.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="sheetCreationSettings"></param>
    /// <param name="updateProgressBar"></param>
    /// <returns></returns>
    public List<(string[] uniqueIds, List<ViewSheet> sheets)> MakeSheets(Document doc,
        IEnumerable<SheetCreationSettings> sheetCreationSettings,
        Action<int> updateProgressBar)
    {
        // A snapshot of the existing numbers, which is extended as sheets are numbered so that
        // later sheets in the same run also avoid them.
        var currentSheetNumbers = ElementCollector.CollectAllSheetsInDocument(doc)
            .Select(x => x.SheetNumber)
            .ToList();

        var progress = 0;

        // Integer division: 4 sheets give 22 per step and end at 88, while more than 90 sheets
        // give 0, so the bar stays at 0 until the final 100.
        var sheetProgressIncrement = (sheetCreationSettings is null || !sheetCreationSettings.Any())
            ? 0
            : 90 / sheetCreationSettings.Count();

        updateProgressBar.Invoke(progress);

        var sheets = new List<(string[], List<ViewSheet>)>();

        // The group wraps the per-sheet transactions so they can be merged by Assimilate below; an
        // exception leaves the loop before Assimilate is reached.
        using (var group = new TransactionGroup(doc))
        {
            group.Start("Create Sheets");
            {
                foreach (var sheetSettings in sheetCreationSettings)
                {
                    progress += sheetProgressIncrement;
                    updateProgressBar.Invoke(progress);

                    var newSheets = new List<ViewSheet>();
                    // The number was set from the template without looking at the document, so it
                    // is bumped here past any number already used.
                    var sheetNumber = sheetSettings.SheetNumber;

                    // This is key, ensure that the sheet number is unique. Only works for sequence of equal class types (i.e M-001, M-002)
                    while (currentSheetNumbers.Contains(sheetNumber))
                        sheetNumber = StringUtil.IncrementAlphanumString(sheetNumber);

                    // Each per-sheet settings object carries the same title block id that Execute
                    // checked.
                    var titleBlockTypeId = doc.GetElement(sheetSettings.TitleBlockTypeUniqueId).Id;

                    using (var trans = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
                    {
                        try
                        {
                            // A transaction is started only if none is already open; the
                            // HasStarted checks then make sure an outer transaction is never
                            // committed or rolled back here.
                            if (!doc.IsModifiable) trans.Start("Create Sheet");

                            var sheet = ViewSheet.Create(doc, titleBlockTypeId);
                            sheet.Name = sheetSettings.SheetName;
                            try
                            {
                                // The number is recorded as used only after the assignment
                                // succeeds; if it throws, the new sheet is deleted and the
                                // exception goes to the outer catch.
                                sheet.SheetNumber = sheetNumber;
                                currentSheetNumbers.Add(sheetNumber);
                            }
                            catch
                            {
                                // This might not work, but we want to remove the sheet if it fails.
                                doc.Delete(sheet.Id);
                                throw;
                            }

                            // One entry is logged each for creation, naming and numbering, all
                            // keyed by the new sheet's id.
                            GlyphLogger.Log(new TaskLog()
                            {
                                ElementId = sheet.Id.ToString(),
                                ElementName = sheet.Title,
                                ElementAction = ElementAction.CreateSheet,
                                Status = Status.Success
                            });
                            GlyphLogger.Log(new TaskLog()
                            {
                                ElementId = sheet.Id.ToString(),
                                ElementName = sheet.Title,
                                ElementAction = ElementAction.NameChanged,
                                Status = Status.Success
                            });
                            GlyphLogger.Log(new TaskLog()
                            {
                                ElementId = sheet.Id.ToString(),
                                ElementName = sheet.Title,
                                ElementAction = ElementAction.SheetNumberChanged,
                                Status = Status.Success
                            });

                            // Parameter Setter
                            if (sheetSettings.ParameterSetter?.Filters?.Any() is true)
                                foreach (var filter in sheetSettings.ParameterSetter.Filters)
                                {
                                    // A failed parameter set is only logged with its notes and
                                    // does not stop the sheet or the remaining filters.
                                    var result =
                                        ParameterSetterUtil.SetParameter(sheet, filter.ParameterName, filter.Input,
                                            out var notes);
                                    GlyphLogger.Log(new TaskLog()
                                    {
                                        ElementId = sheet.Id.ToString(),
                                        ElementName = sheet.Name,
                                        Status = result ? Status.Success : Status.Failed,
                                        ElementAction = ElementAction.SetParameter,
                                        Notes = $"Parameter Name:{filter.ParameterName}. {notes}"
                                    });
                                }

                            // Add sheet to lists.
                            newSheets.Add(sheet);

                            if (trans.HasStarted()) trans.Commit();
                        }
                        catch (Exception e)
                        {
                            // Any failure rolls back this sheet's transaction and is rethrown as a
                            // plain Exception carrying the full text, which ends the whole loop.
                            if (trans.HasStarted())
                                trans.RollBack();

                            GlyphLogger.Log(new TaskLog()
                            {
                                Status = Status.Failed,
                                Notes = e.ToString()
                            });

                            throw new Exception(e.ToString());
                        }
                    }

                    // Add sheet to lists.
                    sheets.Add((sheetSettings.SourceElements, newSheets));
                }

                // Assimilate merges the per-sheet transactions into a single undoable step.
                group.Assimilate();
            }
        }

        // Holds one tuple per settings entry, each pairing its source id array with the one sheet
        // created for it.
        return sheets;
    }

    /// <summary>
    /// Sets up the creating of sheets and creates sheet settings for theable to use.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="sheetCreationSettings"></param>
    /// <returns></returns>
    private IList<SheetCreationSettings> MakeCreateSettingsFromTemplate(Document doc,
        SheetCreationSettings sheetCreationSettings, List<string> uniqueIds)
    {
        // Builds one settings object per sheet from the template, with sequential numbers and a
        // name taken from that sheet's source id.
        var sheetNumber = sheetCreationSettings.SheetNumber;

        IList<SheetCreationSettings> sheetsCreationSettings = new List<SheetCreationSettings>();

        // Pre-assume that sheet number won't be the same.
        var initialSheetNumber = sheetNumber;

        // If generic task, there are no parameters available to change the name, so we take the provided scheme and remove any parameter name units.
        if (sheetCreationSettings.UseAsGenericTask is true &&
            sheetCreationSettings.SheetNaming.GetNamingSchemeUnits()
                .OfType<ParameterNamingUnit>()
                .Any())
        {
            // Placeholder ids in generic mode have no parameters, so parameter units are logged
            // and then stripped instead of failing.
            GlyphLogger.Log(new TaskLog()
            {
                ElementAction = ElementAction.CreateSheet,
                Status = Status.SuccessSeeNotes,
                Notes =
                    "If using the task as a generic task, no parameter must be present in the naming scheme. Possible solution: Delete the parameter naming unit or uncheck \"Use as Generic Task \". Verify name"
            });

            // The units are copied to a list so that removing parameter units does not change the
            // collection being enumerated.
            var units = sheetCreationSettings.SheetNaming.GetNamingSchemeUnits().ToList();
            var parameterUnits = units.OfType<ParameterNamingUnit>().ToList();

            foreach (var unit in parameterUnits)
                units.Remove(unit);

            // This changes the naming object of the passed settings, which every per-sheet copy
            // below shares.
            sheetCreationSettings.SheetNaming.UpdateNamingScheme(units);
        }

        // uniqueIds has exactly NumberOfSheets entries from Execute, so uniqueIds[i] stays in
        // range.
        for (var i = 0; i < sheetCreationSettings.NumberOfSheets; i++)
        {
            var sheetSetting = new SheetCreationSettings();

            // Increment sheet number, continue checks on while to ensure that the sheet number is unique to sheet
            sheetSetting.SheetNumber = initialSheetNumber;
            // Assigned by reference, so all sheets share one naming scheme.
            sheetSetting.SheetNaming = sheetCreationSettings.SheetNaming;
            // The name comes from this sheet's single source element, or from a placeholder id
            // whose scheme has no parameter units left.
            sheetSetting.SheetName = CommandHelpers.GetElementSheetName(doc, sheetSetting.SheetNaming,
                new[] { uniqueIds[i] });

            sheetSetting.TitleBlockTypeUniqueId = sheetCreationSettings.TitleBlockTypeUniqueId;

            // SourceElements is returned with the created sheet in MakeSheets' tuple and becomes
            // InputUniqueIds in Execute.
            sheetSetting.SourceElements = new[] { uniqueIds[i] };

            // Necessary.
            sheetSetting.ParameterSetter = sheetCreationSettings.ParameterSetter;

            sheetsCreationSettings.Add(sheetSetting);

            // Pre-increment sheet number
            initialSheetNumber = StringUtil.IncrementAlphanumString(initialSheetNumber);
        }

        // Numbers come out in template order, for example A-101, A-102, A-103, and MakeSheets
        // later moves any that clash with existing sheets.
        return sheetsCreationSettings;
    }
}
