/*
 * Creates Revit sheets from rows of an imported workbook and fills each sheet's parameters from
 * that row's cells. Execute checks the settings, the workbook data and the title block, and keeps
 * only rows that have a value and whose row position is among the incoming units' input ids. It
 * then passes those rows to MakeSheetsFromImportSettings. That method runs inside one transaction
 * group, creating each sheet and setting each cell in separate transactions, so a failing sheet or
 * cell is logged and skipped while the rest stay. Set converts a cell value to the parameter's
 * storage type, and GetParameterFromId maps a column id to a sheet parameter.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Common.IO;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Extensions;
using RalveZo.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections;

namespace RalveZo.Glyph.Revit.Commands.Sheets
{
  using Convert = System.Convert;

  /// <summary>
  /// Manual mode is needed because the command starts its own transactions and transaction group.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class SheetImportCommand : GlyphExternalCommand
  {
    /// <summary>
    /// Returns one unit whose OutputUniqueIds are the unique ids of the created sheets; each setup
    /// failure is logged and then thrown as a GlyphException.
    /// </summary>
    public override List<GlyphElementUnit> Execute(IGlyphTaskSettings taskSettings, List<GlyphElementUnit> glyphElementUnits, Action<int> updateProgressBar)
    {
      var settings = taskSettings as SheetImportSettings;
      if (settings == null)
      {
        GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = "Sheet Import Settings not found." });
        throw new GlyphException(Status.Failed, "Sheet Import Settings not found.");
      }

      if (settings.CreationData == null || settings.CreationData.WorkbookData == null || !settings.CreationData.WorkbookData.Any())
      {
        GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = "Sheet Import Settings did not correctly load Workbook Data." });
        throw new GlyphException(Status.Failed, "Sheet Import Settings did not correctly load Workbook Data.");
      }

      var titleBlock = RevitState.Document.GetElement(settings.TitleBlockTypeUniqueId);
      if (titleBlock == null)
      {
        GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = "The intended Titleblock Element could not be found." });
        throw new GlyphException(Status.Failed, "The intended Titleblock Element could not be found.");
      }

      var importData = settings.CreationData;

      if (importData == null || !importData.WorkbookData.Any()) {
        GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = "The Sheet Import Data was not found." });
        throw new GlyphException(Status.Failed, "The Sheet Import Data was not found.");
      }
      // Input ids are compared as strings to a row's position inside its own worksheet, so an id
      // of "3" selects the fourth row of every worksheet that has one.
      var selectedRowIndexes = glyphElementUnits.SelectMany(x => x.InputUniqueIds).ToList();
        // The query is deferred, so it runs again on each Any, Count and foreach over validRows;
        // rows whose cells are all null are dropped.
        var validRows = importData.WorkbookData.SelectMany(sheet =>
        sheet.Rows.Where(row =>
            row.Cells.Any(cell => cell.Value != null) &&
            selectedRowIndexes.Contains(sheet.Rows.IndexOf(row).ToString())
        ));

      if (!validRows.Any()) {
        GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = "Could not create sheets. The Imported Workbook appears to be empty." });
        throw new GlyphException(Status.Failed, "Could not create sheets. The Imported Workbook appears to be empty.");
      }

      var units = new List<GlyphElementUnit>
      {
        new GlyphElementUnit
        {
          OutputUniqueIds = MakeSheetsFromImportSettings(RevitState.Document, importData, validRows, titleBlock.Id, updateProgressBar)
            .Select(e => e.UniqueId).ToList()
        }
      };
      // Integer division can leave the bar short, e.g. 3 rows give 33 per row and end at 99, so it
      // is set to 100 here.
      updateProgressBar(100);
      return units;
    }
    
    private IList<ViewSheet> MakeSheetsFromImportSettings(Document doc, SheetImportData importData, IEnumerable<TabularRowData> validRows, ElementId titleBlockId, Action<int> updateProgressBar)
    {
      IList<ViewSheet> createdSheets = new List<ViewSheet>();
      // Starts with the numbers of existing sheets and grows with every number assigned below, so
      // rows in the same run cannot reuse each other's numbers either.
      var sheetNumbers = ElementCollector.CollectAllSheetsInDocument(doc).Select(s => s.SheetNumber).ToList();
      var currentProgress = 0;
      // Integer share of 100 per row; with more than 100 rows this is 0 and the bar stays at 0
      // until Execute sets it to 100.
      var incr = !validRows.Any() ? 0 : 100 / validRows.Count();

      updateProgressBar(currentProgress);

      // Assimilate merges the committed per-sheet and per-cell transactions into one undo step
      // named by this group.
      using (var tg = new TransactionGroup(doc))
      {
        tg.Start("Make Sheets from Excel");

        foreach (var row in validRows)
        {
          currentProgress += incr;
          updateProgressBar(currentProgress);

          ViewSheet vs = null;
          // A sheet that fails to create is rolled back on its own, logged without a name, and its
          // row is skipped.
          using (var transCreateSheet = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
          {
            try
            {
              transCreateSheet.Start("Create Sheet");
              vs = ViewSheet.Create(doc, titleBlockId);
              transCreateSheet.Commit();
            }
            catch (Exception e)
            {
              if (transCreateSheet.HasStarted()) { transCreateSheet.RollBack(); }

              GlyphLogger.Log(new TaskLog
              {
                ElementName = "",
                ElementAction = ElementAction.CreateSheet,
                Status = Status.Failed,
                Notes = e.ToString(),
              });
              continue;
            }
          }

          if (vs != null)
          {
            createdSheets.Add(vs);

            GlyphLogger.Log(new TaskLog
            {
              ElementId = vs.UniqueId,
              ElementName = vs.Title,
              ElementAction = ElementAction.CreateSheet,
              Status = Status.Success,
              Notes = "",
            });

            // Each cell gets its own transaction, so a bad value undoes only that cell; the
            // continue statements leave the using block, which disposes the transaction.
            foreach (var cell in row.Cells)
            {
              using (var transSetParams = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
              {
                try
                {
                  var parameter = GetParameterFromId(importData, vs, cell.ColumnId);
                  // Unmapped columns, and columns mapped to a parameter whose definition is named
                  // "None", are skipped before any transaction starts.
                  if (parameter == null || parameter.Definition.Name.Equals("None"))
                  {
                    continue;
                  }
                  transSetParams.Start("Set Sheet Parameters");

                  // Only internal definitions carry a BuiltInParameter; other parameters get the
                  // default value, which does not match SHEET_NUMBER.
                  var builtInParameter = parameter.Definition is InternalDefinition intDef ? intDef.BuiltInParameter : default;
                  if (builtInParameter.Equals(BuiltInParameter.SHEET_NUMBER))
                  {
                    var sheetNumberText = cell.Value != null ? cell.Value.ToString() : "";
                    // A blank or whitespace number skips the cell, so the sheet keeps the number
                    // Revit gave it.
                    if (string.IsNullOrEmpty(sheetNumberText) || string.IsNullOrWhiteSpace(sheetNumberText)) { continue; }
                    var iterations = 0;
                    // Increments the text until it is not already taken; the guard stops after
                    // 1501 tries.
                    while (sheetNumberText == "" || sheetNumbers.Contains(sheetNumberText))
                    {
                      if(iterations > 1500) { break; }
                      sheetNumberText = StringUtil.IncrementAlphanumString(sheetNumberText);
                      iterations++;
                    }
                    // If the number needed more than 1000 increments, it is neither recorded nor
                    // set, and the cell is skipped.
                    if (iterations > 1000) { continue; }
                    sheetNumbers.Add(sheetNumberText);
                    parameter.Set(sheetNumberText);
                  }
                  else
                  {
                    // Only failures that carry a message are logged, so a StorageType.None
                    // parameter, which returns false with an empty message, goes unreported.
                    bool isSetSuccessful = Set(parameter, cell.Value, out string validInput);
                    if (!string.IsNullOrEmpty(validInput) && !isSetSuccessful)
                    {
                      GlyphLogger.Log(new TaskLog
                      {
                        ElementId = vs.UniqueId,
                        ElementName = vs.Title,
                        ElementAction = ElementAction.CreateSheet,
                        Status = Status.SuccessSeeNotes,
                        Notes = validInput,
                      });
                    }
                  }
                  transSetParams.Commit();
                  continue;
                }
                catch (GlyphException g)
                {
                  if (transSetParams.HasStarted()) { transSetParams.RollBack(); }

                  GlyphLogger.Log(new TaskLog
                  {
                    ElementId = vs.Id + "",
                    ElementName = vs.Title,
                    ElementAction = ElementAction.SetParameter,
                    Status = Status.Failed,
                    Notes = g.Message,
                  });
                  continue;
                }
                catch (Exception e)
                {
                  if (transSetParams.HasStarted()) { transSetParams.RollBack(); }

                  GlyphLogger.Log(new TaskLog
                  {
                    ElementId = vs.Id + "",
                    ElementName = vs.Title,
                    ElementAction = ElementAction.SetParameter,
                    Status = Status.Failed,
                    Notes = e.ToString(),
                  });
                  continue;
                }
              }
            }
              // Logged again after all cells, so the title is read after the imported values have
              // been applied.
              GlyphLogger.Log(new TaskLog
              {
                ElementId = vs.Id + "",
                ElementName = vs.Title,
                ElementAction = ElementAction.CreateSheet,
                Status = Status.Success,
              });
          }
        }

        tg.Assimilate();

      }
      return createdSheets;
    }

    /// <summary>
    /// Read-only parameters are refused with a message. Integers go through Convert.ToInt32, so a
    /// double such as 2.5 rounds to 2. Doubles need a boxed double, because the direct cast throws
    /// for a boxed int, and that throw is caught. Strings use ToString, so a null value throws and
    /// is caught. ElementId parameters take an ElementId or an unboxed int, and a string given to
    /// the parameter with the listed id returns false without a message.
    /// </summary>
    public static bool Set(Parameter p, object o, out string errorMessage)
    {
      errorMessage = string.Empty;
      if (p.IsReadOnly)
      {
        errorMessage = "Parameter is read only";
        return false;
      }

      try
      {
        switch (p.StorageType)
        {
          case StorageType.None:
            return false;

          case StorageType.Integer:
            return p.Set(Convert.ToInt32(o));

          case StorageType.Double:
            return p.Set((double)o);

          case StorageType.String:
            return p.Set(o.ToString());

          case StorageType.ElementId:
            var elemId = o as ElementId;
            if (elemId != null)
            {
              return p.Set(elemId);
            }

            if (p.Id.GetElementIdInteger() == -1007421)
            {
              var s = o as string;
              if (s != null)
              {
                return false;
              }
            }

            return p.Set(((int)o).ToElementId());

          default:
            return false;
        }
      }
      catch (Exception e)
      {
        // The caller logs this text as a SuccessSeeNotes entry for the sheet.
        errorMessage =
          "The input value to the parameter was not valid. " + e.Message + " " + e.StackTrace;
        return false;
      }
    }

    /// <summary>
    /// Looks up the parameter's integer id recorded for the column and returns the first sheet
    /// parameter whose id matches. It returns null when the column is unmapped or the sheet has no
    /// such parameter.
    /// </summary>
    public Parameter GetParameterFromId(SheetImportData importData, ViewSheet vs, Guid id)
    {
      if (importData.ColumnIdToParameterIdDict.ContainsKey(id))
      {
        var parameterInt = importData.ColumnIdToParameterIdDict[id];
        var matchingParam = vs.Parameters.OfType<Parameter>().FirstOrDefault(p => p.Id.GetElementIdInteger().Equals(parameterInt));
        return matchingParam;
      }
      return null;
    }
  }
}
