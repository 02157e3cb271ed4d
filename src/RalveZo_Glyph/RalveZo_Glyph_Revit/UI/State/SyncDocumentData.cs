/*
 * Queues a save of the item inventory's tasks and bundles into the current Revit document, then
 * moves document state over to that document. The public parameterless SyncData passes null, which
 * suppresses the completion snackbar. The command passes its own parameter, so a snackbar shows
 * only when that parameter is not null.
 */
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.State;
using System;
using System.Windows.Input;
using RalveZo.Common.UI.Commands;
using System.Linq;
using RalveZo.Glyph.UI.Controls;
using RalveZo.Revit.CommandQueue;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.UI.State
{
    public class SyncDocumentData : BaseViewModel
    {
        public ICommand SyncDataCommand { get; }

        public SyncDocumentData()
        {
            SyncDataCommand = new RelayCommand(SyncData);
        }

        public static void SyncData()
        {
            SyncData(null);
        }

        private static void SyncData(object obj)
        {
            // The items are read here only to skip queueing when the inventory is empty. They are
            // read again inside the queued action, so the save uses the inventory as it is when
            // the queue runs.
            if (RevitStateViewModel.Instance != null && ItemInventoryControlViewModel.Instance.GetAllItemsForExport().Any())
            {
                RevitExecutionQueue.Enqueue(() =>
                {
                    try
                    {
                        var items = ItemInventoryControlViewModel.Instance.GetAllItemsForExport();
                        // Items are split by runtime type, so any item that is neither a GlyphTask
                        // nor a GlyphBundle is not saved.
                        var tasks = items.Where(vm => vm is Model.Task.GlyphTask).Cast<Model.Task.GlyphTask>().ToList();
                        var bundles = items.Where(vm => vm is Model.Task.GlyphBundle).Cast<Model.Task.GlyphBundle>().ToList();

                        Revit.State.DocumentStateManager.SaveItems(Core.State.RevitState.Document, new Model.Task.GlyphItemList(tasks, bundles));
                        // The state change runs only if SaveItems returned without throwing.
                        Revit.State.DocumentStateManager.ChangeStateToNewDocument(Core.State.RevitState.Document);
                        if (obj != null)
                        {
                            Revit.RevitBlazorRevitSide.OpenSnackBar("Sync Completed.", ReportType.Success);
                        }
                        Revit.Analytics.TriggerEvent(Revit.GlyphExtApp.Instance, "Sync Data", "Sync Data - Completed");
                    }
                    catch (Exception e)
                    {
                        // A failure is only reported as an analytics event carrying the exception
                        // message, and no snackbar is shown.
                        Revit.Analytics.TriggerEvent(Revit.GlyphExtApp.Instance, "Sync Data", $"Sync Data - Failed :: {e.Message}");
                    }
                });
            }
        }
    }
}
