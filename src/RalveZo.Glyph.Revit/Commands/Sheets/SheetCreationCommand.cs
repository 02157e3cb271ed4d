/*
 * Creates Revit sheets for a set of selected elements and returns, for each sheet, the input ids
 * it came from and the new sheet's unique id. Execute checks the settings, resolves each input id
 * and checks the title block. Each input id is either a plain unique id in the active document or
 * a "uniqueId@documentTitle" reference into another open document. Execute then passes the
 * surviving ids to SheetCreationExecute. CreateSettingsList groups the ids by category and builds
 * one settings record per element, or per cross-category pair. MakeSheets creates those sheets
 * inside one transaction group, sharing a running list of taken sheet numbers across the whole
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Revit.Commands.General.ParameterSetter;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Revit.Elements;

#nullable enable
namespace RalveZo.Glyph.Revit.Commands.Sheets
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so MakeSheets opens its own
    /// transaction group and transactions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class SheetCreationCommand : GlyphExternalCommand
    {
        /// <summary>
        /// Fails with a logged GlyphException on wrong settings, no input ids or a missing title
        /// block. Ids that cannot be resolved are dropped without stopping the run.
        /// </summary>
        public override List<GlyphElementUnit> Execute(IGlyphTaskSettings taskSettings, List<GlyphElementUnit> glyphElementUnits, Action<int>? updateProgressBar)
        {
            // Validate inputs
            if (taskSettings is not SheetCreationSettings sheetCreationSettings)
            {
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.Failed,
                    Notes = "Task settings were not found."
                });

                throw new GlyphException(Status.Failed, "Task settings were not found.");
            }

            // Ids are merged across all units and deduplicated, so an element shared by two units
            // is checked once.
            var inputIds = glyphElementUnits.SelectMany(u => u.InputUniqueIds).Distinct().ToList();
            var inputElements = new List<string>();

            // An empty selection is reported as SuccessSeeNotes rather than Failed, but it still
            // ends the command by throwing.
            if (!inputIds.Any())
            {
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.SuccessSeeNotes,
                    Notes = "No elements were selected."
                });

                throw new GlyphException(Status.SuccessSeeNotes, "No elements were selected.");
            }

            foreach (var item in inputIds)
            {
                // For a composite reference, the text before the first '@' is the element's unique
                // id. The last segment is matched against the titles of every document open in the
                // session.
                if (item.Contains("@"))
                {
                    var subs = item.Split('@');

                    var documents = RevitState.Document.Application.Documents;
                    var doc = documents.OfType<Document>().FirstOrDefault(x => x.Title.Equals(subs.LastOrDefault()));
                    
                    // Only a missing document is logged; a missing element in a found document is
                    // skipped silently.
                    if(doc == null)
                    {
                        GlyphLogger.Log(new TaskLog
                        {
                            Status = Status.Failed,
                            Notes = "Document selected is invalid."
                        });

                        continue;
                    }

                    var element = doc.GetElement(subs.FirstOrDefault());

                    if (element == null)
                    {

                        continue;
                    }

                    // The composite string is kept unchanged so that the Contains filter further
                    // down still matches the unit's original id.
                    inputElements.Add(item);
                }
                else
                {
                    var element = RevitState.Document.GetElement(item);

                    if (element == null)
                    {

                        continue;
                    }

                    inputElements.Add(element.UniqueId);
                }
            }

            //Check title blocks are valid
            var titleBlock = RevitState.Document.GetElement(sheetCreationSettings.TitleBlockTypeUniqueId);
            // The title block is looked up only in the active document. MakeSheets relies on this
            // check when it reads the element's Id without a null test.
            if (titleBlock == null)
            {
                GlyphLogger.Log(new TaskLog
                {
                   Status = Status.Failed,
                   Notes = "Title Block selected is invalid."
                });

                throw new GlyphException(Status.Failed, "Title Block selected is invalid.");
            }

            // Each unit keeps only the input ids that resolved, in their original order; ids that
            // failed resolution never reach sheet creation.
            var checkedUnits = glyphElementUnits.Select(u => new GlyphElementUnit { InputUniqueIds = u.InputUniqueIds.Where(inputElements.Contains).ToList(), OutputUniqueIds = u.OutputUniqueIds }).ToList();
            // Each result tuple becomes one unit: its source ids as inputs and the created sheets'
            // unique ids as outputs.
            return SheetCreationExecute(RevitState.Document, sheetCreationSettings, checkedUnits, updateProgressBar)
                   .Select(e => new GlyphElementUnit
                   {
                       InputUniqueIds = e.Item1.ToList(),
                       OutputUniqueIds = e.Item2.Select(v => v.UniqueId).ToList()
                   }).ToList();
        }

        /// <summary>
        /// Builds one settings record per sheet, then creates the sheets. The final 100 is needed
        /// because MakeSheets advances the bar to at most 90.
        /// </summary>
        public List<(string[], List<ViewSheet>)> SheetCreationExecute(Document doc, SheetCreationSettings sheetCreationSettings, List<GlyphElementUnit> glyphElementUnits, Action<int>? updateProgressBar)
        {
            var sheetsCreateSettingsList = CreateSettingsList(doc, sheetCreationSettings, glyphElementUnits);

            // A no-op callback is substituted so MakeSheets can report progress without null
            // checks.
            var sheets = MakeSheets(doc, sheetsCreateSettingsList, updateProgressBar ?? (_ => { }));

            updateProgressBar?.Invoke(100);

            return sheets;
        }

        /// <summary>
        /// Returns one tuple per settings record, pairing its SourceElements with the sheet made
        /// for it. An exception on any sheet propagates and skips Assimilate for the group.
        /// </summary>
        public List<(string[], List<ViewSheet>)> MakeSheets(Document doc,
            IEnumerable<SheetCreationSettings> sheetCreationSettings, Action<int> updateProgressBar)
        {
            // Collect existing sheet numbers.
            var existingSheetNumbers =
                ElementCollector.CollectAllSheetsInDocument(doc).Select(x => x.SheetNumber).ToList();

            var sheets = new List<(string[], List<ViewSheet>)>();

            var currentProgress = 0;
            // Integer step per sheet out of 90. For example, 4 records give 22 each, so the bar
            // reaches 88 after the loop. More than 90 records give a step of 0, leaving the bar at
            // 0 until the caller sets 100.
            var sheetsCount = sheetCreationSettings?.Any() != true ? 0 : 90 / sheetCreationSettings.Count();

            updateProgressBar(currentProgress);

            using (TransactionGroup tg = new TransactionGroup(doc))
            {
                tg.Start("Create Sheets");


                // Progress is advanced before each sheet is made, so the bar reflects sheets
                // started rather than finished.
                foreach (var settings in sheetCreationSettings!)
                {
                    currentProgress += sheetsCount;
                    updateProgressBar(currentProgress);

                    var sheetsList = new List<ViewSheet>();

                    // The number from settings is only a proposal; it is pushed forward past any
                    // number already taken.
                    var sheetNumber = settings.SheetNumber;

                    // Increment sheet number if it already exists.
                    while (existingSheetNumbers.Contains(sheetNumber))
                    {
                        sheetNumber = StringUtil.IncrementAlphanumString(sheetNumber);
                    }

                    var titleBlockTypeId = doc.GetElement(settings.TitleBlockTypeUniqueId).Id;

                    using (var t = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
                    {
                        try
                        {
                            // No need to start a transaction if document is modifiable and 
                            // currently executing within a transaction.
                            if (!doc.IsModifiable)
                            {
                                t.Start("Create Sheet");
                            }

                            var sheet = ViewSheet.Create(doc, titleBlockTypeId);
                            sheet.Name = settings.SheetName;
                            string? sheetNumberError = null;
                            try
                            {
                                // The number is recorded as taken only after Revit accepts it, so
                                // later sheets in this run skip it.
                                sheet.SheetNumber = sheetNumber;
                                existingSheetNumbers.Add(sheetNumber);
                            }
                            catch (Exception numberException)
                            {
                                // It's strange that you need to delete and re-create the sheet, but it appears that
                                // setting the sheetNumber to an incremented sheetNumber results in the same sheet 
                                // number error.
                                doc.Delete(sheet.Id);

                                sheet = ViewSheet.Create(doc, titleBlockTypeId);
                                sheet.Name = settings.SheetName;
                                sheetNumberError = $"Sheet number '{sheetNumber}' was not taken ({numberException.Message}); the sheet keeps '{sheet.SheetNumber}'.";
                            }

                            sheetsList.Add(sheet);

                            // Three entries are logged per sheet: creation, naming and numbering.
                            // Only the numbering entry can be Failed here.
                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = sheet.Id.ToString()!,
                                ElementName = sheet.Title,
                                ElementAction = ElementAction.CreateSheet,
                                Status = Status.Success
                            });

                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = sheet.Id.ToString()!,
                                ElementName = sheet.Title,
                                ElementAction = ElementAction.NameChanged,
                                Status = Status.Success
                            });

                            GlyphLogger.Log(new TaskLog
                            {
                                ElementId = sheet.Id.ToString()!,
                                ElementName = sheet.Title,
                                ElementAction = ElementAction.SheetNumberChanged,
                                Status = sheetNumberError == null ? Status.Success : Status.Failed,
                                Notes = sheetNumberError
                            });

                            // Each filter sets one parameter on the new sheet. A failed set is
                            // logged as Failed but does not stop the remaining filters or the
                            // commit.
                            if (settings.ParameterSetter?.Filters?.Any() == true)
                            {
                                foreach (var filter in settings.ParameterSetter.Filters)
                                {
                                    var successful = ParameterSetterUtil.SetParameter(
                                        sheet,
                                        filter.ParameterName,
                                        filter.Input,
                                        out string log
                                    );

                                    GlyphLogger.Log(new TaskLog
                                    {
                                        ElementId = sheet.Id.ToString()!,
                                        ElementName = sheet.Title,
                                        Status = successful ? Status.Success : Status.Failed,
                                        ElementAction = ElementAction.SetParameter,
                                        Notes = $"Parameter Name:{filter.ParameterName}. {log}"
                                    });
                                }
                            }

                            // Commits the per-sheet transaction only if it was started here.
                            if (t.HasStarted())
                            {
                                t.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            if (t.HasStarted())
                            {
                                t.RollBack();
                            }

                            GlyphLogger.Log(new TaskLog
                            {
                                Status = Status.Failed,
                                Notes = ex.ToString()
                            });

                            throw new Exception(ex.ToString());
                        }
                    }

                    // The tuple is added only after the transaction block completes, so a failed
                    // sheet never appears in the results.
                    sheets.Add((settings.SourceElements,sheetsList));
                }

                // Merges all per-sheet transactions into one undoable "Create Sheets" entry.
                tg.Assimilate();
            }

            return sheets;
        }

        /// <summary>
        /// Builds one settings record per element id, all sharing the template's title block,
        /// naming rule and ParameterSetter instance. Numbers start at the template's number and
        /// advance once per element. For example, three ids get the template number and its next
        /// two values, before MakeSheets checks them for collisions.
        /// </summary>
        IList<SheetCreationSettings> MakeCreateSettingsFromTemplate(Document doc, SheetCreationSettings sheetCreationSettings, string[] elementIds)
        {
            var sheetNumber = sheetCreationSettings.SheetNumber;
            var sheetNumberTemp = sheetNumber;

            var sheetsCreateSettingsList = new List<SheetCreationSettings>();

            foreach (var el in elementIds)
            {
                var createSettings = new SheetCreationSettings();

                createSettings.SheetNumber = sheetNumberTemp;
                createSettings.SheetNaming = sheetCreationSettings.SheetNaming;
                // Each sheet's name is derived from its single source element using the template's
                // naming rule.
                createSettings.SheetName = CommandHelpers.GetElementSheetName(doc, createSettings.SheetNaming, new[] { el });
                createSettings.TitleBlockTypeUniqueId = sheetCreationSettings.TitleBlockTypeUniqueId;
                createSettings.SourceElements = new[] { el };
                createSettings.ParameterSetter = sheetCreationSettings.ParameterSetter;

                sheetsCreateSettingsList.Add(createSettings);
                sheetNumberTemp = StringUtil.IncrementAlphanumString(sheetNumberTemp);
            }

            return sheetsCreateSettingsList;
        }

        /// <summary>
        /// Used when inputs span several categories. Only the first and last id arrays are
        /// combined, one sheet per pair. Each pair's name is derived from both of its elements.
        /// </summary>
        IList<SheetCreationSettings> MakeCreateSettingsFromTemplateMultipleElementTypes(Document doc, SheetCreationSettings sheetCreationSettings, string[][] elementIds)
        {
            var sheetNumber = sheetCreationSettings.SheetNumber;

            var sheetsCreateSettingsList = new List<SheetCreationSettings>();

            // elementIds holds one array per category in the order CreateSettingsList built them.
            var modifiedElementIds = MakeElementIdLists(elementIds.First(), elementIds.Last());

            foreach (var el in modifiedElementIds)
            {
                var createSettings = new SheetCreationSettings();

                createSettings.SheetNumber = sheetNumber;
                createSettings.SheetNaming = sheetCreationSettings.SheetNaming;
                createSettings.SheetName = CommandHelpers.GetElementSheetName(doc, createSettings.SheetNaming, el);
                createSettings.TitleBlockTypeUniqueId = sheetCreationSettings.TitleBlockTypeUniqueId;
                createSettings.SourceElements = el;
                createSettings.ParameterSetter = sheetCreationSettings.ParameterSetter;

                sheetsCreateSettingsList.Add(createSettings);
                // Numbers advance once per pair. For example, 2 × 3 ids give six records with six
                // consecutive proposed numbers.
                sheetNumber = StringUtil.IncrementAlphanumString(sheetNumber);
            }

            return sheetsCreateSettingsList;
        }

        /// <summary>
        /// Returns the cross product as two-element arrays, first list's id then second's. For
        /// example, [a, b] and [x, y] give [a,x], [a,y], [b,x], [b,y]. If either list is empty the
        /// result is empty.
        /// </summary>
        string[][] MakeElementIdLists(string[] elementIdList1, string[] elementIdList2)
        {

        IList<string[]> sheetSources = new List<string[]>();

            if (elementIdList1.Length != 0 && elementIdList2.Length != 0)
                {
                foreach (var el1 in elementIdList1)
                    {
                    foreach (var el2 in elementIdList2)
                        {
                        var ids = new string[2];

                        ids[0] = el1;
                        ids[1] = el2;

                        sheetSources.Add(ids);
                        }
                    }
                }

            return sheetSources.ToArray();
            }

        /// <summary>
        /// Groups input ids by their element's category id, deduplicating within each category. It
        /// then picks the per-element path for zero or one category, or the pairing path for more.
        /// </summary>
        public IList<SheetCreationSettings> CreateSettingsList(Document doc, SheetCreationSettings sheetCreationSettings, List<GlyphElementUnit> glyphElementUnits)
        {
            var inputIdsByCategory = new Dictionary<int, List<string>>();

            foreach (var e in glyphElementUnits)
            {
                foreach (var id in e.InputUniqueIds)
                {
                    var categoryInt = 0;

                    // Here the document title is taken from the second '@' segment, whereas
                    // Execute uses the last segment. The two agree only when the id has exactly
                    // one '@'.
                    if (id.Contains("@"))
                    {
                        var subs = id.Split('@');

                        var documents = RevitState.Document.Application.Documents;
                        var docs = documents.OfType<Document>().FirstOrDefault(x => x.Title.Equals(subs.ElementAt(1)));

                        if (docs == null)
                        {
                            GlyphLogger.Log(new TaskLog
                            {
                                Status = Status.Failed,
                                Notes = "Document selected is invalid."
                            });

                            continue;
                        }

                        var element = docs.GetElement(subs.FirstOrDefault());

                        if (element == null)
                        {
                            continue;
                        }

                        // Composite ids are grouped by the category of the element in the other
                        // document, but the stored key is still the composite string.
                        categoryInt = element.Category.Id.GetElementIdInteger();
                    }
                    else
                    {
                        categoryInt = doc.GetElement(id).Category.Id.GetElementIdInteger();
                    }

                    if (!inputIdsByCategory.ContainsKey(categoryInt))
                    {
                        inputIdsByCategory.Add(categoryInt, new List<string>());
                    }

                    // The same id in several units is kept once per category, so it yields one
                    // sheet rather than several.
                    if (!inputIdsByCategory[categoryInt].Contains(id))
                    {
                        inputIdsByCategory[categoryInt].Add(id);
                    }
                }
            }

            // With two or more categories, the per-category arrays go to the pairing path instead
            // of one sheet per element.
            if (inputIdsByCategory.Keys.Count > 1)
            {
                return MakeCreateSettingsFromTemplateMultipleElementTypes(doc, sheetCreationSettings, inputIdsByCategory.Keys.Select(
                    k => inputIdsByCategory[k].ToArray()).ToArray());
            }

            // With a single category this flattens to its ids. With none it yields an empty array
            // and so no sheets.
            var inputIds = inputIdsByCategory.SelectMany(pair => pair.Value).ToArray();

            return MakeCreateSettingsFromTemplate(doc, sheetCreationSettings, inputIds);
        }
    }
}
