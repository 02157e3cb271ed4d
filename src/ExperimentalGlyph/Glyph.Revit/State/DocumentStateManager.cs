using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.PremadeItems;
using RalveZo.Glyph.Model.Task;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.Revit.Views;
using RalveZo.Glyph.UI.ViewModel.Revit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Newtonsoft.Json;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.UI.ViewModel.State;
using RalveZo.Glyph.Core.JSON;
using RalveZo.Glyph.Model.JSON;
using RalveZo.Glyph.UI.ViewModel;
using System.Collections.ObjectModel;
using RalveZo.Glyph.Revit.Convert.Units;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.Dimensions;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.CommandQueue;
using Autodesk.Windows;
using Autodesk.Revit.UI.Events;
using RalveZo.Common.Extensions;
using RalveZo.Glyph.UI.Web2.Models;

namespace RalveZo.Glyph.Revit.State;

public static class DocumentStateManager
{




    /// <summary>
    /// The family-document check throws, but the exception is caught and reported below, so callers
    /// never see it and the state stays as it was. The stored items are reloaded only when there is
    /// no current document or the current list is empty. Otherwise the existing list is kept while
    /// the document changes.
    /// </summary>
    public static void ChangeStateToNewDocument(Autodesk.Revit.DB.Document doc)
    {


        try
        {
            if (doc.IsFamilyDocument || doc.IsLinked)
            {
                throw new GlyphException("Cannot update with Family Document");
            }

            // If the current doc is null, or there are neither tasks nor bundles, set state with new items.
            if (RevitState.Document == null || RevitState.GlyphItemList == null ||
                       !RevitState.GlyphItemList.Tasks.Any() && !RevitState.GlyphItemList.Bundles.Any())
            {
                RevitState.Document = doc;
                // Language is refreshed only in this branch. The display unit is also set again
                // below, because this branch does not always run.
                GlyphState.Instance.Language = LanguageRevitConverter.ConvertRevitLanguageToGlyphLanguage(RevitState.UiApplication.Application.Language);
                GlyphState.Instance.RevitGlyphUnit = RevitDisplayUnitConverter.ConvertRevitUnitsToGlyphRevitUnits(RevitState.Document.DisplayUnitSystem);
                RevitState.GlyphItemList = CreateOrLoadGlyphItems(RevitState.Document);
            }

            // A document switched so set the active document regardless.
            RevitState.Document = doc;
            GlyphState.Instance.RevitGlyphUnit = RevitDisplayUnitConverter.ConvertRevitUnitsToGlyphRevitUnits(doc.DisplayUnitSystem);
            RevitStateViewModel.Instance.CurrentProjectName = doc.Title;
            // RevitVersion has to be set before the overload runs, because
            // BuildSupportedCategories reads it to decide whether category -2008234 is dropped.
            RevitStateViewModel.Instance.RevitVersion = RevitState.UiApplication.Application.VersionNumber;

            // BuildCategoryParameters reads RevitState.GlyphItemList, so the list has to be
            // assigned before this call. Each builder result is passed to the overload, which runs
            // through it once.
            ChangeStateToNewDocument(
                RevitViewModelBuilder.BuildCategoryViewModels(RevitState.Document),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<LevelViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<ScopeBoxViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<RoomViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<DimensionTypeViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<ViewTemplateViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<ViewFamilyTypeViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<RevitViewViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<RevitScheduleViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<RevitLegendViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<TitleBlockTypeViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<SheetViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<AssemblyViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<PhaseViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<ViewportTypeViewModel>(),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<RevitModelViewModel>(),
                RevitViewModelBuilder.BuildCategoryParameters(RevitViewModelBuilder.GetCustomCategoriesForParameterBuilder(RevitState.GlyphItemList)),
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<TagCategoryViewModel>()
            );

            // LAST STEP:  ALWAYS TAKE THE SETUP ITEMS AND SET VIEWMODEL TO MATCH GLYPHITEMLIST.
            RevitStateViewModel.Instance.UpdateGlyphItemList(RevitState.GlyphItemList);
        }
        catch (GlyphException ex)
        {
            GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(
                EventName.ErrorGlyph.ToString(),
                AnalyticsEventStatus.Failed,
                new List<AnalyticsEventParam>
                {
                    new(EventProperty.details.ToString(),
                        AnalyticsHelper.TrimErrorAndGetLine("46dc1:" + ex.Message + ex.StackTrace))
                },
                true,
                false
            );
        }
        catch (Exception ex)
        {
            // Unknown error, keep it
            GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(
                EventName.ErrorException.ToString(),
                AnalyticsEventStatus.Failed,
                new List<AnalyticsEventParam>
                {
                    new(EventProperty.details.ToString(),
                        AnalyticsHelper.TrimErrorAndGetLine("46dc2:" + ex.Message + ex.StackTrace))
                },
                true
            );
        }





    }

