/*
 * Builds the UI view models for a Revit document from its elements, types, categories, phases,
 * links and schedule filters. Public entry points read the active document from
 * RevitState.Document and route by view-model type or built-in category id to private overload
 * pairs. In each pair, one overload collects and orders elements with a FilteredElementCollector
 * and the other maps the given elements to view models. The state-change path groups added and
 * modified element ids by category and reuses the mapping overloads, so updates look the same as a
 * full build. Most builders are iterator methods, so collectors run only when the result is
 * enumerated.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Dimensions;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.LanguageConverter;
using RalveZo.Glyph.Model.Task;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.Revit.Views;
using RalveZo.Revit.Annotations;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Views;
using RalveZo.Revit.Collection;
using RalveZo.Common.Extensions;

#endregion

namespace RalveZo.Glyph.Revit.Convert.UI
{
	using ViewType = Autodesk.Revit.DB.ViewType;

	/// <summary>
	/// Stateless helpers; the only shared inputs are RevitState.Document and the two static
	/// category tables below.
	/// </summary>
	public static class RevitViewModelBuilder
	{
		#region Constants

		/// <summary>
		/// Category ids stored as ints so they can be compared directly with the ids from
		/// GetElementIdInteger. A category found here is always offered by BuildCategoryViewModels,
		/// even if it fails the model-category test.
		/// </summary>
		private static readonly int[] categoriesToCatch = new BuiltInCategory[]
		{
			BuiltInCategory.OST_Rooms,
			BuiltInCategory.OST_MEPSpaces,
			BuiltInCategory.OST_Levels,
			BuiltInCategory.OST_Sheets,
			BuiltInCategory.OST_TitleBlocks,
			BuiltInCategory.OST_Views,
			BuiltInCategory.OST_VolumeOfInterest,
			BuiltInCategory.OST_Grids
		}.Select(x => (int) x).ToArray();

		/// <summary>
		/// Categories whose instances BuildModelElementViewModels collects without the
		/// view-independent filter, so view-specific elements of these categories are kept. Some
		/// entries are raw negative values cast to BuiltInCategory.
		/// </summary>
		private static readonly BuiltInCategory[] ViewDependentTaggableCategories = new[]
		{
			BuiltInCategory.OST_Wire, (BuiltInCategory) (-2008037), BuiltInCategory.OST_DuctInsulations,
			(BuiltInCategory) (-2008063), BuiltInCategory.OST_PipeInsulations,
			(BuiltInCategory) (-2008070)
		};

		#endregion

		#region Methods

		/// <summary>
		/// Picks a builder by exact type match on T; a subclass of a listed view model matches none
		/// of the branches and reaches the exception. Because this is an iterator, the document is
		/// read, and the exception is thrown, only when enumeration starts, not when the method is
		/// called.
		/// </summary>
		public static IEnumerable<T> BuildViewModelsFromCurrentDocument<T>() where T : ElementViewModel
		{
			var doc = RevitState.Document;

			IEnumerable<T> vms;

			if (typeof(T) == typeof(ScopeBoxViewModel))
			{
				// The 'as' conversion relies on IEnumerable covariance: the builder's sequence is
				// already an IEnumerable<T> when T is its element type, so it is never null on
				// these branches.
				vms = BuildScopeBoxViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(LevelViewModel))
			{
				vms = BuildLevelViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(RoomViewModel))
			{
				vms = BuildRoomViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(ViewTemplateViewModel))
			{
				vms = BuildViewTemplateViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(ViewFamilyTypeViewModel))
			{
				vms = BuildViewFamilyTypeViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(ViewportTypeViewModel))
			{
				vms = BuildViewportTypeViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(RevitViewViewModel))
			{
				vms = BuildRevitViewViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(RevitScheduleViewModel))
			{
				vms = BuildRevitScheduleViewViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(RevitLegendViewModel))
			{
				vms = BuildRevitLegendViewViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(SheetViewModel))
			{
				vms = BuildSheetViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(TitleBlockTypeViewModel))
			{
				vms = BuildTitleBlockViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(DimensionTypeViewModel))
			{
				vms = BuildDimensionTypeViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(CategoryViewModel))
			{
				vms = BuildCategoryViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(TagCategoryViewModel))
			{
				vms = BuildTagCategoryViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(PhaseViewModel))
			{
				vms = BuildPhaseViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(RevitModelViewModel))
			{
				vms = BuildLinkedModelsViewModels(doc) as IEnumerable<T>;
			}
			else if (typeof(T) == typeof(AssemblyViewModel))
			{
				vms = BuildAssemblyViewModels(doc) as IEnumerable<T>;
			}
			else
			{
				// Thrown on the first MoveNext of the returned sequence, because the whole body
				// runs lazily.
				throw new GlyphException("ViewModel type does not exist");
			}

			// Re-yields each item so that the single lazy sequence covers every branch.
			foreach (var vm in vms) yield return (T) vm;
		}

		/// <summary>
		/// Returns one StateChangeByCategory per category touched by either id list. A category
		/// that has both added and modified elements gets a single entry that carries both lists.
		/// </summary>
		public static IEnumerable<StateChangeByCategory> BuildElementViewModelsForStateChange(
			IEnumerable<int> addedElementIds, IEnumerable<int> modifiedElementIds)
		{
			var doc = RevitState.Document;
			var allCategoryGroups = new Dictionary<int, StateChangeByCategory>();

			// The added ids are processed first, with mode 0. The modified ids then reuse the same
			// dictionary with mode 1, so an existing entry is found and only its ModifiedElements
			// is set.
			var newElementsByCategory = GroupElementsByCategory(doc, addedElementIds);
			allCategoryGroups = SortCategoriesAndAddToDictionary(newElementsByCategory, allCategoryGroups, 0);

			var modifiedElementsByCategory = GroupElementsByCategory(doc, modifiedElementIds);
			allCategoryGroups = SortCategoriesAndAddToDictionary(modifiedElementsByCategory, allCategoryGroups, 1);

			return allCategoryGroups.Values;
		}

		/// <summary>
		/// Looks up or creates the entry for each group key, then fills AddedElements when addMod
		/// is 0 or ModifiedElements when it is 1; any other addMod only creates empty entries.
		/// Mutates and returns the same dictionary it is given.
		/// </summary>
		private static Dictionary<int, StateChangeByCategory> SortCategoriesAndAddToDictionary(
			IEnumerable<IGrouping<int, Element>> elementsGroupedByCategory,
			Dictionary<int, StateChangeByCategory> categoryGroups, int addMod)
		{
			foreach (var g in elementsGroupedByCategory)
			{
				var key = g.Key;
				StateChangeByCategory scC;
				if (!categoryGroups.ContainsKey(key))
				{
					scC = new StateChangeByCategory(key);
					categoryGroups.Add(key, scC);
				}
				else
				{
					scC = categoryGroups[key];
				}

				if (addMod == 0)
				{
					// ToList forces the lazy builder to run now, while the grouped elements and
					// the document are current, and replaces any earlier list instead of appending
					// to it.
					scC.AddedElements = BuildElementViewModelsFromCurrentDocument(g).ToList();
				}
				else if (addMod == 1)
				{
					scC.ModifiedElements = BuildElementViewModelsFromCurrentDocument(g).ToList();
				}
			}

			return categoryGroups;
		}

		/// <summary>
		/// Maps one category group to view models. Because this is not an iterator, the chosen
		/// builder is returned as-is and runs lazily, but the .ToList at the caller enumerates it
		/// at once. The keys can also be the synthetic ones from GroupElementsByCategory, such as
		/// ViewportTypeEnum or a type-name hash.
		/// </summary>
		private static IEnumerable<ElementViewModel> BuildElementViewModelsFromCurrentDocument(
			IGrouping<int, Element> groupedElements)
		{
			var builtInEnum = (BuiltInCategory) groupedElements.Key;
			if (builtInEnum == BuiltInCategory.OST_VolumeOfInterest)
				return BuildScopeBoxViewModels(RevitState.Document, groupedElements);
			if (builtInEnum == BuiltInCategory.OST_Levels)
				return BuildLevelViewModels(RevitState.Document, groupedElements.OfType<Level>());
			if (builtInEnum == BuiltInCategory.OST_Rooms)
				return BuildRoomViewModels(RevitState.Document, groupedElements.OfType<Room>());
			if (builtInEnum == BuiltInCategory.OST_Views)
				return BuildRevitViewViewModels(groupedElements.OfType<View>());
			if (builtInEnum == BuiltInCategory.OST_Schedules)
				return BuildRevitScheduleViewViewModels(groupedElements.OfType<ViewSchedule>());
			if (builtInEnum == BuiltInCategory.OST_Sheets)
				return BuildSheetViewModels(groupedElements.OfType<ViewSheet>());
			// Title block groups hold both family symbols and placed instances; only the symbols,
			// which are the types, become view models.
			if (builtInEnum == BuiltInCategory.OST_TitleBlocks)
				return BuildTitleBlockViewModels(groupedElements.Where(e => e is FamilySymbol).OfType<ElementType>());
			if (builtInEnum == BuiltInCategory.OST_Dimensions)
				return BuildDimensionTypeViewModels(groupedElements.Where(d => d is DimensionType).OfType<DimensionType>());
			// ViewFamilyTypeEnum and ViewportTypeEnum are compared as raw ints, because these keys
			// need not be built-in category values.
			if (groupedElements.Key == EnumToIntConverter.ViewFamilyTypeEnum)
				return BuildViewFamilyTypeViewModels(groupedElements.OfType<ViewFamilyType>());

			if (groupedElements.Key == EnumToIntConverter.ViewportTypeEnum)
				return BuildViewportTypesViewModels(groupedElements.OfType<ElementType>());

			// Any other category becomes plain element view models. The document is taken from the
			// first element, and a GroupBy group always has at least one.
			return BuildModelElementViewModels(groupedElements.FirstOrDefault()?.Document, groupedElements);
		}

		/// <summary>
		/// Lists document categories by name, keeping those in categoriesToCatch, model categories
		/// that allow subcategories, and the Assemblies category. The yielded id is the category's
		/// own element id. For example, OST_Rooms is yielded from the first test, while an
		/// annotation category that is not in the table falls through to continue.
		/// </summary>
		public static IEnumerable<CategoryViewModel> BuildCategoryViewModels(Document doc)
		{
			var categories = doc.Settings.Categories.OfType<Category>().OrderBy(c => c.Name).ToList();

			foreach (var cat in categories)
			{
				if (cat == null) continue;

				int id;
				// FirstOrDefault returns 0 when there is no match, so a non-zero result means the
				// category id is in categoriesToCatch; built-in category ids are negative, so 0
				// never collides with a real id.
				if (categoriesToCatch.FirstOrDefault(n => n.Equals(cat.Id.GetElementIdInteger())) != 0
				    || (cat.CategoryType.Equals(CategoryType.Model) && cat.CategoryType != CategoryType.AnalyticalModel &&
				        cat.CanAddSubcategory.Equals(true)))
				{
					id = cat.Id.GetElementIdInteger();
				}
				else if (cat.Id.GetElementIdInteger().Equals((int) BuiltInCategory.OST_Grids))
				{
					id = cat.Id.GetElementIdInteger();
				}
				else if (cat.Id.GetElementIdInteger().Equals((int) BuiltInCategory.OST_TitleBlocks))
				{
					id = cat.Id.GetElementIdInteger();
				}
				else if (cat.Id.GetElementIdInteger() == (int) BuiltInCategory.OST_Assemblies)
				{
					id = (int) BuiltInCategory.OST_Assemblies;
				}
				else
				{
					continue;
				}

				yield return new CategoryViewModel(cat.Name, id);
			}
		}

		/// <summary>
		/// Starts from a fixed list of ten category ids and appends the category of every
		/// category-changeable selection list found in Category tasks, both inside bundles and at
		/// the list's top level. Contains guards keep each id once. A null list returns just the
		/// fixed ten.
		/// </summary>
		public static List<int> GetCustomCategoriesForParameterBuilder(GlyphItemList list)
		{
			var customCategories = new List<int>
			{
				(int) BuiltInCategory.OST_Levels,
				EnumToIntConverter.ScopeBoxCategoryEnum,
				EnumToIntConverter.RoomCategoryEnum,
				EnumToIntConverter.SheetCategoryEnum,
				(int) BuiltInCategory.OST_Walls,
				(int) BuiltInCategory.OST_Windows,
				(int) BuiltInCategory.OST_Doors,
				EnumToIntConverter.CaseworkCategoryEnum,
				EnumToIntConverter.ViewCategoryEnum,
				(int) BuiltInCategory.OST_Assemblies
			};

			if (list != null)
			{
				foreach (var bundle in list.Bundles)
				foreach (var task in bundle.Tasks)
				{
					// Null tasks, tasks that are not about a category, and tasks without selection
					// lists are skipped before any selection list is read.
					if (task == null || task.ProjectElement != TaskObject.Category ||
					    task.ElementSelectionLists == null)
						continue;

					foreach (var splRound1 in task.ElementSelectionLists)
						if (splRound1.AllowCategoryChange && !customCategories.Contains(splRound1.CategoryId))
							customCategories.Add(splRound1.CategoryId);

					//Have to take into consideration tasks with grouped element selection lists
					if (task.Action == ItemAction.Dimension && task.GroupedElementSelectionLists.Any())
						foreach (var gsl in task.GroupedElementSelectionLists)
						foreach (var splRound2 in gsl.ElementSelectionListInsideGroup)
							if (splRound2.AllowCategoryChange && !customCategories.Contains(splRound2.CategoryId))
								customCategories.Add(splRound2.CategoryId);
				}

				// The same scan over tasks held directly on the list rather than in a bundle.
				foreach (var task in list.Tasks)
				{
					if (task == null || task.ProjectElement != TaskObject.Category || task.ElementSelectionLists == null)
						continue;

					foreach (var splRound3 in task.ElementSelectionLists)
						if (splRound3.AllowCategoryChange && !customCategories.Contains(splRound3.CategoryId))
							customCategories.Add(splRound3.CategoryId);

					//Have to take into consideration tasks with grouped element selection lists
					if (task.Action == ItemAction.Dimension && task.GroupedElementSelectionLists.Any())
						foreach (var gsl in task.GroupedElementSelectionLists)
						foreach (var splRound4 in gsl.ElementSelectionListInsideGroup)
							if (splRound4.AllowCategoryChange && !customCategories.Contains(splRound4.CategoryId))
								customCategories.Add(splRound4.CategoryId);
				}
			}

			// Writes the final count to the console before returning.
			Console.WriteLine($"customCategories {customCategories.Count()}");
			return customCategories;
		}

		/// <summary>
		/// Builds the result eagerly: one entry per input id in the same order, with the parameters
		/// sorted by name. Duplicate ids produce duplicate entries.
		/// </summary>
		public static IEnumerable<(int catId, List<ParameterViewModel> parameters)> BuildCategoryParameters(
			List<int> customCategories)
		{
			var catIdAndParams = new List<(int catId, List<ParameterViewModel> parameters)>();
			foreach (var cat in customCategories)
				catIdAndParams.Add((cat,
					ParameterViewModelBuilder.GetParameterViewModelsForCategory(cat, false)
						.OrderBy(x => x.ParameterName)
						.ToList()));

			return catIdAndParams;
		}

		/// <summary>
		/// Yields a model entry for the host document with id 0, followed by one entry per loaded
		/// link type. A link that has at least one instance also carries the rooms, levels and
		/// scope boxes of its link document. With no link types at all, only the host entry is
		/// produced.
		/// </summary>
		public static IEnumerable<RevitModelViewModel> BuildLinkedModelsViewModels(Document doc)
		{
			var collector = new FilteredElementCollector(doc);
			var elems = collector.OfCategory(BuiltInCategory.OST_RvtLinks).OfClass(typeof(RevitLinkType)).ToElements();

			//Add the main model
			if (!elems.Any())
				yield return new RevitModelViewModel(doc.Title + ".rvt", 0, doc.Title + ".rvt", string.Empty, null, null, null);

			// The index only tracks whether the host entry has been emitted; it is incremented on
			// every path, so it is 0 only on the first element.
			var index = 0;
			foreach (var revitDocElement in elems)
			{
				if (revitDocElement == null)
				{
					index++;
					continue;
				}

				// The host entry is yielded here only while the index is still 0, which is the
				// case for the first collected element when that element is non-null.
				if (index == 0)
				{
					index++;
					yield return new RevitModelViewModel(doc.Title + ".rvt", 0, doc.Title + ".rvt", string.Empty, null, null, null);
				}

				var linkType = revitDocElement as RevitLinkType;
				// Unloaded link types, and elements that are not RevitLinkType, produce no entry.
				if (!RevitLinkType.IsLoaded(doc, revitDocElement.Id) || linkType == null)
				{
					index++;
					continue;
				}

				// Only the first instance of the link is used to reach the link document; the
				// other instances add nothing.
				var linkInstances = LinkUtil.GetLinkInstancesFromString(doc, linkType.Name);
				var firstLink = linkInstances.FirstOrDefault();
				index++;

				if (firstLink != null)
				{
					// The link document reports IsLinked, so these builders suffix each name with
					// "@" and the link title, e.g. "Level 1@Tower".
					var rooms = BuildRoomViewModels(firstLink.GetLinkDocument()).Select(x => (ElementViewModel) x)
						.ToObservableCollection();

					var levels = BuildLevelViewModels(firstLink.GetLinkDocument()).Select(x => (ElementViewModel) x)
						.ToObservableCollection();

					var scopeBoxes = BuildScopeBoxViewModels(firstLink.GetLinkDocument())
						.Select(x => (ElementViewModel) x).ToObservableCollection();

					yield return new RevitModelViewModel(linkType.Name, revitDocElement.Id.GetElementIdInteger(),
						linkType.Name, revitDocElement.UniqueId, levels, scopeBoxes, rooms);
				}
				else
				{
					yield return new RevitModelViewModel(linkType.Name, revitDocElement.Id.GetElementIdInteger(),
						linkType.Name, revitDocElement.UniqueId, null, null, null);
				}
			}
		}

		/// <summary>
		/// Category-id version of the type-based dispatcher. Ids without a dedicated builder fall
		/// to BuildModelElementViewModels, apart from any category whose enum name contains "Tags".
		/// An int that is not a defined enum value prints as a number and so never matches "Tags".
		/// </summary>
		public static IEnumerable<ElementViewModel> BuildElementViewModelsFromCurrentDocument(int builtInCategoryEnum)
		{
			var doc = RevitState.Document;

			var builtInEnum = (BuiltInCategory) builtInCategoryEnum;


			IEnumerable<ElementViewModel> elViewModels;
			if (builtInEnum == BuiltInCategory.OST_VolumeOfInterest)
				elViewModels = BuildScopeBoxViewModels(doc);
			else if (builtInEnum == BuiltInCategory.OST_Levels)
				elViewModels = BuildLevelViewModels(doc);
			else if (builtInEnum == BuiltInCategory.OST_Rooms)
				elViewModels = BuildRoomViewModels(doc);
			else if (builtInEnum == BuiltInCategory.OST_Views)
				elViewModels = BuildRevitViewViewModels(doc);
			else if (builtInEnum == BuiltInCategory.OST_Schedules)
				elViewModels = BuildRevitScheduleViewViewModels(doc);
			else if (builtInEnum == BuiltInCategory.OST_Sheets)
				elViewModels = BuildSheetViewModels(doc);
			else if (builtInEnum == BuiltInCategory.OST_TitleBlocks)
				elViewModels = BuildTitleBlockViewModels(doc);
			else if (builtInEnum == BuiltInCategory.OST_Dimensions)
				elViewModels = BuildDimensionTypeViewModels(doc);
			else if (builtInEnum.ToString().Contains("Tags"))
				elViewModels = BuildTagCategoryViewModels(doc);
			else
				elViewModels = BuildModelElementViewModels(doc, builtInCategoryEnum);

			foreach (var vm in elViewModels) yield return vm;
		}

		/// <summary>
		/// Returns the element types of a category from the active document, read when enumeration
		/// starts; see GetCategoryTypes for which types qualify.
		/// </summary>
		public static IEnumerable<ElementTypeViewModel> BuildElementTypeViewModelsFromCurrentDocument(
			int builtInCategoryEnum)
		{
			var doc = RevitState.Document;

			var elViewModels = BuildModelElementTypeViewModels(doc, builtInCategoryEnum);
			foreach (var vm in elViewModels) yield return vm;
		}

		private static IEnumerable<ScopeBoxViewModel> BuildScopeBoxViewModels(Document doc)
		{
			var scopeBoxes = doc.NewCollector()
				.OfCategory(BuiltInCategory.OST_VolumeOfInterest)
				.WhereElementIsNotElementType()
				.OrderBy(e => e.Name)
				.ToList();

			return BuildScopeBoxViewModels(doc, scopeBoxes);
		}

		/// <summary>
		/// Host-document scope boxes keep their plain name, and those from a linked document get
		/// "@" plus the document title, so identically named boxes from different models stay
		/// distinct.
		/// </summary>
		private static IEnumerable<ScopeBoxViewModel> BuildScopeBoxViewModels(Document doc,
			IEnumerable<Element> scopeBoxes)
		{
			foreach (var scopeBox in scopeBoxes)
				if (doc.IsLinked)
					yield return new ScopeBoxViewModel(doc.Title, scopeBox.Id.GetElementIdInteger(),
						scopeBox.Name + "@" + doc.Title, scopeBox.UniqueId);
				else
					yield return new ScopeBoxViewModel(doc.Title, scopeBox.Id.GetElementIdInteger(), scopeBox.Name,
						scopeBox.UniqueId);
		}

		/// <summary>
		/// Collects rooms whose ROOM_AREA is greater than zero, within a 0.001 tolerance, so rooms
		/// with no computed area are left out. They are ordered by Number as a string, so "10"
		/// sorts before "2".
		/// </summary>
		private static IEnumerable<RoomViewModel> BuildRoomViewModels(Document doc)
		{
			var RoomPhaseFilter = new ParameterValueProvider(new ElementId(BuiltInParameter.ROOM_AREA)) as FilterableValueProvider;
			var roomPhaseRule = new FilterDoubleRule(RoomPhaseFilter, new FilterNumericGreater(), 0, 0.001);
			var parameterFilter = new ElementParameterFilter(roomPhaseRule);
			// RoomFilter narrows the collector to room elements before the area rule is applied.
			RoomFilter roomFilter = new RoomFilter() as RoomFilter;
			var roomsVm = doc.NewCollector()
				.WherePasses(roomFilter).WherePasses(parameterFilter).ToElements()
				.OfType<Room>()
				.OrderBy(r => r.Number);

			return BuildRoomViewModels(doc, roomsVm);
		}

		/// <summary>
		/// Display name is "Number - Name", e.g. "101 - Lobby", with "@" plus the title appended
		/// for linked documents. The Number is also passed separately.
		/// </summary>
		private static IEnumerable<RoomViewModel> BuildRoomViewModels(Document doc, IEnumerable<Room> rooms)
		{
			foreach (var room in rooms)
				if (doc.IsLinked)
					yield return new RoomViewModel(doc.Title, room.Id.GetElementIdInteger(),
						$"{room.Number} - {room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString()}@{doc.Title}", room.Number, room.UniqueId);
				else
					yield return new RoomViewModel(doc.Title, room.Id.GetElementIdInteger(),
						room.Number + " - " + room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString(), room.Number, room.UniqueId);
		}

		/// <summary>
		/// Yields one view model per assembly type. Assemblies are visited in name order, so the
		/// first instance of each type in that order represents it, and later instances are skipped
		/// by the typeId check.
		/// </summary>
		private static IEnumerable<AssemblyViewModel> BuildAssemblyViewModels(Document doc)
		{
			var assemblies = doc.NewCollector()
				.OfClass(typeof(AssemblyInstance))
				.ToElements()
				.OfType<AssemblyInstance>()
				.OrderBy(a => a.Name);

			var assemblyTypesIds = new List<int>();

			foreach (var assembly in assemblies)
			{
				//Get Associated Categories to enable the user to know where the assembly can be used
				var associatedCategories = GetCategoriesAssociatedWithTheAssembly(doc, assembly);

				var typeId = assembly.GetTypeId().GetElementIdInteger();
				if (assemblyTypesIds.Contains(typeId)) continue;
				assemblyTypesIds.Add(typeId);

				yield return new AssemblyViewModel(doc.Title, assembly.Id.GetElementIdInteger(), assembly.Name,
					assembly.UniqueId, associatedCategories);
			}
		}

		/// <summary>
		/// Returns the distinct category ids of the assembly's members, in first-seen order.
		/// Members with an invalid id or no category are skipped, and a null assembly yields an
		/// empty list.
		/// </summary>
		private static List<int> GetCategoriesAssociatedWithTheAssembly(Document doc, AssemblyInstance assembly)
		{
			if (assembly == null) return new List<int>();

			var catIds = new List<int>();
			foreach (var elId in assembly.GetMemberIds())
			{
				if (elId == ElementId.InvalidElementId) continue;

				var element = doc.GetElement(elId);
				if (element.Category == null) continue;
				var catId = element.Category.Id.GetElementIdInteger();
				if (!catIds.Contains(catId)) catIds.Add(catId);
			}

			return catIds;
		}

		/// <summary>
		/// Levels are ordered by name and copied into a list before mapping, so the collector is
		/// run once.
		/// </summary>
		private static IEnumerable<LevelViewModel> BuildLevelViewModels(Document doc)
		{
			var levels = doc.NewCollector()
				.OfCategory(BuiltInCategory.OST_Levels)
				.WhereElementIsNotElementType()
				.OfType<Level>()
				.OrderBy(l => l.Name);

			var levelList = new List<Level>();
			foreach (var lev in levels) levelList.Add(lev);
			return BuildLevelViewModels(doc, levelList);
		}

		private static IEnumerable<LevelViewModel> BuildLevelViewModels(Document doc, IEnumerable<Level> levels)
		{
			foreach (var level in levels)
			{
				var tempName = level.Name;

				// Does this level monitor for a link model
				if (level.IsMonitoringLinkElement())
				{
					var linkedElementIds = level.GetMonitoredLinkElementIds();
					if (linkedElementIds != null && linkedElementIds.Any())
					{
						// The monitored ids are resolved in this document, and only the first id
						// is used; anything that is not a RevitLinkInstance leaves the name
						// unchanged.
						var linkInstance =
							doc.GetElement(linkedElementIds.FirstOrDefault()) as RevitLinkInstance;
						if (linkInstance != null)
						{
							var linkDoc = linkInstance.GetLinkDocument();
							if (linkDoc != null) tempName += "@copy@" + linkDoc.Title;
						}
					}
				}

				if (doc.IsLinked)
					yield return new LevelViewModel(doc.Title, level.Id.GetElementIdInteger(),
						level.Name + "@" + doc.Title,
						level.ProjectElevation, level.UniqueId);
				else
					yield return new LevelViewModel(doc.Title, level.Id.GetElementIdInteger(), tempName,
						level.ProjectElevation, level.UniqueId);
			}
		}

		/// <summary>
		/// Keeps only linear and diameter dimension types, ordered by family name and then type
		/// name, and drops any type whose Name equals its FamilyName.
		/// </summary>
		private static IEnumerable<DimensionTypeViewModel> BuildDimensionTypeViewModels(Document doc)
		{
			var adjustedTypes = DimensionUtil.GetAllDimensionTypes(doc)
				.Where(t => t.StyleType == DimensionStyleType.Linear || t.StyleType == DimensionStyleType.Diameter)
				.OrderBy(t => t.FamilyName)
				.ThenBy(t => t.Name);

			var removedNullTypes = new List<DimensionType>();
			foreach (var type in adjustedTypes)
			{
				if (!type.FamilyName.Equals(type.Name))
				{
					removedNullTypes.Add(type);
				}
			}

			return BuildDimensionTypeViewModels(removedNullTypes);
		}


		private static IEnumerable<DimensionTypeViewModel> BuildDimensionTypeViewModels(
			IEnumerable<DimensionType> dimTypes)
		{
			foreach (var type in dimTypes)
				yield return new DimensionTypeViewModel(type.FamilyName, type.Name, type.Id.GetElementIdInteger(),
					type.UniqueId);
		}

		/// <summary>
		/// Uses the same "&gt;= 0 on VIEW_TEMPLATE_FOR_SCHEDULE" rule as BuildRevitViewViewModels,
		/// but inverted, so it keeps the views that the view list excludes. Views come first with
		/// the schedule flag false, then schedules with the flag true, each group ordered by title.
		/// </summary>
		private static IEnumerable<ViewTemplateViewModel> BuildViewTemplateViewModels(Document doc)
		{
			var provider = new ParameterValueProvider(new ElementId(BuiltInParameter.VIEW_TEMPLATE_FOR_SCHEDULE));
			var greaterThan = new FilterIntegerRule(provider, new FilterNumericGreaterOrEqual(), 0);
			ElementFilter viewTemplateFilter = new ElementParameterFilter(greaterThan, true);


			var views = doc.NewCollector()
				.OfCategory(BuiltInCategory.OST_Views)
				.WherePasses(viewTemplateFilter)
				.ToElements()
				.OfType<View>()
				.OrderBy(x => x.Title);

			foreach (var view in views)
				yield return new ViewTemplateViewModel(view.Name, view.Id.GetElementIdInteger(), view.UniqueId,
					view.ViewType.ToString(), false);

			var schedules = doc.NewCollector()
				.OfCategory(BuiltInCategory.OST_Schedules)
				.WherePasses(viewTemplateFilter)
				.ToElements()
				.OfType<ViewSchedule>()
				.OrderBy(x => x.Title);

			foreach (var schedule in schedules)
				yield return new ViewTemplateViewModel(schedule.Name, schedule.Id.GetElementIdInteger(), schedule.UniqueId,
					schedule.ViewType.ToString(), true);
		}

		/// <summary>
		/// Orders only by family name, so the order of types within one family comes from the
		/// collector. Each display name is "Family: Type".
		/// </summary>
		private static IEnumerable<ViewFamilyTypeViewModel> BuildViewFamilyTypeViewModels(Document doc)
		{
			var viewFamilyTypes = doc.NewCollector()
				.OfClass(typeof(ViewFamilyType))
				.ToElements()
				.OfType<ViewFamilyType>()
				.OrderBy(v => v.FamilyName)
				.ToList();

			foreach (var vFamType in viewFamilyTypes)
				yield return new ViewFamilyTypeViewModel(vFamType.Id.GetElementIdInteger(),
					vFamType.FamilyName + ": " + vFamType.Name, vFamType.UniqueId, vFamType.ViewFamily.ToString());
		}

		/// <summary>
		/// Viewport types are recognised by comparing FamilyName with a localized string, so the
		/// match depends on the Revit language that LanguageConverter resolves.
		/// </summary>
		private static IEnumerable<ViewportTypeViewModel> BuildViewportTypeViewModels(Document doc)
		{
			var viewporttypes = new FilteredElementCollector(doc)
				.OfClass(typeof(ElementType))
				.OfType<ElementType>()
				.Where(q => q.FamilyName == LanguageConverter.ViewportString())
				.ToList();

			foreach (var vpType in BuildViewportTypesViewModels(viewporttypes))
				yield return vpType;
		}

		private static IEnumerable<ViewportTypeViewModel> BuildViewportTypesViewModels(IEnumerable<ElementType> viewportTypes)
		{
			foreach (var type in viewportTypes)
				yield return new ViewportTypeViewModel(type.Id.GetElementIdInteger(), type.Name, type.UniqueId,
					type.FamilyName);
		}

		/// <summary>
		/// Keeps views that pass the "&gt;= 0" rule on VIEW_TEMPLATE_FOR_SCHEDULE and whose
		/// VIEW_TYPE does not contain the localized legend text, then orders them by title.
		/// </summary>
		private static IEnumerable<RevitViewViewModel> BuildRevitViewViewModels(Document doc)
		{
			var provider = new ParameterValueProvider(new ElementId(BuiltInParameter.VIEW_TEMPLATE_FOR_SCHEDULE));
			var greaterThan = new FilterIntegerRule(provider, new FilterNumericGreaterOrEqual(), 0);
			ElementFilter viewTemplateFilter = new ElementParameterFilter(greaterThan);

			var provider2 = new ParameterValueProvider(new ElementId(BuiltInParameter.VIEW_TYPE));
			var legendCheck = new FilterStringRule(provider2, new FilterStringContains(), LanguageConverter.LegendString());
			ElementFilter isLegendFilter = new ElementParameterFilter(legendCheck, true);

			var revitViews = doc.NewCollector()
				.OfCategory(BuiltInCategory.OST_Views)
				.WherePasses(viewTemplateFilter)
				.WherePasses(isLegendFilter)
				.ToElements().OfType<View>()
				.OrderBy(v => v.Title);

			foreach (var viewVm in BuildRevitViewViewModels(revitViews))
				yield return viewVm;
		}

		/// <summary>
		/// Classifies each view: legends become legend view models, templates become template view
		/// models with a described view type, and all other views become plain view models. Legend
		/// and template entries can still appear in this sequence when the views come from the
		/// grouped state-change path.
		/// </summary>
		private static IEnumerable<RevitViewViewModel> BuildRevitViewViewModels(IEnumerable<View> revitViews)
		{
			foreach (var revitView in revitViews)
			{
				var id = revitView.Id.GetElementIdInteger();
				var uid = revitView.UniqueId;

				//Check for legends
				if (revitView.ViewType == ViewType.Legend)
					yield return new RevitLegendViewModel(revitView.Title, id, uid);

				//Check for viewtemplates
				else if (revitView.IsTemplate)
					yield return new ViewTemplateViewModel(revitView.Name, id, uid, EnumUtil.GetDescription(revitView.ViewType),
						false);

				//Everything else is a revit view
				else
					yield return new RevitViewViewModel(revitView.Title, id, uid);
			}
		}

		private static IEnumerable<ViewFamilyTypeViewModel> BuildViewFamilyTypeViewModels(
			IEnumerable<ViewFamilyType> viewFamilyTypes)
		{
			foreach (var vFamType in viewFamilyTypes)
				yield return new ViewFamilyTypeViewModel(vFamType.Id.GetElementIdInteger(),
					vFamType.FamilyName + ": " + vFamType.Name, vFamType.UniqueId, vFamType.ViewFamily.ToString());
		}

		private static IEnumerable<RevitScheduleViewModel> BuildRevitScheduleViewViewModels(Document doc)
		{
			var views = doc.NewCollector()
				.OfClass<ViewSchedule>()
				.OrderBy(vs => vs.Name);

			return BuildRevitScheduleViewViewModels(views);
		}

		/// <summary>
		/// Drops title block revision schedules and schedule templates, then re-sorts by Title,
		/// which replaces the by-name order set by the document overload.
		/// </summary>
		private static IEnumerable<RevitScheduleViewModel> BuildRevitScheduleViewViewModels(
			IEnumerable<ViewSchedule> viewSchedules)
		{
			viewSchedules = viewSchedules.Where(s => !s.IsTitleblockRevisionSchedule);

			foreach (var revitView in viewSchedules.OrderBy(x => x.Title))
				if (!revitView.IsTemplate)
					yield return new RevitScheduleViewModel(revitView.Title, revitView.Id.GetElementIdInteger(),
						revitView.UniqueId);
		}

		/// <summary>
		/// Matches VIEW_FAMILY exactly against the localized legend string plus "s". For example, a
		/// LegendString of "Legend" requires the value "Legends".
		/// </summary>
		private static IEnumerable<RevitLegendViewModel> BuildRevitLegendViewViewModels(Document doc)
		{
			var param = new ParameterValueProvider(new ElementId(BuiltInParameter.VIEW_FAMILY));
			var rule = new FilterStringRule(param, new FilterStringEquals(), $"{LanguageConverter.LegendString()}s");
			ElementFilter legendsFilter = new ElementParameterFilter(rule);

			var legends = new FilteredElementCollector(doc)
				.OfClass(typeof(View))
				.WherePasses(legendsFilter)
				.OfType<View>()
				.OrderBy(v => v.Name)
				.ToList();

			return BuildRevitLegendViewViewModels(legends);
		}

		private static IEnumerable<RevitLegendViewModel> BuildRevitLegendViewViewModels(IEnumerable<View> legends)
		{
			// Re-sorts by Title, so callers get title order whatever order they passed in.
			foreach (var view in legends.OrderBy(x => x.Title))
			{
				var vM = new RevitLegendViewModel(view.Title, view.Id.GetElementIdInteger(), view.UniqueId);

				yield return vM;
			}
		}

		/// <summary>
		/// Collects title block types ordered by family and then type name.
		/// CreateTitleBlockTypeViewModel may return null, and those results are removed here.
		/// </summary>
		private static IEnumerable<TitleBlockTypeViewModel> BuildTitleBlockViewModels(Document doc)
		{
			var titleBlockTypes =
				doc.NewCollector()
					.OfCategory(BuiltInCategory.OST_TitleBlocks)
					.WhereElementIsElementType()
					.OfClass<ElementType>()
					.OrderBy(t => t.FamilyName)
					.ThenBy(t => t.Name);

			foreach (var tbType in BuildTitleBlockViewModels(titleBlockTypes).Where(t => t != null)) yield return tbType;
		}

		private static IEnumerable<TitleBlockTypeViewModel> BuildTitleBlockViewModels(
			IEnumerable<ElementType> titleBlockTypes)
		{
			foreach (var type in titleBlockTypes)
				yield return TitleBlockTypeViewModel.CreateTitleBlockTypeViewModel(type.Id.GetElementIdInteger(),
					type.FamilyName, type.Name, type.UniqueId);
		}

		/// <summary>
		/// Sheets are ordered by SheetNumber as a string, so "A-10" sorts before "A-2".
		/// </summary>
		private static IEnumerable<SheetViewModel> BuildSheetViewModels(Document doc)
		{
			IEnumerable<ViewSheet> sheets = doc.NewCollector()
				.OfClass(typeof(ViewSheet))
				.WhereElementIsNotElementType()
				.ToElements()
				.OfType<ViewSheet>()
				.OrderBy(s => s.SheetNumber);

			return BuildSheetViewModels(sheets);
		}

		private static IEnumerable<SheetViewModel> BuildSheetViewModels(IEnumerable<ViewSheet> sheets)
		{
			foreach (var sheet in sheets)
				yield return new SheetViewModel(sheet.Title, sheet.SheetNumber, sheet.Id.GetElementIdInteger(),
					sheet.UniqueId);
		}

		/// <summary>
		/// Exposes each FamilyInstanceReferenceType except the four general reference kinds and
		/// CenterElevation. Each entry uses the enum name as its label and the enum's int value as
		/// its id.
		/// </summary>
		public static IEnumerable<ReferenceViewModel> BuildReferenceViewModels()
		{
			var planarFaceEnums = Enum.GetValues(typeof(FamilyInstanceReferenceType));
			foreach (FamilyInstanceReferenceType faceEnum in planarFaceEnums)
			{
				if (faceEnum == FamilyInstanceReferenceType.StrongReference ||
				    faceEnum == FamilyInstanceReferenceType.NotAReference ||
				    faceEnum == FamilyInstanceReferenceType.WeakReference ||
				    faceEnum == FamilyInstanceReferenceType.CenterElevation)
					continue;

				yield return new ReferenceViewModel(faceEnum.ToString(), (int) faceEnum);
			}
		}

		/// <summary>
		/// For the view-dependent categories, every instance with a category is kept. Other
		/// categories are restricted to view-independent instances whose category is either a model
		/// category that allows subcategories, any annotation category, or MEP spaces.
		/// </summary>
		private static IEnumerable<ElementViewModel> BuildModelElementViewModels(Document doc, int builtInCategoryEnum)
		{
			var builtInEnum = (BuiltInCategory) builtInCategoryEnum;
			IEnumerable<Element> elementsOfCategory;

			if (ViewDependentTaggableCategories.Contains(builtInEnum))
			{
				var collector = new FilteredElementCollector(doc);
				elementsOfCategory = collector.OfCategoryId(builtInCategoryEnum.ToElementId())
					.WhereElementIsNotElementType()
					.ToElements()
					.Where(e => e.Category != null);
			}
			else
			{
				var collector = new FilteredElementCollector(doc);
				elementsOfCategory = collector.OfCategoryId(builtInCategoryEnum.ToElementId())
					.WhereElementIsNotElementType()
					.WhereElementIsViewIndependent()
					.ToElements().Where(e => e.Category is {
						CategoryType: CategoryType.Model, CanAddSubcategory: true} ||
					                         e.Category is { CategoryType: CategoryType.Annotation } ||
					                         (e.Category != null &&
					                          e.Category.BuiltInCategory == BuiltInCategory.OST_MEPSpaces));
			}

			foreach (var element in BuildModelElementViewModels(doc, elementsOfCategory)) yield return element;
		}

		/// <summary>
		/// Linked-document elements get "@" plus the title appended to their name, matching the
		/// scope box, room and level builders.
		/// </summary>
		private static IEnumerable<ElementViewModel> BuildModelElementViewModels(Document doc,
			IEnumerable<Element> elementsOfCategory)
		{
			foreach (var model in elementsOfCategory)
				if (doc.IsLinked)
					yield return new ElementViewModel(doc.Title, model.Id.GetElementIdInteger(), model.UniqueId,
						model.Name + "@" + doc.Title);
				else
					yield return new ElementViewModel(doc.Title, model.Id.GetElementIdInteger(), model.UniqueId,
						model.Name);
		}

		/// <summary>
		/// Offers every tag category except title blocks. Each one is paired with the category it
		/// tags, and categories with no such mapping (INVALID) are skipped. The tag types come from
		/// RevitState.Document, not from the doc argument.
		/// </summary>
		private static IEnumerable<TagCategoryViewModel> BuildTagCategoryViewModels(Document doc)
		{
			var allCatsInDocument = doc.Settings.Categories.OfType<Category>();

			var tagCats = allCatsInDocument
				.Where(c => c.IsTagCategory && !c.Id.Equals(new ElementId(BuiltInCategory.OST_TitleBlocks)))
				.OrderBy(x => x.Name)
				.ToList();

			foreach (var cat in tagCats)
			{
				var catId = cat.Id.GetElementIdInteger();
				var matchingElementsCat = TagUtil.GetCategoryFromTagCategory(doc, (BuiltInCategory) catId);
				if (matchingElementsCat == BuiltInCategory.INVALID) continue;
				yield return new TagCategoryViewModel(catId, cat.Name, (int) matchingElementsCat,
					new ObservableCollection<ElementViewModel>(BuildElementTypeViewModelsFromCurrentDocument(catId)));
			}
		}

		private static IEnumerable<ElementTypeViewModel> BuildModelElementTypeViewModels(Document doc,
			int builtInCategoryEnum)
		{
			var allTypes = GetCategoryTypes(doc, builtInCategoryEnum);
			foreach (var elemType in BuildModelElementTypeViewModels(allTypes)) yield return elemType;
		}

		private static IEnumerable<ElementTypeViewModel> BuildModelElementTypeViewModels(
			IEnumerable<ElementType> allTypes)
		{
			foreach (var type in allTypes)
				yield return new ElementTypeViewModel(type.FamilyName, type.Name, type.Id.GetElementIdInteger(),
					type.UniqueId);
		}

		private static IEnumerable<PhaseViewModel> BuildPhaseViewModels(Document doc)
		{
			var doccPhases = doc.Phases;
			var phases = new List<Phase>();
			foreach (Phase doccPhase in doccPhases)
			{
				phases.Add(doccPhase);
			}
			return BuildPhaseViewModels(phases);
		}

		private static IEnumerable<PhaseViewModel> BuildPhaseViewModels(IEnumerable<Phase> phases)
		{
			foreach (var phase in phases)
				yield return new PhaseViewModel(phase.Id.GetElementIdInteger(), phase.Name, phase.UniqueId);
		}

		/// <summary>
		/// Categories listed in GlyphDimensions.SupportedCategoriesIntegers (matched on Item2)
		/// return view-independent model types whose category allows subcategories. Every other
		/// category returns view-independent FamilySymbol types from annotation categories that
		/// allow subcategories, so a model category missing from that list returns nothing.
		/// </summary>
		private static IEnumerable<ElementType> GetCategoryTypes(Document doc, int builtInCategoryEnum)
		{
			var collector = new FilteredElementCollector(doc);
			var builtInCategory = (BuiltInCategory) builtInCategoryEnum;
			IEnumerable<ElementType> allTypes;

			if (GlyphDimensions.SupportedCategoriesIntegers.Any(c => ((int) builtInCategory).Equals(c.Item2)))
				allTypes = collector.OfCategory(builtInCategory)
					.WhereElementIsElementType()
					.WhereElementIsViewIndependent()
					.ToElements()
					.Where(e => e.Category != null && e.Category.CategoryType == CategoryType.Model &&
					            e.Category.CanAddSubcategory)
					.OfType<ElementType>();
			else
				allTypes = collector.OfCategoryId(builtInCategoryEnum.ToElementId())
					.WhereElementIsElementType()
					.OfClass(typeof(FamilySymbol))
					.WhereElementIsViewIndependent()
					.ToElements()
					.Where(e => e.Category != null && e.Category.CategoryType == CategoryType.Annotation &&
					            e.Category.CanAddSubcategory)
					.OfType<ElementType>();

			return allTypes;
		}

		/// <summary>
		/// Groups element ids by category id. An element with no category is keyed as
		/// OST_Dimensions if it is a DimensionType, as ViewportTypeEnum if it is a viewport-family
		/// ElementType, and otherwise by the hash of its CLR type name, so uncategorised elements
		/// of the same class share one group. GetElement runs only when the grouping is enumerated.
		/// </summary>
		private static IEnumerable<IGrouping<int, Element>> GroupElementsByCategory(Document doc,
			IEnumerable<int> elementIds)
		{
			return elementIds.Select(i => doc.GetElement(i.ToElementId())).GroupBy(e =>
			{
				if (e.Category != null)
					return e.Category.Id.GetElementIdInteger();
				if (e is DimensionType)
					return (int) BuiltInCategory.OST_Dimensions;
				if (e is ElementType type && type.FamilyName.Equals(LanguageConverter.ViewportString()))
					return EnumToIntConverter.ViewportTypeEnum;
				return e.GetType().Name.GetHashCode();
			});
		}

		/// <summary>
		/// Reads the filters of the schedule with the given unique id and turns each one whose
		/// field can be resolved into a filter view model. An empty set is returned when the
		/// schedule, its definition or its filters are missing.
		/// </summary>
		public static ScheduleFilterSetViewModel CreateScheduleFilterSetViewModelsBasedOnSelectedSchedule(
			string uniqueId)
		{
			var conditions = new ObservableCollection<ScheduleFilterViewModel>();
			var viewSchedule = (ViewSchedule) RevitState.Document.GetElement(uniqueId);
			if (viewSchedule == null) return new ScheduleFilterSetViewModel();
			var scheduleDefinition = viewSchedule.Definition;
			if (scheduleDefinition == null) return new ScheduleFilterSetViewModel();
			if (!scheduleDefinition.GetFilters().Any())
				return new ScheduleFilterSetViewModel();
			var scheduleFields = ViewUtil.GetScheduleFields(scheduleDefinition);
			foreach (var scheduleFilter in scheduleDefinition.GetFilters())
			{
				if (scheduleFilter == null || scheduleFilter.FieldId == null)
					continue;

				// Schedule fields are matched to the filter by the integer value of FieldId; a
				// filter whose field is not found is skipped.
				var field = scheduleFields.FirstOrDefault(x =>
					x.FieldId.GetElementIdInteger().Equals(scheduleFilter.FieldId.GetElementIdInteger()));
				if (field == null) continue;

				var filterName = field.GetName();
				var isRoom = false;
				// A filter counts as a room filter when its field name carries the localized
				// "Room: " prefix, or when the whole schedule is of the Rooms category; in the
				// second case, every filter of that schedule counts.
				if (filterName.Contains(LanguageConverter.RoomString() + ": ") ||
				    scheduleDefinition.CategoryId != ElementId.InvalidElementId && scheduleDefinition.CategoryId
					    .GetElementIdInteger().Equals(EnumToIntConverter.RoomCategoryEnum))
					isRoom = true;

				// IsReadOnly is the negation of RoomValuesChecked, so only room filters are
				// editable.
				var filterVm = new ScheduleFilterViewModel
				{
					ParameterFilterSelectedName = filterName,
					Evaluator = scheduleFilter.FilterType.ToString(),
					Value = ViewUtil.GetScheduleFilterValue(scheduleFilter),
					RoomValuesChecked = isRoom,
					IsReadOnly = !isRoom
				};

				//This section is only to work with the issue where a constant value is used with an EqualTo filter,
				//this then causes the wpf textbox to create the binding with a Value property which it can't set since its constant.
				//Added an overlayed disabled txbl and bound to vm.Value.
				if (!filterVm.IsReadOnly && !filterVm.RoomValuesChecked)
					filterVm.IsValueTextBoxEnabled = true;
				else
					filterVm.IsValueTextBoxEnabled = false;

				// Each condition keeps the order of the schedule definition's filters.
				conditions.Add(filterVm);
			}

			var filterSet = new ScheduleFilterSetViewModel
			{
				ExistingScheduleFilters = conditions
			};

			return filterSet;
		}

		#endregion
	}
}
