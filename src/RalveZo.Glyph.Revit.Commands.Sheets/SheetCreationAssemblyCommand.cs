/*
 * Creates one assembly sheet for each selected assembly inside a single transaction. It first
 * checks that the settings are sheet-creation settings naming a title block type, and gathers the
 * sheet numbers already in the document. Then, for each assembly, it moves the number past any
 * used one, creates and names the sheet, logs it, sets its parameters and records the
 * assembly-to-sheet pairing. The progress bar receives the share of assemblies done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Revit.Commands.Views;
using RalveZo.Glyph.Revit.Core.Commands;

namespace RalveZo.Glyph.Revit.Commands.Sheets
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class SheetCreationAssemblyCommand : GlyphExternalCommand
    {
        /// <summary>
        /// One assembly sheet with the chosen title block for each assembly among the inputs, named by the sheet naming scheme
        /// (or the assembly's name) and numbered from the settings' sheet number upward, past the numbers already used; the
        /// settings' parameter setter sets its parameters, as on the other sheets.
        /// </summary>
        public override List<GlyphElementUnit> Execute(IGlyphTaskSettings taskSettings, List<GlyphElementUnit> glyphElementUnits, Action<int> updateProgressBar)
        {
            var doc = RevitState.Document;
            // Settings of another type, or a title block id that does not resolve to a
            // FamilySymbol, fail the whole task before anything in the document changes.
            if (!(taskSettings is SheetCreationSettings settings) || !(doc.GetElement(settings.TitleBlockTypeUniqueId ?? string.Empty) is FamilySymbol titleBlock))
            {
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = "Title Block selected is invalid." });
                throw new GlyphException(Status.Failed, "Title Block selected is invalid.");
            }
            var assemblies = CreateViewsByAssemblyCommand.GetSelectedAssemblies(doc, glyphElementUnits);
            // Numbers of all existing sheets; each new number is appended below, so no two new
            // sheets share one.
            var usedNumbers = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Select(s => s.SheetNumber).ToList();
            // Without a configured sheet number, numbering starts at A0.
            var number = string.IsNullOrEmpty(settings.SheetNumber) ? "A0" : settings.SheetNumber;

            var results = new List<GlyphElementUnit>();
            using (var transaction = TransactionUtilities.SetFailureHandling(new Transaction(doc, "Create Assembly Sheets")))
            {
                transaction.Start();
                foreach (var assembly in assemblies)
                {
                    while (usedNumbers.Contains(number)) number = StringUtil.IncrementAlphanumString(number);
                    var sheet = AssemblyViewUtils.CreateSheet(doc, assembly.Id, titleBlock.Id);
                    sheet.SheetNumber = number;
                    usedNumbers.Add(number);
                    var name = settings.SheetNaming?.GetSettingString(assembly);
                    // A missing or empty name from the naming scheme falls back to the assembly's
                    // own name.
                    sheet.Name = string.IsNullOrEmpty(name) ? assembly.Name : name;
                    GlyphLogger.Log(new TaskLog { ElementId = sheet.Id.ToString(), ElementName = sheet.Title, ElementAction = ElementAction.CreateSheet, Status = Status.Success });
                    // Parameters are set after naming, so the sheet's current Title is what gets
                    // passed.
                    CreateViewsByAssemblyCommand.SetParameters(sheet, sheet.Title, settings.ParameterSetter);
                    results.Add(new GlyphElementUnit { InputUniqueIds = new List<string> { assembly.UniqueId }, OutputUniqueIds = new List<string> { sheet.UniqueId } });
                    // Integer percentage: for example, 3 of 4 assemblies done gives 300 / 4 = 75.
                    // With no assemblies the loop never runs, so there is no division by zero.
                    updateProgressBar?.Invoke(results.Count * 100 / assemblies.Count);
                }
                // One commit covers all sheets: if an exception leaves the loop early, the
                // transaction is disposed uncommitted and none of the sheets are kept.
                transaction.Commit();
            }
            return results;
        }
    }
}