    public static void ChangeStateToNewDocument(IEnumerable<CategoryViewModel> categoryViewModels, IEnumerable<LevelViewModel> levelViewModels, IEnumerable<ScopeBoxViewModel> scopeBoxViewModels, IEnumerable<RoomViewModel> roomViewModels, IEnumerable<DimensionTypeViewModel> dimensionTypeViewModels, IEnumerable<ViewTemplateViewModel> viewTemplateViewModels,  IEnumerable<ViewFamilyTypeViewModel> viewFamilyTypeViewModels, IEnumerable<RevitViewViewModel> revitViewViewModels, IEnumerable<RevitScheduleViewModel> revitScheduleViewModels, IEnumerable<RevitLegendViewModel> revitLegendViewModels, IEnumerable<TitleBlockTypeViewModel> titleBlockTypeViewModels, IEnumerable<SheetViewModel> sheetViewModels, IEnumerable<AssemblyViewModel> assemblyViewModels, IEnumerable<PhaseViewModel> phaseViewModels, IEnumerable<ViewportTypeViewModel> viewportTypeViewModels, IEnumerable<RevitModelViewModel> revitModelsInDocument, IEnumerable<(int CategoryId, List<ParameterViewModel> Parameters)> categoryAndParameters, IEnumerable<TagCategoryViewModel> tagCategoryViewModels )
    {

        // Contains is checked lazily for each element, so categories already shown from an earlier
        // document stay, and a duplicate within the input is skipped once its first copy is added.
        // Categories is the only list here that is merged rather than cleared.
        foreach (CategoryViewModel categoryViewModel in categoryViewModels.Where(e => !RevitStateViewModel.Instance.Categories.Contains(e)))
        {
            RevitStateViewModel.Instance.Categories.Add(categoryViewModel);
        }

        // This must follow the merge above, since it filters the Categories collection built
        // there.
        RevitStateViewModel.Instance.SupportedCategories = BuildSupportedCategories();

        // A fresh registry is created before any list is refilled, so entries from the previous
        // document never remain. Every AddElementToListAndRegistry call below writes into this new
        // dictionary.
        GlyphRegistry.Instance.elementRegistry = new Dictionary<int, (ElementViewModel SourceItem, ObservableCollection<ElementViewModel> TargetItem)>();

        RevitStateViewModel.Instance.Levels.Clear();
        foreach (LevelViewModel level in levelViewModels)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(level, RevitStateViewModel.Instance.Levels);
        }

