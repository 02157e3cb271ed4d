/*
 * Turns the contents of a Revit document into view-model sequences for the UI. Each builder either
 * queries a Document with FilteredElementCollector, or takes elements already collected, and
 * yields one view model per element with its integer id, display name and UniqueId. Many builders
 * come in pairs: the Document overload runs the query and sorting, then hands the elements to the
 * sequence overload that does the mapping. BuildViewModels<T> and
 * BuildElementViewModelsFromCurrentDocument read RevitState.Document and route to a builder by
 * view-model type or by built-in category. Every method is an iterator, so nothing is queried
 * until enumeration starts, and each new enumeration queries again.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Common.Constants;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.Revit.Views;
using RalveZo.Revit.Annotations;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Extensions;

namespace RalveZo.Glyph.Revit.Convert.UI
{
    public static partial class RevitViewModelBuilder
    {

        #region" Public "

        #region" Build (Main) ViewModels "


        /// <summary>
        /// Yields one view model per assembly type, not per instance. Instances are sorted by name,
        /// and the first instance seen for each type id is kept. For example, if "A1" and "A2"
        /// share a type, only "A1" is yielded. The yielded id is the instance's id, not the type
        /// id.
        /// </summary>
        public static IEnumerable<AssemblyViewModel> BuildAssemblyViewModels(Document doc)
        {
            var assemblyInstances = doc.NewCollector().OfClass(typeof(AssemblyInstance)).ToElements().OfType<AssemblyInstance>().OrderBy(s => s.Name);
            List<int> typeIds = [];

            foreach (var a in assemblyInstances)
            {
                // The associated schedule categories are computed before the duplicate-type check,
                // so they are also looked up for instances that are then skipped.
                var schedules = GetCategoriesAssociatedWithTheAssembly(doc, a);
                var id = FamilyElementUtil.GetElementIdInteger(a.GetTypeId());
                // typeIds is a List, so each check is a linear scan over the types already kept.
                if (typeIds.Contains(id)) continue;
                typeIds.Add(id);
                yield return new(doc.Title, FamilyElementUtil.GetElementIdInteger(a.Id), a.Name, a.UniqueId, schedules);
            }

        }

        /// <summary>
        /// Yields only the sorted categories that pass one of the checks below, as (name, integer
        /// id) pairs. Every other category is skipped by the final continue.
        /// </summary>
        public static IEnumerable<CategoryViewModel> BuildCategoryViewModels(Document doc)
        {
            var categories = doc.Settings.Categories.OfType<Category>().OrderBy(r => r.Name).ToList();

            foreach (var cat in categories)
            {
                if (cat == null) continue;

                int id;
                // FirstOrDefault returns 0 when no entry in categoriesToCatch matches, so a listed
                // id passes here. So does any model category that can take subcategories.
                // Otherwise the id must equal the grids id, the title blocks id or the literal
                // -2000267.
                if (categoriesToCatch.FirstOrDefault(c => c == FamilyElementUtil.GetElementIdInteger(cat.Id)) != 0 ||
                    (cat.CategoryType.Equals(CategoryType.Model) &&
                     cat.CategoryType != CategoryType.AnalyticalModel &&
                     cat.CanAddSubcategory.Equals(true)))
                    id = FamilyElementUtil.GetElementIdInteger(cat.Id);
                else if (FamilyElementUtil.GetElementIdInteger(cat.Id).Equals((int)BuiltInCategory.OST_Grids))
                    id = FamilyElementUtil.GetElementIdInteger(cat.Id);
                else if (FamilyElementUtil.GetElementIdInteger(cat.Id).Equals((int)BuiltInCategory.OST_TitleBlocks))
                    id = FamilyElementUtil.GetElementIdInteger(cat.Id);
                else if (FamilyElementUtil.GetElementIdInteger(cat.Id) == -2000267)
                    id = -2000267;
                else continue;

                yield return new(cat.Name, id);
            }
        }

        /// <summary>
        /// Maps each dimension type to its family name, type name, integer id and UniqueId, with no
        /// filtering or sorting.
        /// </summary>
        public static IEnumerable<DimensionTypeViewModel> BuildDimensionTypeViewModels(IEnumerable<DimensionType> dimTypes)
        {
            foreach (var c in dimTypes)
            {
                yield return new(c.FamilyName, c.Name,
                                 FamilyElementUtil.GetElementIdInteger(c.Id), c.UniqueId);
            }
        }

        /// <summary>
        /// Reads RevitState.Document when enumeration starts, not when the method is called, and
        /// yields the element types of the given built-in category from that document.
        /// </summary>
        public static IEnumerable<ElementTypeViewModel> BuildElementTypeViewModelsFromCurrentDocument(int builtInCategoryEnum)
        {
            var doc = RevitState.Document;

            foreach (var e in BuildModelElementTypeViewModels(doc, builtInCategoryEnum))
            {
                yield return e;
            }
        }

        /// <summary>
        /// Chooses a builder by built-in category, falling back to a generic collector for model
        /// elements. The integer is cast straight to BuiltInCategory, so a value with no enum
        /// member reaches the fallback.
        /// </summary>
        public static IEnumerable<ElementViewModel> BuildElementViewModelsFromCurrentDocument(int builtInCategoryEnum)
        {
            var doc = RevitState.Document;
            var cat = (BuiltInCategory)builtInCategoryEnum;

            IEnumerable<ElementViewModel> viewModels;

            // The checks run in order, so a category listed here is never routed to the "Tags"
            // name test or the fallback below it.
            if (cat == BuiltInCategory.OST_VolumeOfInterest) viewModels = BuildScopeBoxViewModels(doc);
            else if (cat == BuiltInCategory.OST_Levels) viewModels = BuildLevelViewModels(doc);
            else if (cat == BuiltInCategory.OST_Rooms) viewModels = BuildRoomViewModels(doc);
            else if (cat == BuiltInCategory.OST_Views) viewModels = BuildRevitViewViewModels(doc);
            else if (cat == BuiltInCategory.OST_ScheduleGraphics) viewModels = BuildRevitScheduleViewViewModels(doc);
            else if (cat == BuiltInCategory.OST_Sheets) viewModels = BuildSheetViewModels(doc);
            else if (cat == BuiltInCategory.OST_TitleBlocks) viewModels = BuildTitleBlockViewModels(doc);
            else if (cat == BuiltInCategory.OST_Dimensions) viewModels = BuildDimensionTypeViewModels(doc);
            else if (cat.ToString().Contains("Tags")) viewModels = BuildTagCategoryViewModels(doc);
            else viewModels = BuildModelElementViewModels(doc, builtInCategoryEnum);

            foreach (var model in viewModels)
            {
                yield return model;
            }
        }

        /// <summary>
        /// Builds level view models; a level's name depends on where the level lives. A level in a
        /// linked document becomes "Name@DocTitle", for example "L1@Arch". A host level that
        /// monitors a level in a loaded link becomes "Name@copy@LinkTitle", for example
        /// "L1@copy@Arch". Any other level keeps its plain name.
        /// </summary>
        public static IEnumerable<LevelViewModel> BuildLevelViewModels(Document doc, IEnumerable<Level> levels)
        {
            foreach (var level in levels)
            {
                var levelName = level.Name;
                // Only the first monitored link element id is used; if it is not a
                // RevitLinkInstance or its link document is unloaded, the name stays plain.
                if (level.IsMonitoringLinkElement())
                {
                    var linkedIds = level.GetMonitoredLinkElementIds();
                    if (linkedIds != null && linkedIds.Any())
                    {
                        var firstId = linkedIds.FirstOrDefault();
                        var linkedInstance = doc.GetElement(firstId) as RevitLinkInstance;
                        if (linkedInstance != null)
                        {
                            var linkDoc = linkedInstance.GetLinkDocument();
                            if (linkDoc != null) levelName += "@copy@" + linkDoc.Title;
                        }
                    }
                }

                // When the document itself is linked, the "@copy@" name worked out above is not
                // used; the "@" suffix form is used instead.
                if (doc.IsLinked) yield return new(doc.Title, FamilyElementUtil.GetElementIdInteger(level.Id), level.Name + "@" + doc.Title, level.ProjectElevation, level.UniqueId);
                else yield return new(doc.Title, FamilyElementUtil.GetElementIdInteger(level.Id), levelName, level.ProjectElevation, level.UniqueId);
            }
        }

        /// <summary>
        /// Yields an entry for the host model, named doc.Title + ".rvt" with id 0 and an empty
        /// UniqueId, followed by one entry per loaded Revit link type.
        /// </summary>
        public static IEnumerable<RevitModelViewModel> BuildLinkedModelsViewModels(Document doc)
        {
            var collector = new FilteredElementCollector(doc);
            var pLinks =
                collector.OfCategory(BuiltInCategory.OST_RvtLinks)
                         .OfClass(typeof(RevitLinkType))
                         .ToElements();

            // With no link types, this host entry is the only item, because the loop below never
            // runs.
            if (!pLinks.Any()) yield return new(doc.Title + ".rvt", 0, doc.Title + ".rvt", "");

            // counter is raised by null entries and by the host entry itself. The host entry is
            // yielded only while counter is still 0, that is, before any null entry or any other
            // yield.
            var counter = 0;

            foreach (var typeLink in pLinks)
            {
                if (typeLink == null)
                {
                    counter += 1;
                    continue;
                }

                if (counter == 0)
                {
                    counter += 1;
                    yield return new(doc.Title + ".rvt", 0, doc.Title + ".rvt", "");
                }

                // Unloaded links, and elements that are not RevitLinkType, are skipped after the
                // host-entry check, so the host entry is still yielded ahead of them.
                if (!RevitLinkType.IsLoaded(doc, typeLink.Id) ||
                    typeLink as RevitLinkType == null) continue; //if the model isn't loaded skip it

                // Link instances are looked up by the link type's name, and only the first match
                // is used.
                var revitLinkInstances = LinkUtil.GetLinkInstancesFromString(doc, typeLink.Name);
                var linkInstance =
                    revitLinkInstances
                        .FirstOrDefault();

                counter += 1;
                // With an instance, the link document's rooms, levels and scope boxes are built
                // and attached as child lists. Without one, the type is yielded with no child
                // lists.
                if (linkInstance != null)
                {
                    var linkedRoomVmList = BuildRoomViewModels(linkInstance.GetLinkDocument()).Select(r => r as ElementViewModel).ToObservableCollection();
                    var linkedLevelVmList = BuildLevelViewModels(linkInstance.GetLinkDocument()).Select(l => l as ElementViewModel).ToObservableCollection();
                    var linkedScopeBoxVmList = BuildScopeBoxViewModels(linkInstance.GetLinkDocument()).Select(l => l as ElementViewModel).ToObservableCollection();
                    yield return new(typeLink.Name, FamilyElementUtil.GetElementIdInteger(typeLink.Id), typeLink.Name, typeLink.UniqueId, linkedLevelVmList, linkedScopeBoxVmList, linkedRoomVmList);
                    continue;
                }

                yield return new(typeLink.Name, FamilyElementUtil.GetElementIdInteger(typeLink.Id), typeLink.Name, typeLink.UniqueId);
            }
        }

        /// <summary>
        /// Collects the non-type elements of one category and maps them through the element-list
        /// overload below.
        /// </summary>
        public static IEnumerable<ElementViewModel> BuildModelElementViewModels(Document doc, int builtInCategoryEnum)
        {
            var cat = (BuiltInCategory)builtInCategoryEnum;
            IEnumerable<Element> elementsOfCategory;

            // Categories in ViewDependentTaggableCategories keep view-specific elements too, and
            // only elements with a Category are kept. Every other category is limited to
            // view-independent elements.
            if (ViewDependentTaggableCategories.Contains(cat))
            {
                var collectorOfElementsThatBelongToCategory = new FilteredElementCollector(doc).OfCategoryId(builtInCategoryEnum.ToElementId()).WhereElementIsNotElementType().ToElements();
                elementsOfCategory = collectorOfElementsThatBelongToCategory.Where(e => e.Category != null);
            }
            else
            {
                var collectorOfElementsThatBelongToCategory = new FilteredElementCollector(doc).OfCategoryId(builtInCategoryEnum.ToElementId()).WhereElementIsNotElementType().WhereElementIsViewIndependent().ToElements();
                elementsOfCategory = collectorOfElementsThatBelongToCategory.Where(e => e is not ElementType);
            }

            foreach (var e in BuildModelElementViewModels(doc, elementsOfCategory))
            {
                yield return e;
            }
        }

        /// <summary>
        /// Maps each phase to its integer id, name and UniqueId in input order.
        /// </summary>
        public static IEnumerable<PhaseViewModel> BuildPhaseViewModels(IEnumerable<Phase> phases)
        {
            foreach (var ph in phases)
            {
                yield return new(FamilyElementUtil.GetElementIdInteger(ph.Id), ph.Name, ph.UniqueId);
            }
        }

        /// <summary>
        /// Sorts the legends by title and maps each to title, integer id and UniqueId.
        /// </summary>
        public static IEnumerable<RevitLegendViewModel> BuildRevitLegendViewViewModels(IEnumerable<View> legends)
        {
            foreach (var legend in legends.OrderBy(r => r.Title).ToList())
            yield return new(legend.Title, FamilyElementUtil.GetElementIdInteger(legend.Id), legend.UniqueId);
        }

        public static IEnumerable<RevitScheduleViewModel> BuildRevitScheduleViewViewModels(IEnumerable<ViewSchedule> viewSchedules)
        {
            // Titleblock revision schedules are filtered out before sorting, and templates are
            // skipped inside the loop. Only the remaining schedules, ordered by title, are
            // yielded.
            viewSchedules = viewSchedules.Where(x => !x.IsTitleblockRevisionSchedule);

            var viewSchedulesInOrder = viewSchedules.OrderBy(s => s.Title);

            foreach (var viewSchedule in viewSchedulesInOrder)
            {
                if (viewSchedule.IsTemplate) continue;

                yield return new(viewSchedule.Title, FamilyElementUtil.GetElementIdInteger(viewSchedule.Id), viewSchedule.UniqueId);
            }
        }

        /// <summary>
        /// Queries views whose VIEWER_SHEET_NUMBER parameter passes an integer rule of ≥ 0.
        /// BuildViewTemplateViewModels uses the inverse of this same rule to pick templates.
        /// </summary>
        public static IEnumerable<RevitViewViewModel> BuildRevitViewViewModels(Document doc)
        {
            var param = new ParameterValueProvider(
                                                   new ElementId(
                                                       BuiltInParameter.
                                                               VIEWER_SHEET_NUMBER));
            var rule = new FilterIntegerRule(param, new FilterNumericGreaterOrEqual(), 0);
            var filterThatNumberIsGreatOrEqualToZero = new ElementParameterFilter(rule);
            // The second filter is inverted by its true argument. It drops views whose parameter
            // -1012106 contains the localized text from LanguageConverter.LegendString().
            var legendParam = new ParameterValueProvider(new ElementId((BuiltInParameter)(-1012106)));
            var legendRule = new FilterStringRule(legendParam, new FilterStringContains(), Model.LanguageConverter.LanguageConverter.LegendString());
            var filterThatIsNotLegend = new ElementParameterFilter(legendRule, true);
            var revitViews =
                doc.NewCollector().OfCategory(BuiltInCategory.OST_Views).WherePasses(filterThatNumberIsGreatOrEqualToZero).
                                   WherePasses(filterThatIsNotLegend).
                                   ToElements().
                                   OfType<View>().OrderBy(
                                                          r => r.Title);

            foreach (var view in BuildRevitViewViewModels(revitViews))
            {
                yield return view;
            }
        }

        /// <summary>
        /// Picks the view-model subtype by view kind. Legends become RevitLegendViewModel and
        /// templates become ViewTemplateViewModel; everything else becomes RevitViewViewModel. The
        /// legend test comes first, so a legend template still yields a legend model.
        /// </summary>
        public static IEnumerable<RevitViewViewModel> BuildRevitViewViewModels(IEnumerable<View> revitViews)
        {
            foreach (var view in revitViews)
            {
                var id = FamilyElementUtil.GetElementIdInteger(view.Id);
                var guid = view.UniqueId;

                if (view.ViewType == ViewType.Legend)
                {
                    yield return new RevitLegendViewModel(view.Title, id, guid);
                    continue;
                }

                // Templates are labelled by Name rather than Title and carry the ViewType
                // description; the false flag marks them as non-schedule templates.
                if (view.IsTemplate)
                {
                    yield return new ViewTemplateViewModel(view.Name, id, guid,
                                                           EnumUtil.GetDescription(view.ViewType), false);
                    continue;
                }

                yield return new RevitViewViewModel(view.Title, id, guid);
            }
        }

        /// <summary>
        /// The display name is "Number - Name", for example "101 - Office". Rooms in a linked
        /// document get "@" plus the document title, for example "101 - Office@Arch". The room
        /// number is also passed on separately.
        /// </summary>
        public static IEnumerable<RoomViewModel> BuildRoomViewModels(Document doc, IEnumerable<Room> rooms)
        {
            foreach (var e in rooms)
            {
                if (doc.IsLinked) yield return new(doc.Title, FamilyElementUtil.GetElementIdInteger(e.Id), e.Number + " - " + e.get_Parameter(BuiltInParameter.ROOM_NAME).AsString() + "@" + doc.Title, e.Number, e.UniqueId);
                else yield return
                    new(doc.Title, FamilyElementUtil.GetElementIdInteger(e.Id),
                        e.Number + " - " + e.get_Parameter(BuiltInParameter.ROOM_NAME).AsString(), e.Number, e.UniqueId);
            }
        }

        public static IEnumerable<ScopeBoxViewModel> BuildScopeBoxViewModels(Document doc, IEnumerable<Element> scopeBoxes)
        {
            foreach (var e in scopeBoxes)
            {
                if (doc.IsLinked) yield return new(doc.Title, FamilyElementUtil.GetElementIdInteger(e.Id), e.Name + "@" + doc.Title, e.UniqueId);
                else yield return new(doc.Title, FamilyElementUtil.GetElementIdInteger(e.Id), e.Name, e.UniqueId);
            }
        }

        /// <summary>
        /// Maps each sheet to its title, sheet number, integer id and UniqueId in input order.
        /// </summary>
        public static IEnumerable<SheetViewModel> BuildSheetViewModels(IEnumerable<ViewSheet> sheets)
        {
            foreach (var sheet in sheets)
            yield return new(sheet.Title, sheet.SheetNumber, FamilyElementUtil.GetElementIdInteger(sheet.Id), sheet.UniqueId);
        }

        /// <summary>
        /// Yields the tag categories accepted by TagCategory.Divides, except the one named
        /// "Hardware Tags", sorted by name.
        /// </summary>
        public static IEnumerable<TagCategoryViewModel> BuildTagCategoryViewModels(Document doc)
        {
            foreach (
                var c in
                doc.Settings.Categories.OfType<Category>().Where(
                                                                 r =>
                                                                 TagCategory.Divides(r) &&
                                                                 r.Name !=
                                                                 "Hardware Tags")
                   .OrderBy(
                            r =>
                            r.Name).ToList()
            )
            {
                var id = FamilyElementUtil.GetElementIdInteger(c.Id);

                // The tag category is mapped to the category it tags. Entries where TagUtil
                // returns INVALID are dropped.
                var cat = TagUtil.GetCategoryFromTagCategory(doc, (BuiltInCategory)id);
                if (cat == BuiltInCategory.INVALID) continue;

                // Each entry carries a child list of element types for the tag category's id. That
                // list is built from RevitState.Document, not from the doc parameter.
                yield return new(id, c.Name, (int)cat,
                                 new ObservableCollection<ElementViewModel>(BuildElementTypeViewModelsFromCurrentDocument(id)));
            }
        }

        /// <summary>
        /// Queries title block element types sorted by family name, then type name. Items where the
        /// factory returned null are dropped.
        /// </summary>
        public static IEnumerable<TitleBlockTypeViewModel> BuildTitleBlockViewModels(Document doc)
        {
            var titleBlockTypes = doc.NewCollector().OfCategory(BuiltInCategory.OST_TitleBlocks).WhereElementIsElementType().OfClass<ElementType>()
                                     .OrderBy(s => s.FamilyName).ThenBy(s => s.Name);

            foreach (var titleBlockType in BuildTitleBlockViewModels(titleBlockTypes).Where(s => s != null))
            {
                yield return titleBlockType;
            }
        }

        /// <summary>
        /// Items are passed through as CreateTitleBlockTypeViewModel returns them; this overload
        /// does not drop null results.
        /// </summary>
        public static IEnumerable<TitleBlockTypeViewModel> BuildTitleBlockViewModels(IEnumerable<ElementType> titleBlockTypes)
        {
            foreach (var titleBlockType in titleBlockTypes)
            {
                yield return TitleBlockTypeViewModel.CreateTitleBlockTypeViewModel(FamilyElementUtil.GetElementIdInteger(titleBlockType.Id), titleBlockType.FamilyName, titleBlockType.Name, titleBlockType.UniqueId);
            }
        }

        /// <summary>
        /// Sorts view family types by family name only. Each is labelled "FamilyName: TypeName",
        /// for example "Floor Plan: Level Plan", and carries its ViewFamily as text.
        /// </summary>
        public static IEnumerable<ViewFamilyTypeViewModel> BuildViewFamilyTypeViewModels(Document doc)
        {
            var viewFamilyTypes = doc.NewCollector().OfClass(typeof(ViewFamilyType)).ToElements().OfType<ViewFamilyType>().OrderBy(s => s.FamilyName).ToList();

            foreach (var viewFamilyType in viewFamilyTypes)
                yield return new(FamilyElementUtil.GetElementIdInteger(viewFamilyType.Id),
                                 string.Concat(viewFamilyType.FamilyName, ": ", viewFamilyType.Name),
                                 viewFamilyType.UniqueId,
                                 viewFamilyType.ViewFamily.ToString());
        }

        /// <summary>
        /// Same mapping and label format as the Document overload, but with no sorting.
        /// </summary>
        public static IEnumerable<ViewFamilyTypeViewModel> BuildViewFamilyTypeViewModels(IEnumerable<ViewFamilyType> viewFamilyTypes)
        {
            foreach (var viewFamilyType in viewFamilyTypes)
                yield return new(FamilyElementUtil.GetElementIdInteger(viewFamilyType.Id),
                                 string.Concat(viewFamilyType.FamilyName, ": ", viewFamilyType.Name),
                                 viewFamilyType.UniqueId,
                                 viewFamilyType.ViewFamily.ToString());
        }

        /// <summary>
        /// Picks a builder by exact type equality, so a T not listed here throws GlyphException. A
        /// subclass of a listed type also throws. Because this is an iterator, the exception only
        /// appears when enumeration starts.
        /// </summary>
        public static IEnumerable<T> BuildViewModels<T>() where T : ElementViewModel
        {
            var doc = RevitState.Document;

            IEnumerable<ElementViewModel> viewModels;

            if (typeof(T) == typeof(ScopeBoxViewModel)) viewModels = BuildScopeBoxViewModels(doc);
            else if (typeof(T) == typeof(LevelViewModel)) viewModels = BuildLevelViewModels(doc);
            else if (typeof(T) == typeof(RoomViewModel)) viewModels = BuildRoomViewModels(doc);
            else if (typeof(T) == typeof(ViewTemplateViewModel)) viewModels = BuildViewTemplateViewModels(doc);
            else if (typeof(T) == typeof(ViewFamilyTypeViewModel)) viewModels = BuildViewFamilyTypeViewModels(doc);
            else if (typeof(T) == typeof(ViewportTypeViewModel)) viewModels = BuildViewportTypeViewModels(doc);
            else if (typeof(T) == typeof(RevitViewViewModel)) viewModels = BuildRevitViewViewModels(doc);
            else if (typeof(T) == typeof(RevitScheduleViewModel)) viewModels = BuildRevitScheduleViewViewModels(doc);
            else if (typeof(T) == typeof(RevitLegendViewModel)) viewModels = BuildRevitLegendViewViewModels(doc);
            else if (typeof(T) == typeof(SheetViewModel)) viewModels = BuildSheetViewModels(doc);
            else if (typeof(T) == typeof(TitleBlockTypeViewModel)) viewModels = BuildTitleBlockViewModels(doc);
            else if (typeof(T) == typeof(DimensionTypeViewModel)) viewModels = BuildDimensionTypeViewModels(doc);
            else if (typeof(T) == typeof(CategoryViewModel)) viewModels = BuildCategoryViewModels(doc);
            else if (typeof(T) == typeof(TagCategoryViewModel)) viewModels = BuildTagCategoryViewModels(doc);
            else if (typeof(T) == typeof(PhaseViewModel)) viewModels = BuildPhaseViewModels(doc);
            else if (typeof(T) == typeof(RevitModelViewModel)) viewModels = BuildLinkedModelsViewModels(doc);
            else if (typeof(T) == typeof(AssemblyViewModel)) viewModels = BuildAssemblyViewModels(doc);
            else throw new Model.Exceptions.GlyphException("ViewModel type does not exist");

            // Each item is cast to T. A builder that yields a subtype passes, but a builder whose
            // items are not assignable to T would throw during enumeration.
            foreach (var viewModel in viewModels)
                yield return (T)viewModel;
        }

        #endregion

        #region" Build Sub-ViewModels "

        /// <summary>
        /// Finds viewport types by comparing the runtime class name of each ElementType with
        /// "ViewportType".
        /// </summary>
        public static IEnumerable<ViewportTypeViewModel> BuildViewportTypeViewModels(Document doc)
        {
            var viewportTypes = new FilteredElementCollector(doc).OfClass(typeof(ElementType)).OfType<ElementType>()
                                                                 .Where(r => r.GetType().Name == "ViewportType")
                                                                 .ToList();

            foreach (var viewportType in BuildViewportTypesViewModels(viewportTypes))
            {
                yield return viewportType;
            }
        }

        /// <summary>
        /// Maps each viewport type to id, name, UniqueId and family name, in input order.
        /// </summary>
        public static IEnumerable<ViewportTypeViewModel> BuildViewportTypesViewModels(IEnumerable<ElementType> viewportTypes)
        {
            foreach (var viewportType in viewportTypes)
            {
                yield return new(FamilyElementUtil.GetElementIdInteger(viewportType.Id),
                                 viewportType.Name,
                                 viewportType.UniqueId,
                                 viewportType.FamilyName);
            }
        }

        /// <summary>
        /// Gets the element types of one category from GetCategoryTypes and maps them through the
        /// overload below.
        /// </summary>
        public static IEnumerable<ElementTypeViewModel> BuildModelElementTypeViewModels(Document doc, int builtInCategoryEnum)
        {
            var elementTypesOfCategory = GetCategoryTypes(doc, builtInCategoryEnum);

            foreach (var e in BuildModelElementTypeViewModels(elementTypesOfCategory))
            {
                yield return e;
            }
        }

        /// <summary>
        /// Maps each element type to family name, type name, integer id and UniqueId.
        /// </summary>
        public static IEnumerable<ElementTypeViewModel> BuildModelElementTypeViewModels(IEnumerable<ElementType> allTypes)
        {
            foreach (var eType in allTypes)
            {
                yield return new(eType.FamilyName, eType.Name, FamilyElementUtil.GetElementIdInteger(eType.Id), eType.UniqueId);
            }
        }

        /// <summary>
        /// Builds display labels for model elements. The label is "Family: Type - Mark", or
        /// "ElementName - Mark" when the element has no ElementType. For example, "Basic Wall",
        /// "Generic" with an empty mark and id 4021 gives "Basic Wall: Generic - 4021".
        /// </summary>
        public static IEnumerable<ElementViewModel> BuildModelElementViewModels(Document doc, IEnumerable<Element> elementsOfCategory)
        {
            foreach (var e in elementsOfCategory)
            {
                // Elements with an invalid id are skipped before any parameter lookups.
                if (e.Id == ElementId.InvalidElementId) continue;

                var typeId = e.GetTypeId();
                var eType = doc.GetElement(typeId) as ElementType;
                var parameter = e.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
                var eMark = parameter?.AsString();
                // A missing, empty or whitespace-only Mark falls back to the element's integer id,
                // so every label still gets a suffix.
                var markStr = string.IsNullOrWhiteSpace(eMark) ? FamilyElementUtil.GetElementIdInteger(e.Id).ToString() : eMark;
                string catName;
                if (eType == null) catName = e.Name + " - " + markStr;
                else catName = eType.FamilyName + ": " + eType.Name + " - " + markStr;
                yield return new(doc.Title, FamilyElementUtil.GetElementIdInteger(e.Id), e.UniqueId, catName, false);
            }
        }

        /// <summary>
        /// Yields view templates, then schedule templates, each group sorted by title. The final
        /// flag is false for views and true for schedules.
        /// </summary>
        public static IEnumerable<ViewTemplateViewModel> BuildViewTemplateViewModels(Document doc)
        {
            var param = new ParameterValueProvider(new ElementId(BuiltInParameter.VIEWER_SHEET_NUMBER));
            var rule = new FilterIntegerRule(param, new FilterNumericGreaterOrEqual(), 0);
            // The true argument inverts the ≥ 0 VIEWER_SHEET_NUMBER rule. It keeps exactly the
            // views that the same rule in BuildRevitViewViewModels leaves out.
            var templateFilter = new ElementParameterFilter(rule, true);

            var views = doc.NewCollector().OfCategory(BuiltInCategory.OST_Views).WherePasses(templateFilter).ToElements().
                                           OfType<View>().OrderBy(
                                                                  s => s.Title);

            foreach (var view in views)
                yield return new(view.Name, FamilyElementUtil.GetElementIdInteger(view.Id), view.UniqueId,
                                 view.ViewType.ToString(), false);

            // The same inverted filter is reused on schedule graphics, so schedule templates come
            // after every view template.
            var scheds = doc.NewCollector().OfCategory(BuiltInCategory.OST_ScheduleGraphics).WherePasses(templateFilter).ToElements().
                                            OfType<ViewSchedule>().OrderBy(
                                                                           s => s.Title);

            foreach (var view in scheds)
                yield return new(view.Name, FamilyElementUtil.GetElementIdInteger(view.Id), view.UniqueId,
                                 view.ViewType.ToString(), true);
        }

        #endregion
        #endregion
    }
}
