using Autodesk.Revit.DB;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.LanguageConverter;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.Revit.Views;
using RalveZo.Revit.Annotations;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RalveZo.Glyph.Revit.Convert.UI
{
    /// <summary>
    /// Provides methods to build Revit-related view model collections for the Glyph UI
    /// </summary>
    public static partial class RevitViewModelBuilder
    {
        /// <summary>
        /// Build a collection of AssemblyViewModel instances from a Revit document
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of AssemblyViewModel</returns>
        public static IEnumerable<AssemblyViewModel> BuildAssemblyViewModels(Document doc)
        {
            // The collector is deferred and runs only when enumeration starts.
            IOrderedEnumerable<AssemblyInstance> assemblyInstances = doc
                .NewCollector()
                .OfClass(typeof(Autodesk.Revit.DB.AssemblyInstance))
                .OfType<Autodesk.Revit.DB.AssemblyInstance>()
                .OrderBy(x => x.Name);

            //Get unique assembly types
            List<int> typeIds = new List<int>();


            //Iterate over a collector of assemblies
            foreach (var ass in assemblyInstances)
            {
                // This runs before the duplicate check, so it is evaluated for skipped instances
                // too.
                IEnumerable<Category> categories = GetCategoriesAssociatedWithTheAssembly(doc, ass);

                int typeid = ass.GetTypeId().GetElementIdInteger();

                // Only the first instance of each assembly type, in name order, produces a view
                // model; later instances of the same type are skipped. The view model carries that
                // instance's id and name, not the type's.
                if (typeIds.Contains(typeid))
                    continue;
                else
                    typeIds.Add(typeid);

                yield return new AssemblyViewModel(
                    doc.Title,
                    ass.Id.GetElementIdInteger(),
                    ass.Name,
                    ass.UniqueId,
                    categories
                    );

            }
        }
        /// <summary>
        /// Build a collection of CategoryViewModel instances from a Revit document
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of CategoryViewModel</returns>
        public static IEnumerable<CategoryViewModel> BuildCategoryViewModels(Document doc)
        {
            //Get dimension categories
            var categories = doc.Settings.Categories.OfType<Category>().OrderBy(x => x.Name).ToList();

            //Iterate over a collector of categories
            //Filter categories, we need only categories relative to modeling
            foreach (Category cat in categories)
            {
                // Null entries in the category set are skipped.
                if (cat == null)
                    continue;

                int catId;
                //Only allowed for modeling 
                if (categoriesToCatch.FirstOrDefault(x => x == cat.Id.GetElementIdInteger()) != 0
                    || (cat.CategoryType.Equals(CategoryType.Model) && cat.CategoryType != CategoryType.AnalyticalModel
                    && cat.CanAddSubcategory.Equals(true)))
                {
                    catId = cat.Id.GetElementIdInteger();
                }
                else if (cat.Id.GetElementIdInteger().Equals(-2000220) || cat.Id.GetElementIdInteger().Equals(-2000280))
                {
                    catId = cat.Id.GetElementIdInteger();
                }
                else if (cat.Id.GetElementIdInteger().Equals(-2000267))
                {
                    // The literal assigned here equals the category's own id in this branch.
                    catId = -2000267;
                }
                else
                    continue;

                yield return new CategoryViewModel(cat.Name, catId);
            }
        }

        /// <summary>
        /// Build a collection of DimensionTypeViewModel instances from a Revit document
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of DimensionTypeViewModel</returns>
        public static IEnumerable<DimensionTypeViewModel> BuildDimensionTypeViewModels(Document doc)
        {
            //Get dimension types
            IOrderedEnumerable<DimensionType> dimTypes = new FilteredElementCollector(doc)
                .OfClass(typeof(ElementType))
                .WhereElementIsElementType()
                .OfType<DimensionType>()
                .OrderBy(x => x.FamilyName)
                .ThenBy(x => x.Name);

            // Types are ordered by family name, then type name, and the query runs only when the
            // result is enumerated.
            return BuildDimensionTypeViewModels(dimTypes);
        }

        /// <summary>
        /// Build a collection of DimensionTypeViewModel instances from a collection of dimension types
        /// </summary>
        /// <param name="dimTypes">Collection of dimension types</param>
        /// <returns>Collection of DimensionTypeViewModel</returns>
        private static IEnumerable<DimensionTypeViewModel> BuildDimensionTypeViewModels(IEnumerable<DimensionType> dimTypes)
        {
            //Iterate over a collector of dims
            foreach (DimensionType dimType in dimTypes)
            {
                yield return new DimensionTypeViewModel(
                    dimType.FamilyName,
                    dimType.Name,
                    dimType.Id.GetElementIdInteger(),
                    dimType.UniqueId
                    );
            }
        }

        /// <summary>
        /// Build a collection of ElementTypeViewModel instances from the current Revit document using a specific built-in category
        /// </summary>
        /// <param name="builtInCategoryEnum">Built-in category identifier</param>
        /// <returns>Collection of ElementTypeViewModel</returns>
        public static IEnumerable<ElementTypeViewModel> BuildModelElementTypeViewModels(int builtInCategoryEnum)
        {
            // As in the other parameterless builders, the document is the one current at the first
            // MoveNext, not at the call.
            var doc = RevitState.Document;
            var allTypes = BuildModelElementTypeViewModels(doc, builtInCategoryEnum);

            foreach (var type in allTypes)
            {
                yield return type;
            }
        }

        /// <summary>
        /// Build a collection of ElementTypeViewModel instances from a Revit document using a specific built-in category
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <param name="builtInCategoryEnum">Built-in category identifier</param>
        /// <returns>Collection of ElementTypeViewModel</returns>
        public static IEnumerable<ElementTypeViewModel> BuildModelElementTypeViewModels(Document doc, int builtInCategoryEnum)
        {
            var types = GetCategoryTypes(doc, builtInCategoryEnum);

            foreach (var type in BuildModelElementTypeViewModels(types))
            {
                yield return type;
            }
        }

        /// <summary>
        /// Build a collection of ElementViewModel instances for elements of a specified category
        /// </summary>
        /// <param name="builtInCategoryEnum">Built-in category identifier</param>
        /// <returns>Collection of ElementViewModel</returns>
        public static IEnumerable<ElementViewModel> BuildModelElementViewModels(int builtInCategoryEnum)
        {
            // This is read at first enumeration, like the other RevitState-based builders. The int
            // is cast to BuiltInCategory without validation, so an undefined value falls through
            // to the generic collector below.
            var doc = RevitState.Document;
            BuiltInCategory builtInCategory = (BuiltInCategory)builtInCategoryEnum;

            IEnumerable<ElementViewModel> elementsOfCategory = null;

            //Special categories
            //Scope box
            if (builtInCategory == BuiltInCategory.OST_VolumeOfInterest)
            {
                elementsOfCategory = BuildScopeBoxViewModels(doc);
            }
            //Level
            else if (builtInCategory == BuiltInCategory.OST_Levels)
            {
                // This explicit cast is checked at run time. It throws InvalidCastException unless
                // the returned sequence converts to IEnumerable<ElementViewModel> through
                // IEnumerable covariance.
                elementsOfCategory = (IEnumerable<ElementViewModel>)BuildLevelViewModels(doc);
            }
            //Room
            else if (builtInCategory == BuiltInCategory.OST_Rooms)
            {
                elementsOfCategory = (IEnumerable<ElementViewModel>)BuildRoomViewModels(doc);
            }
            //Revit View
            else if (builtInCategory == BuiltInCategory.OST_Views)
            {
                elementsOfCategory = BuildRevitViewViewModels(doc);
            }
            //Revit Schedule
            else if (builtInCategory == BuiltInCategory.OST_Schedules)
            {
                elementsOfCategory = (IEnumerable<ElementViewModel>)BuildRevitScheduleViewViewModels(doc);
            }
            //Revit Sheet 
            else if (builtInCategory == BuiltInCategory.OST_Sheets)
            {
                elementsOfCategory = BuildSheetViewModels(doc);
            }
            //Title blocks (All)
            else if (builtInCategory == BuiltInCategory.OST_TitleBlocks)
            {
                elementsOfCategory = (IEnumerable<ElementViewModel>)BuildTitleBlockViewModels(doc);
            }
            //Dimension categorys types
            else if (builtInCategory == BuiltInCategory.OST_Dimensions)
            {
                // The Dimensions category lists dimension types, not placed dimensions.
                elementsOfCategory = (IEnumerable<ElementViewModel>)BuildDimensionTypeViewModels(doc);
            }
            //Anything with tags (Keynote, Eq Tags, Room tag etc)
            else if (builtInCategory.ToString().Contains("Tags"))
            {
                elementsOfCategory = (IEnumerable<ElementViewModel>)BuildTagCategoryViewModels(doc);
            }
            else
            {
                elementsOfCategory = BuildModelElementViewModels(doc, builtInCategoryEnum);
            }

            foreach (var el in elementsOfCategory)
            {
                yield return el;
            }
        }

        /// <summary>
        /// Build a collection of LevelViewModel instances from a collection of levels
        /// </summary>
        /// <param name="doc">Revit document that holds the levels</param>
        /// <param name="levels">Collection of levels</param>
        /// <returns>Collection of LevelViewModel</returns>
        private static IEnumerable<LevelViewModel> BuildLevelViewModels(Document doc, IEnumerable<Level> levels)
        {
            foreach (Level level in levels)
            {
                string levelName = level.Name;

                //Monitored levels get the title of the linked model they are copied from
                if (level.IsMonitoringLinkElement())
                {
                    var monitoredIds = level.GetMonitoredLinkElementIds();
                    if (monitoredIds != null && monitoredIds.Any() && doc.GetElement(monitoredIds.FirstOrDefault()) is RevitLinkInstance linkInstance)
                    {
                        Document linkDoc = linkInstance.GetLinkDocument();
                        if (linkDoc != null)
                            levelName = levelName + "@copy@" + linkDoc.Title;
                    }
                }

                // For a linked document the name is rebuilt from level.Name plus "@" and the
                // document title, so the "@copy@" name computed above is not used there. Example:
                // level "Level 1" in link "Arch" gives "Level 1@Arch".
                if (doc.IsLinked)
                {
                    yield return new LevelViewModel(
                        doc.Title,
                        level.Id.GetElementIdInteger(),
                        level.Name + "@" + doc.Title,
                        level.ProjectElevation,
                        level.UniqueId
                        );
                }
                else
                {
                    yield return new LevelViewModel(
                        doc.Title,
                        level.Id.GetElementIdInteger(),
                        levelName,
                        level.ProjectElevation,
                        level.UniqueId
                        );
                }
            }
        }

        /// <summary>
        /// Build a collection of PhaseViewModel instances from a Revit document
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of PhaseViewModel</returns>
        public static IEnumerable<PhaseViewModel> BuildPhaseViewModels(Document doc)
        {
            var phases = doc.Phases;
            // With no phase collection the result is empty rather than null, and OfType drops any
            // entry that is not a Phase.
            if (phases == null)
                return Enumerable.Empty<PhaseViewModel>();

            return BuildPhaseViewModels(phases.OfType<Phase>());
        }

        /// <summary>
        /// Build a collection of PhaseViewModel instances from a collection of phases
        /// </summary>
        /// <param name="phases">Collection of phases</param>
        /// <returns>Collection of PhaseViewModel</returns>
        private static IEnumerable<PhaseViewModel> BuildPhaseViewModels(IEnumerable<Phase> phases)
        {
            foreach (Phase phase in phases)
            {
                yield return new PhaseViewModel(
                    phase.Id.GetElementIdInteger(),
                    phase.Name,
                    phase.UniqueId
                    );
            }
        }

        /// <summary>
        /// Build a collection of RevitModelViewModel instances for linked Revit models from a Revit document
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of RevitModelViewModel</returns>
        public static IEnumerable<RevitModelViewModel> BuildLinkedModelsViewModels(Document doc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);

            var types = collector
                .OfCategory(BuiltInCategory.OST_RvtLinks)
                .OfClass(typeof(RevitLinkType))
                .ToElements();

            //Return only the host if nothing is found
            if (!types.Any())
            {
                // The host entry uses id 0, an empty unique id and null level, scope box and room
                // collections, with the document title plus ".rvt" as both name and title.
                // Example: "Tower" gives "Tower.rvt". Consumers must accept null collections on
                // the host entry and on link entries without instances.
                yield return
                   new RevitModelViewModel(
                       doc.Title + ".rvt",
                       0,
                       doc.Title + ".rvt",
                       "",
                       null, null, null
                       );

                yield break;
            }

            //Get types
            int index = 0;
            // index advances on every path through the loop; its only use is the check for 0
            // below.
            foreach (var t in types)
            {
                //Check for nulls
                if (t == null)
                {
                    index++;
                    continue;
                }

                //First index is always the host
                if (index == 0)
                {
                    index++;
                    yield return
                        new RevitModelViewModel(
                            doc.Title + ".rvt",
                            0,
                            doc.Title + ".rvt",
                            "",
                            null, null, null
                            );
                }


                RevitLinkType type = (t as RevitLinkType);

                //Check if it is loaded
                if (!RevitLinkType.IsLoaded(doc, t.Id) || (type == null))
                {
                    index++;
                    continue;
                }

                // Only the first instance returned is used for rooms, levels and scope boxes;
                // other placements of the same link add nothing.
                IEnumerable<RevitLinkInstance> links = LinkUtil.GetLinkInstancesFromString(doc, type.Name);

                var instance = links.FirstOrDefault();
                index++;
                // A loaded type with no instance still gets an entry, but with null collections.
                if (instance is null)
                {
                    yield return
                        new RevitModelViewModel(
                            type.Name,
                            t.Id.GetElementIdInteger(),
                            type.Name,
                            t.UniqueId,
                            null, null, null
                            );
                    continue;
                }
                else
                {
                    // These lists are built eagerly, so each loaded link document is fully walked
                    // when its entry is produced. A link document reports IsLinked, so names built
                    // from it carry "@" plus the link title.
                    ObservableCollection<ElementViewModel> linkedRooms = BuildRoomViewModels(instance.GetLinkDocument()).Select(x => (ElementViewModel)x).ToObservableCollection();
                    ObservableCollection<ElementViewModel> linkedLevels = BuildLevelViewModels(instance.GetLinkDocument()).Select(x => (ElementViewModel)x).ToObservableCollection();
                    ObservableCollection<ElementViewModel> linkedScopeBoxes = BuildScopeBoxViewModels(instance.GetLinkDocument()).Select(x => (ElementViewModel)x).ToObservableCollection();
                    yield return
                        new RevitModelViewModel(
                            type.Name,
                            t.Id.GetElementIdInteger(),
                            type.Name,
                            t.UniqueId,
                            linkedLevels,
                            linkedScopeBoxes,
                            linkedRooms
                            );
                }
            }
        }

        /// <summary>
        /// Build a collection of RoomViewModel instances from a collection of rooms
        /// </summary>
        /// <param name="doc">Revit document that holds the rooms</param>
        /// <param name="rooms">Collection of rooms</param>
        /// <returns>Collection of RoomViewModel</returns>
        private static IEnumerable<RoomViewModel> BuildRoomViewModels(Document doc, IEnumerable<Autodesk.Revit.DB.Architecture.Room> rooms)
        {
            foreach (Autodesk.Revit.DB.Architecture.Room room in rooms)
            {
                // Example: room "101" named "Office" in link "Arch" gives "101 - Office@Arch"; in
                // the host the same room gives "101 - Office". The number is also passed on its
                // own.
                if (doc.IsLinked)
                {
                    yield return new RoomViewModel(
                        doc.Title,
                        room.Id.GetElementIdInteger(),
                        $"{room.Number} - {room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString()}@{doc.Title}",
                        room.Number,
                        room.UniqueId
                        );
                }
                else
                {
                    yield return new RoomViewModel(
                        doc.Title,
                        room.Id.GetElementIdInteger(),
                        room.Number + " - " + room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString(),
                        room.Number,
                        room.UniqueId
                        );
                }
            }
        }

        /// <summary>
        /// Build a collection of ScopeBoxViewModel instances from a collection of scope boxes
        /// </summary>
        /// <param name="doc">Revit document that holds the scope boxes</param>
        /// <param name="scopeBoxes">Collection of scope boxes</param>
        /// <returns>Collection of ScopeBoxViewModel</returns>
        private static IEnumerable<ScopeBoxViewModel> BuildScopeBoxViewModels(Document doc, IEnumerable<Element> scopeBoxes)
        {
            foreach (Element scopeBox in scopeBoxes)
            {
                // In a linked document the title is appended after "@", as for levels and rooms,
                // so entries from different models can be told apart in one list.
                if (doc.IsLinked)
                {
                    yield return new ScopeBoxViewModel(
                        doc.Title,
                        scopeBox.Id.GetElementIdInteger(),
                        scopeBox.Name + "@" + doc.Title,
                        scopeBox.UniqueId
                        );
                }
                else
                {
                    yield return new ScopeBoxViewModel(
                        doc.Title,
                        scopeBox.Id.GetElementIdInteger(),
                        scopeBox.Name,
                        scopeBox.UniqueId
                        );
                }
            }
        }

        /// <summary>
        /// Build a collection of TagCategoryViewModel instances from a Revit document, filtered to only include tag categories that have elements in the document
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of TagCategoryViewModel</returns>
        public static IEnumerable<TagCategoryViewModel> BuildTagCategoryViewModels(Document doc)
        {
            // Null categories are dropped before sorting, because the sort reads Name.
            var categories = doc.Settings.Categories.OfType<Category>().Where(x => x != null).OrderBy(x => x.Name).ToList();

            //Iterate over a collector of categories
            //Filter categories, we need only categories relative to annotations
            foreach (Category cat in categories)
            {

                int catId = cat.Id.GetElementIdInteger();
                // A result of -1 is treated as no matching category, and the tag category is
                // skipped.
                Autodesk.Revit.DB.BuiltInCategory builtInCategory = TagUtil.GetCategoryFromTagCategory(doc, (BuiltInCategory)catId);
                if ((int)builtInCategory == -1)
                    continue;

                // The element list is built from catId, the tag category id, not the mapped
                // category. It is materialised for each category when that entry is produced.
                yield return new TagCategoryViewModel(
                     catId,
                     cat.Name,
                     (int)builtInCategory,
                     new ObservableCollection<ElementViewModel>(BuildElementTypeViewModelsFromCurrentDocument(catId))
                    );
            }
        }

        /// <summary>
        /// Build a collection of SheetViewModel instances from a Revit document
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of SheetViewModel</returns>
        public static IEnumerable<SheetViewModel> BuildSheetViewModels(Document doc)
        {
            //Get  sheets
            var sheets = doc.NewCollector().OfCategory(BuiltInCategory.OST_Sheets).ToElements().OfType<ViewSheet>();

            return BuildSheetViewModels(sheets);
        }

        /// <summary>
        /// Build a collection of SheetViewModel instances from a collection of sheets
        /// </summary>
        /// <param name="sheets">Collection of sheets</param>
        /// <returns>Collection of SheetViewModel</returns>
        private static IEnumerable<SheetViewModel> BuildSheetViewModels(IEnumerable<ViewSheet> sheets)
        {
            foreach (ViewSheet sheet in sheets)
            {
                yield return new SheetViewModel(
                    sheet.Title,
                    sheet.SheetNumber,
                    sheet.Id.GetElementIdInteger(),
                    sheet.UniqueId
                    );
            }
        }

        /// <summary>
        /// Build a collection of TitleBlockTypeViewModel instances from a Revit document
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of TitleBlockTypeViewModel</returns>
        public static IEnumerable<TitleBlockTypeViewModel> BuildTitleBlockViewModels(Document doc)
        {
            //Get title blocks sorted for titleblock name
            var titleBlockTypes = doc.NewCollector().OfCategory(BuiltInCategory.OST_TitleBlocks).WhereElementIsElementType().OfClass<ElementType>().OrderBy(x => x.FamilyName).ThenBy(x => x.Name);

            // Null results from CreateTitleBlockTypeViewModel are dropped.
            foreach (var titleBlock in BuildTitleBlockViewModels(titleBlockTypes).Where(x => x != null))
            {
                yield return titleBlock;
            }
        }

        /// <summary>
        /// Build a collection of TitleBlockTypeViewModel instances from a collection of title block types
        /// </summary>
        /// <param name="titleBlockTypes">Collection of title block types</param>
        /// <returns>Collection of TitleBlockTypeViewModel</returns>
        private static IEnumerable<TitleBlockTypeViewModel> BuildTitleBlockViewModels(IEnumerable<ElementType> titleBlockTypes)
        {
            foreach (ElementType titleBlockType in titleBlockTypes)
            {
                yield return TitleBlockTypeViewModel.CreateTitleBlockTypeViewModel(
                    titleBlockType.Id.GetElementIdInteger(),
                    titleBlockType.FamilyName,
                    titleBlockType.Name,
                    titleBlockType.UniqueId
                    );
            }
        }

        /// <summary>
        /// Build a collection of ViewFamilyTypeViewModel instances from a Revit document
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of ViewFamilyTypeViewModel</returns>
        public static IEnumerable<ViewFamilyTypeViewModel> BuildViewFamilyTypeViewModels(Document doc)
        {
            // This builds its own view models instead of calling the private overload. Ordering is
            // by family name only; OrderBy is stable, so types within one family keep collector
            // order.
            List<ViewFamilyType> viewFamilyTypes = new FilteredElementCollector(doc)
                   .OfClass(typeof(ViewFamilyType))               
                   .OfType<ViewFamilyType>()
                   .OrderBy(x => x.FamilyName)
                   .ToList();

            foreach (ViewFamilyType viewFamilyType in viewFamilyTypes)
            {
                yield return new ViewFamilyTypeViewModel(
                    viewFamilyType.Id.GetElementIdInteger(),
                    $"{viewFamilyType.FamilyName}: {viewFamilyType.Name}",
                    viewFamilyType.UniqueId,
                    viewFamilyType.ViewFamily.ToString()
                    );
            }
        }

        /// <summary>
        /// Build a collection of ViewFamilyTypeViewModel instances from a collection of view family types
        /// </summary>
        /// <param name="viewFamilyTypes">Collection of view family types</param>
        /// <returns>Collection of ViewFamilyTypeViewModel</returns>
        private static IEnumerable<ViewFamilyTypeViewModel> BuildViewFamilyTypeViewModels(IEnumerable<ViewFamilyType> viewFamilyTypes)
        {
            foreach (ViewFamilyType viewFamilyType in viewFamilyTypes)
            {
                yield return new ViewFamilyTypeViewModel(
                    viewFamilyType.Id.GetElementIdInteger(),
                    $"{viewFamilyType.FamilyName}: {viewFamilyType.Name}",
                    viewFamilyType.UniqueId,
                    viewFamilyType.ViewFamily.ToString()
                    );
            }
        }

        /// <summary>
        /// Build a collection of RevitLegendViewModel instances from a Revit document
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of RevitLegendViewModel</returns>
        public static IEnumerable<RevitLegendViewModel> BuildRevitLegendViewViewModels(Document doc)
        {
            // Non-legend views and templates are removed here, so only non-template legends reach
            // the private builder.
            IEnumerable<View> legends = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).OfClass(typeof(View)).ToElements().OfType<View>().Where(x => x.ViewType == ViewType.Legend && !x.IsTemplate).OrderBy(x => x.Name);

            return BuildRevitLegendViewViewModels(legends);
        }

        /// <summary>
        /// Build a collection of RevitLegendViewModel instances from a collection of legend views
        /// </summary>
        /// <param name="legends">Collection of legend views</param>
        /// <returns>Collection of RevitLegendViewModel</returns>
        private static IEnumerable<RevitLegendViewModel> BuildRevitLegendViewViewModels(IEnumerable<View> legends)
        {
            // Sorting here orders the output by name whatever order a caller passes, and ToList
            // takes a snapshot at the first MoveNext.
            var sorted_legends = legends.OrderBy(x => x.Name).ToList();

            foreach (View view in sorted_legends)
            {
                var revitViewToShow = new RevitLegendViewModel(
                    view.Title,
                    view.Id.GetElementIdInteger(),
                    view.UniqueId
                    );

                yield return revitViewToShow;
            }
        }

        /// <summary>
        /// Build a collection of RevitScheduleViewModel instances from a Revit document
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of RevitScheduleViewModel</returns>
        public static IEnumerable<RevitScheduleViewModel> BuildRevitScheduleViewViewModels(Document doc)
        {
            IEnumerable<ViewSchedule> viewSchedules = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Schedules).OfClass(typeof(ViewSchedule)).ToElements().OfType<ViewSchedule>();

            return BuildRevitScheduleViewViewModels(viewSchedules);
        }

        /// <summary>
        /// Build a collection of RevitScheduleViewModel instances from a collection of schedules
        /// </summary>
        /// <param name="viewSchedules">Collection of schedules</param>
        /// <returns>Collection of RevitScheduleViewModel</returns>
        private static IEnumerable<RevitScheduleViewModel> BuildRevitScheduleViewViewModels(IEnumerable<ViewSchedule> viewSchedules)
        {
            // Template schedules are dropped before sorting.
            viewSchedules = viewSchedules.Where(x => x.IsTemplate == false);

            // Schedules are sorted by Name but displayed by Title.
            var sorted_viewSchedules = viewSchedules.OrderBy(x => x.Name);

            foreach (ViewSchedule view in sorted_viewSchedules)
            {
                if (view.IsTemplate)
                    continue;

                yield return new RevitScheduleViewModel(
                    view.Title,
                    view.Id.GetElementIdInteger(),
                    view.UniqueId
                    );
            }
        }

        /// <summary>
        /// Build a collection of RevitViewViewModel instances from a Revit document
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of RevitViewViewModel</returns>
        public static IEnumerable<RevitViewViewModel> BuildRevitViewViewModels(Document doc)
        {
            // Views pass only if their VIEWER_SHOW_PARAMETERS value is 0 or more. Views that fail
            // this rule are picked up by BuildViewTemplateViewModels, which applies the same rule
            // inverted.
            ParameterValueProvider parameterValueProvider = new ParameterValueProvider(new ElementId(BuiltInParameter.VIEWER_SHOW_PARAMETERS));

            FilterIntegerRule filterIntegerRule = new FilterIntegerRule(parameterValueProvider, new FilterNumericGreaterOrEqual(), 0);
            ElementParameterFilter filter = new ElementParameterFilter(filterIntegerRule);
            ParameterValueProvider parameterValueProviderToExclude = new ParameterValueProvider(new ElementId(BuiltInParameter.VIEW_DESCRIPTION));

            FilterStringRule filterStringRuleToExclude = new FilterStringRule(parameterValueProviderToExclude, new FilterStringContains(), LanguageConverter.LegendString());
            // Passing true inverts the filter, which drops views whose description contains the
            // text from LanguageConverter.LegendString().
            ElementParameterFilter filterToExclude = new ElementParameterFilter(filterStringRuleToExclude, true);

            var revitViews = doc.NewCollector().OfCategory(BuiltInCategory.OST_Views)
                .WherePasses(filter).WherePasses(filterToExclude).ToElements().OfType<View>().OrderBy(x => x.Name);

            foreach (var revitView in BuildRevitViewViewModels(revitViews))
            {
                yield return revitView;
            }
        }

        /// <summary>
        /// Build a collection of RevitViewViewModel instances from a collection of views; legends and templates get their own view models
        /// </summary>
        /// <param name="revitViews">Collection of views</param>
        /// <returns>Collection of RevitViewViewModel</returns>
        private static IEnumerable<RevitViewViewModel> BuildRevitViewViewModels(IEnumerable<View> revitViews)
        {
            foreach (View revitView in revitViews)
            {
                int id = revitView.Id.GetElementIdInteger();
                string uniqueId = revitView.UniqueId;

                // Legends are checked before templates, so a legend view always becomes a
                // RevitLegendViewModel. Both special classes are yielded as RevitViewViewModel, so
                // callers tell them apart by runtime type.
                if (revitView.ViewType == ViewType.Legend)
                {
                    yield return new RevitLegendViewModel(
                        revitView.Title,
                        id,
                        uniqueId
                        );
                }
                else if (revitView.IsTemplate)
                {
                    // Templates show Name while the other kinds show Title. Here the view type
                    // text comes from EnumUtil.GetDescription, but BuildViewTemplateViewModels
                    // passes ViewType.ToString().
                    yield return new ViewTemplateViewModel(
                        revitView.Name,
                        id,
                        uniqueId,
                        EnumUtil.GetDescription<ViewType>(revitView.ViewType),
                        false);
                }
                else
                {
                    yield return new RevitViewViewModel(
                        revitView.Title,
                        id,
                        uniqueId
                        );
                }
            }
        }

        /// <summary>
        /// Build a collection of ViewTemplateViewModel instances from a Revit document based on view type
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of ViewTemplateViewModel</returns>
        public static IEnumerable<ViewTemplateViewModel> BuildViewTemplateViewModels(Document doc)
        {
            ParameterValueProvider parameterValueProvider = new ParameterValueProvider(new ElementId(BuiltInParameter.VIEWER_SHOW_PARAMETERS));
            FilterIntegerRule filterIntegerRule = new FilterIntegerRule(parameterValueProvider, new FilterNumericGreaterOrEqual(), 0);
            // The filter is inverted, so it keeps views that fail the rule above: the complement
            // of the first filter in BuildRevitViewViewModels.
            ElementParameterFilter filter = new ElementParameterFilter(filterIntegerRule, true);

            var revitViews = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views)
                .WherePasses(filter).ToElements().OfType<View>().OrderBy(x => x.Name);

            //Templates from normal objects
            foreach (var revitView in revitViews)
            {
                yield return new ViewTemplateViewModel(
                    revitView.Name,
                    revitView.Id.GetElementIdInteger(),
                    revitView.UniqueId,
                    revitView.ViewType.ToString(),
                    false);
            }

            // Schedule templates come after all other templates, each group sorted on its own, and
            // they are flagged true in the last argument.
            var revitScheduleViews = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Schedules)
                .WherePasses(filter).ToElements().OfType<ViewSchedule>().OrderBy(x => x.Name);


            foreach (ViewSchedule revitView in revitScheduleViews)
            {
                yield return new ViewTemplateViewModel(
                    revitView.Name,
                    revitView.Id.GetElementIdInteger(),
                   revitView.UniqueId,
                   revitView.ViewType.ToString(),
                    true);

            }
        }

        /// <summary>
        /// Build a collection of ElementViewModel instances from a Revit document for elements of a specified category
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <param name="builtInCategoryEnum">Built-in category identifier</param>
        /// <returns>Collection of ElementViewModel</returns>
        public static IEnumerable<ElementViewModel> BuildModelElementViewModels(Document doc, int builtInCategoryEnum)
        {
            BuiltInCategory builtInCategory = (BuiltInCategory)builtInCategoryEnum;

            IEnumerable<Element> elementsOfCategory;

            // Categories in ViewDependentTaggableCategories keep view-specific elements; all other
            // categories are limited to view-independent ones.
            if (ViewDependentTaggableCategories.Contains(builtInCategory))
            {
                FilteredElementCollector col = new FilteredElementCollector(doc);
                elementsOfCategory = col.OfCategoryId(builtInCategoryEnum.ToElementId()).WhereElementIsNotElementType().ToElements().Where(x => x.Id != ElementId.InvalidElementId);
            }
            else
            {
                FilteredElementCollector col = new FilteredElementCollector(doc);
                elementsOfCategory = col.OfCategoryId(builtInCategoryEnum.ToElementId()).WhereElementIsNotElementType().WhereElementIsViewIndependent().ToElements().Where(x => x.Id != ElementId.InvalidElementId);
            }

            foreach (var element in BuildModelElementViewModels(doc, elementsOfCategory))
            {
                yield return element;
            }
        }

        /// <summary>
        /// Build a collection of ElementViewModel instances from a collection of elements
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <param name="elementsOfCategory">Collection of elements</param>
        /// <returns>Collection of ElementViewModel</returns>
        private static IEnumerable<ElementViewModel> BuildModelElementViewModels(Document doc, IEnumerable<Element> elementsOfCategory)
        {
            foreach (Element element in elementsOfCategory)
            {
                // This repeats the collector's InvalidElementId filter, so the private overload
                // keeps the rule for any sequence it is given.
                if (element.Id == ElementId.InvalidElementId)
                    continue;

                ElementType type = doc.GetElement(element.GetTypeId()) as ElementType;
                // The parameter may be missing, and a null or blank value falls back to the
                // element id. Example: with no type and id 12345 the name is "<element name> -
                // 12345"; with a type it is "<family>: <type> - <symbol>".
                string eleType = element.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM)?.AsString();
                string eleName = string.IsNullOrWhiteSpace(eleType) ? element.Id.GetElementIdInteger().ToString() : eleType;

                string nameStr;

                if (type == null)
                {
                    nameStr = $"{element.Name} - {eleName}";
                }
                else
                {
                    nameStr = $"{type.FamilyName}: {type.Name} - {eleName}";
                }

                yield return
                  new ElementViewModel(
                      doc.Title,
                      element.Id.GetElementIdInteger(),
                      element.UniqueId,
                      nameStr,
                      false,
                      null
                      );
            }
        }

        /// <summary>
        /// Build a collection of ElementTypeViewModel instances using a collection of element types
        /// </summary>
        /// <param name="allTypes">Collection of element types</param>
        /// <returns>Collection of ElementTypeViewModel</returns>
        private static IEnumerable<ElementTypeViewModel> BuildModelElementTypeViewModels(IEnumerable<ElementType> allTypes)
        {
            foreach (ElementType type in allTypes)
            {
                yield return new ElementTypeViewModel(
                    type.FamilyName,
                    type.Name,
                    type.Id.GetElementIdInteger(),
                    type.UniqueId
                    );
            }
        }


        /// <summary>
        /// Build a collection of ViewportTypeViewModel instances from a Revit document
        /// </summary>
        /// <param name="doc">Current Revit document</param>
        /// <returns>Collection of ViewportTypeViewModel</returns>
        public static IEnumerable<ViewportTypeViewModel> BuildViewportTypeViewModels(Document doc)
        {
            //Get viewports
            var viewportTypesCollector = new FilteredElementCollector(doc).OfClass(typeof(ElementType)).OfCategory(BuiltInCategory.OST_Viewports);
            // OfClass(ElementType) combined with the category keeps viewport types, not placed
            // viewports.
            var viewportTypes = viewportTypesCollector.OfType<ElementType>().Where(x => x != null).ToList();

            foreach (var type in BuildViewportTypesViewModels(viewportTypes))
            {
                yield return type;
            }
        }

        /// <summary>
        /// Build a collection of ViewportTypeViewModel instances from a collection of element types
        /// </summary>
        /// <param name="viewportTypes">Collection of element types</param>
        /// <returns>Collection of ViewportTypeViewModel</returns>
        private static IEnumerable<ViewportTypeViewModel> BuildViewportTypesViewModels(IEnumerable<ElementType> viewportTypes)
        {
            foreach (var viewportType in viewportTypes)
            {
                yield
                    return new ViewportTypeViewModel(
                        viewportType.Id.GetElementIdInteger(),
                        viewportType.Name,
                        viewportType.UniqueId,
                        viewportType.FamilyName
                        );
            }
        }

        /// <summary>
        /// Build a collection of RevitViewModel instances for a specified Revit element type
        /// </summary>
        /// <typeparam name="T">ElementViewModel type</typeparam>
        /// <returns>Collection of RevitViewModel</returns>
        public static IEnumerable<T> BuildModelViewModels<T>() where T : ElementViewModel
        {
            // RevitState.Document is read when enumeration starts, not when the method is called,
            // so a sequence enumerated later uses whatever document is current at that point.
            var doc = RevitState.Document;
            IEnumerable<T> Elements = null;

            if (typeof(T) == typeof(ScopeBoxViewModel))
            {
                Elements = BuildScopeBoxViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(LevelViewModel))
            {
                Elements = BuildLevelViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(RoomViewModel))
            {
                Elements = BuildRoomViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(ViewTemplateViewModel))
            {
                Elements = BuildViewTemplateViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(ViewFamilyTypeViewModel))
            {
                Elements = BuildViewFamilyTypeViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(ViewportTypeViewModel))
            {
                Elements = BuildViewportTypeViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(RevitViewViewModel))
            {
                Elements = BuildRevitViewViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(RevitScheduleViewModel))
            {
                Elements = BuildRevitScheduleViewViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(RevitLegendViewModel))
            {
                Elements = BuildRevitLegendViewViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(SheetViewModel))
            {
                Elements = BuildSheetViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(TitleBlockTypeViewModel))
            {
                Elements = BuildTitleBlockViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(DimensionTypeViewModel))
            {
                Elements = BuildDimensionTypeViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(CategoryViewModel))
            {
                Elements = BuildCategoryViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(TagCategoryViewModel))
            {
                Elements = BuildTagCategoryViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(PhaseViewModel))
            {
                Elements = BuildPhaseViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(RevitModelViewModel))
            {
                Elements = BuildLinkedModelsViewModels(doc) as IEnumerable<T>;
            }
            else if (typeof(T) == typeof(AssemblyViewModel))
            {
                Elements = BuildAssemblyViewModels(doc) as IEnumerable<T>;
            }
            else
            {
                // Because this is an iterator, the exception for an unsupported T is thrown on the
                // first MoveNext, not when BuildModelViewModels is called. Types are matched by
                // exact equality, so a class derived from one of the listed view models also ends
                // up here.
                throw new GlyphException("ViewModel type does not exist");
            }

            foreach (var element in Elements)
            {
                yield return element;
            }
        }
    }
}