        RevitStateViewModel.Instance.ScopeBoxes.Clear();
        foreach (ScopeBoxViewModel scopeBoxViewModel in scopeBoxViewModels)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(scopeBoxViewModel, RevitStateViewModel.Instance.ScopeBoxes);
        }

        RevitStateViewModel.Instance.Rooms.Clear();
        foreach (RoomViewModel roomViewModel in roomViewModels)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(roomViewModel, RevitStateViewModel.Instance.Rooms);
        }
        
        RevitStateViewModel.Instance.DimensionTypes.Clear();
        foreach (DimensionTypeViewModel dimensionTypeViewModel in dimensionTypeViewModels)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(dimensionTypeViewModel, RevitStateViewModel.Instance.DimensionTypes);
        }
        
        RevitStateViewModel.Instance.ViewTemplates.Clear();


        // View Templates may be null but nullable descendents in Types in ViewModel.
        var templates = new List<ViewTemplateViewModel>();
        // The placeholder goes in before the document's templates, so it is always the first
        // entry. Its id (-1000000001) differs from the phase placeholder's (-100000000), and both
        // are registered in the same int-keyed registry.
        templates.Add(new ViewTemplateViewModel("None", -1000000001, "-100000000", "None", false));
        templates.AddRange(viewTemplateViewModels);
        foreach (var viewTemplateViewModel in templates)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(viewTemplateViewModel, RevitStateViewModel.Instance.ViewTemplates);
        }

        RevitStateViewModel.Instance.ViewFamilyTypes.Clear();
        foreach (ViewFamilyTypeViewModel viewFamilyTypeViewModel in viewFamilyTypeViewModels)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(viewFamilyTypeViewModel, RevitStateViewModel.Instance.ViewFamilyTypes);
        }
        
        RevitStateViewModel.Instance.Views.Clear();
        foreach (RevitViewViewModel revitViewViewModel in revitViewViewModels)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(revitViewViewModel, RevitStateViewModel.Instance.Views);
        }
        
        RevitStateViewModel.Instance.Schedules.Clear();
        foreach (RevitScheduleViewModel viewModel in revitScheduleViewModels)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(viewModel, RevitStateViewModel.Instance.Schedules);
        }
        
        RevitStateViewModel.Instance.Legends.Clear();
        foreach (RevitLegendViewModel revitLegendViewModel in revitLegendViewModels)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(revitLegendViewModel, RevitStateViewModel.Instance.Legends);
        }
        
        RevitStateViewModel.Instance.TitleBlocks.Clear();
        foreach (TitleBlockTypeViewModel titleBlockTypeViewModel in titleBlockTypeViewModels)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(titleBlockTypeViewModel, RevitStateViewModel.Instance.TitleBlocks);
        }
        
        RevitStateViewModel.Instance.Sheets.Clear();
        foreach (SheetViewModel sheetViewModel in sheetViewModels)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(sheetViewModel, RevitStateViewModel.Instance.Sheets);
        }
        
        RevitStateViewModel.Instance.Assemblies.Clear();
        foreach (AssemblyViewModel assemblyViewModel in assemblyViewModels)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(assemblyViewModel, RevitStateViewModel.Instance.Assemblies);
        }



        RevitStateViewModel.Instance.Phases.Clear();


        // Phases may be null but nullable descendents in Types in ViewModel.
        var phaseViews = new List<PhaseViewModel>();
        // As with templates, the "None" phase is always first, ahead of the document's phases.
        phaseViews.Add(new PhaseViewModel(-100000000, "None", "-100000000"));
        phaseViews.AddRange(phaseViewModels);
        foreach (var phaseViewModel in phaseViews)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(phaseViewModel, RevitStateViewModel.Instance.Phases);
        }





        RevitStateViewModel.Instance.ViewportTypes.Clear();
        foreach (ViewportTypeViewModel viewportType in viewportTypeViewModels)
        {
            GlyphRegistry.Instance.AddElementToListAndRegistry(viewportType, RevitStateViewModel.Instance.ViewportTypes);
        }

        // The models, category parameters and tag categories are only added to their lists and
        // never registered, so they cannot be looked up in the registry.
        RevitStateViewModel.Instance.RevitModelsInDocument.Clear();
        foreach (RevitModelViewModel revitModelViewModel in revitModelsInDocument)
        {
            RevitStateViewModel.Instance.RevitModelsInDocument.Add(revitModelViewModel);
        }

        RevitStateViewModel.Instance.CategoryAndParameters.Clear();
        foreach ((int CategoryId, List<ParameterViewModel> Parameters) categoryParameters in categoryAndParameters)
        {
            RevitStateViewModel.Instance.CategoryAndParameters.Add(categoryParameters);
        }

        RevitStateViewModel.Instance.TagCategories.Clear();
        foreach (TagCategoryViewModel tagCategoryViewModel in tagCategoryViewModels)
        {
            RevitStateViewModel.Instance.TagCategories.Add(tagCategoryViewModel);
        }

    }

    /// <summary>
    /// Returns the merged categories whose ElementId appears as Item2 in
    /// SupportedCategoriesIntegers. Category -2008234 is removed only when RevitVersion parses
    /// below 2023. For example, "2022" drops it, "2024" keeps it, and an empty or non-numeric
    /// version keeps it.
    /// </summary>
    private static ObservableCollection<CategoryViewModel> BuildSupportedCategories()
    {
        var supportedCats = RevitStateViewModel.Instance.Categories.Where(s =>
            GlyphDimensions.SupportedCategoriesIntegers.Select(x => x.Item2).Contains(s.ElementId)).ToObservableCollection();

        if (string.IsNullOrEmpty(RevitStateViewModel.Instance.RevitVersion))
        {
            return supportedCats;
        }

        var successParse = int.TryParse(RevitStateViewModel.Instance.RevitVersion, out int revitVersionInt);

        if (successParse && revitVersionInt < 2023)
        {
            if (supportedCats.Any(x => x.ElementId == -2008234))
            {
                supportedCats.Remove(supportedCats.FirstOrDefault(x => x.ElementId == -2008234));
            }
        }

        return supportedCats;
    }




    /// <summary>
    /// Falls back to default items when no storage exists, when the stored JSON deserializes to
    /// null, or when reading or deserializing throws, so it never returns a deserialized null. On
    /// failure nothing is written here; the defaults replace the stored items only when they are
    /// saved later.
    /// </summary>
    public static GlyphItemList CreateOrLoadGlyphItems(Document doc)
    {

        // Find the existing data storage; it is created when items are first saved.
        var dataStorage = FindDataStorage(doc);

        if (dataStorage == null)
        {
            return GlyphTaskDocumentBuilder.BuildDefaultDocumentItems();
        }
        try
        {
            var items = GlyphExtensibleStorage.GetGlyphItemsField(dataStorage);

            // These four converters must match those in ImportItems, because both paths read text
            // produced by GlyphItemList.ToString().
            var glyphItemList = JsonConvert.DeserializeObject<GlyphItemList>(items,
                new GlyphTaskSettingsJsonConverter(),
                new NamingUnitJsonConverter(),
                new GlyphTaskCommandJsonConverter(),
                new BaseDimensionCategorySettingJsonConverter());

            if (glyphItemList == null)
            {
                return GlyphTaskDocumentBuilder.BuildDefaultDocumentItems();
            }

            return glyphItemList;
        }
        catch (Exception ex)
        {
            RevitBlazorRevitSide.AddGlyphLog(new AppLog
            {
                Status = Status.Failed,
                AppAction = AppAction.LoadingItems,
                Notes = "Bundles / Tasks overwritten due to serialization failure." + ex.Message
            });

            // This is the only handler that tolerates a null AppAnalytics; the others call it
            // directly.
            GlyphState.Instance.AppAnalytics?.PostRevitAnalyticsEvent(
                EventName.ErrorGlyph.ToString(),
                AnalyticsEventStatus.Failed,
                new List<AnalyticsEventParam>
                {
                    new(EventProperty.details.ToString(),
                        AnalyticsHelper.TrimErrorAndGetLine("e5d0:" + ex.Message + ex.StackTrace))
                }, true);

            return GlyphTaskDocumentBuilder.BuildDefaultDocumentItems();
        }
    }

    // Set or Save Document Items
    public static void SaveItems(Document doc, GlyphItemList glyphItemList)
    {

        // Family and linked documents are skipped silently here, whereas ChangeStateToNewDocument
        // throws for them.
        if (doc.IsFamilyDocument || doc.IsLinked)
        {
            return;
        }

        // The transaction is created here but started inside the queued action. It must still be
        // alive when that action runs, and the using scope ends when this method returns.
        using var t = new Transaction(doc).SetErrorHandling();

        try
        {
            // Serializing before touching the document means a serialization failure leaves the
            // document unchanged.
            var itemsString = glyphItemList.ToString();

            // This may create the storage in its own committed transaction. If the save below then
            // fails, that storage element remains in the document.
            var dataStorage = EnsureDataStorageWait(doc);

            RevitExecutionQueue.EnqueueWait(() =>
            {
                t.Start("Saving Glyph Bundles / Tasks");
                GlyphExtensibleStorage.SetSchemaEntity(dataStorage, "GlyphTasksField", itemsString);
                t.Commit();
            });
        }
        catch (Exception ex)
        {
            GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(
                EventName.ErrorGlyph.ToString(),
                AnalyticsEventStatus.Failed,
                new List<AnalyticsEventParam>
                {
                    new(EventProperty.details.ToString(),
                        AnalyticsHelper.TrimErrorAndGetLine("f1f8:" + ex.Message + ex.StackTrace))
                }, true);
            
            // The rollback runs only if Start was reached. Failures during serialization or
            // storage creation leave nothing open to undo. The rethrown GlyphException carries
            // only the message; the stack trace goes to analytics.
            if (t.HasStarted())
            {
                t.RollBack();
            }
            throw new GlyphException("Glyph Items could not be saved." + ex.Message);
        }
    }

    /// <summary>The document's Glyph storage element, or null where no items were saved in it yet.</summary>
    public static DataStorage FindDataStorage(Document doc) =>
        new FilteredElementCollector(doc)
            .OfClass(typeof(DataStorage))
            .FirstOrDefault(e => GlyphExtensibleStorage.HasGlyphSchema(e)) as DataStorage;

    /// <summary>
    /// The captured dataStorage is assigned inside the queued action, so the value returned depends
    /// on that action having run before this method returns.
    /// </summary>
    private static DataStorage EnsureDataStorageWait(Document doc)
    {
        var dataStorage = FindDataStorage(doc);

        if (dataStorage != null)
            return dataStorage;

        RevitExecutionQueue.EnqueueWait(() =>
        {
            using var t = new Transaction(doc).SetErrorHandling();
            try
            {
                t.Start("Create Glyph DataStorage");
                dataStorage = DataStorage.Create(doc);
                t.Commit();
            }
            catch (Exception ex)
            {
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(
                    EventName.ErrorGlyph.ToString(),
                    AnalyticsEventStatus.Failed,
                    new List<AnalyticsEventParam>
                    {
                        new(EventProperty.details.ToString(),
                            AnalyticsHelper.TrimErrorAndGetLine("f873:" + ex.Message + ex.StackTrace))
                    }, true);
                // Rethrows after reporting so the creation failure is not swallowed and the
                // original stack trace is kept.
                throw;
            }
        });

        return dataStorage;
    }





    /// <summary>
    /// A null path or list is ignored without error. The file holds the same text SaveItems stores,
    /// so ImportItems can read it back.
    /// </summary>
    public static void ExportItems(string path, GlyphItemList glyphItemList)
    {

        if (path == null || glyphItemList == null)
        {
            return;
        }

        File.WriteAllText(path, glyphItemList.ToString());
    }

    /// <summary>
    /// There is no guard here. File and JSON exceptions reach the caller, and a file containing
    /// JSON null yields a null list.
    /// </summary>
    public static GlyphItemList ImportItems(string path)
    {
        var items = File.ReadAllText(path);

        var glyphItemList = JsonConvert.DeserializeObject<GlyphItemList>(items,
            new GlyphTaskSettingsJsonConverter(),
            new NamingUnitJsonConverter(),
            new GlyphTaskCommandJsonConverter(),
            new BaseDimensionCategorySettingJsonConverter());

        return glyphItemList;
    }

    /// <summary>The document whose lists and items the open Glyph window shows.</summary>
    public static Document PageDocument { get; set; }

    /// <summary>
    /// When a view in another project document is activated, this reloads the items from that
    /// document's storage and rebuilds the lists for it. Views activated in the same document are
    /// ignored by the PageDocument check.
    /// </summary>
    public static void HandleRevitViewChangeEvent(ViewActivatedEventArgs e)
    {
        // Another document became active: the window's lists and items follow it (the page has saved its items into the previous one).
        var doc = e.CurrentActiveView?.Document;
        if (doc == null || doc.IsFamilyDocument || doc.Equals(PageDocument)) return;
        // PageDocument is assigned first, so any later activation inside this document returns at
        // the check above.
        PageDocument = RevitState.Document = doc;
        // The items are loaded before ChangeStateToNewDocument runs. That method reloads them a
        // second time only when this list has neither tasks nor bundles.
        RevitState.GlyphItemList = CreateOrLoadGlyphItems(doc);
        ChangeStateToNewDocument(doc);
        // The state is sent first, then the item list. The list is serialized with type names on
        // objects so the page receives the concrete type of each item.
        RevitBlazorRevitSide.SendToPage(new PostMessage(RevitToBlazorFunctions.SetRevitState.ToString(), JsonConvert.SerializeObject(RevitStateViewModel.Instance)));
        RevitBlazorRevitSide.SendToPage(new PostMessage(RevitToBlazorFunctions.SetGlyphItemList.ToString(), JsonConvert.SerializeObject(RevitState.GlyphItemList,
            new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple })));
    }
}
