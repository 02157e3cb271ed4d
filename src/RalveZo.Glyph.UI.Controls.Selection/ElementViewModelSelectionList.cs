using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Common.Extensions;
using RalveZo.Common.UI.Commands;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.LanguageConverter;
using RalveZo.Glyph.Core.Logger;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Revit;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.Revit.UI;
using RalveZo.Glyph.UI.Filters;
using RalveZo.Glyph.UI.State;
using RalveZo.Glyph.UI.Tasks;
using RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Annotation;
using RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Dimension;
using RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Sheets;
using RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Views;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;

namespace RalveZo.Glyph.UI.Controls.Selection
{
	/// <summary>
	/// View model for one category-bound element list. It combines Revit picks, parameter filters
	/// and a text search, and tracks which rows are checked.
	/// </summary>
	public class ElementViewModelSelectionList : BaseViewModel
	{
		/// <summary>
		/// Unicode marshalling makes the StringBuilder receive the wide-character window text
		/// compared in FinishOrCancelSelection.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Unicode)]
		private static extern int GetWindowText(IntPtr hWnd, StringBuilder strText, int maxCount);

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		public static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Indicates if the Category can be changed by the User
		/// </summary>
		public bool AllowCategoryChange { get; }

		private CategoryViewModel _category;
		/// <summary>
		/// Category selected by the user
		/// </summary>
		public CategoryViewModel Category
		{
			get => _category;
			private set
			{
				if (Equals(_category, value))
				{
					return;
				}

				_category = value;

				// BundleOptionName is derived from Category.Name, so it is raised along with
				// Category. Reading it with no category set throws.
				OnPropertyChanged(nameof(BundleOptionName));
				OnPropertyChanged(nameof(Category));
			}
		}

		private FilterSetViewModel _filterSet;
		/// <summary>
		/// ViewModel for the filter settings
		/// </summary>
		public FilterSetViewModel FilterSet
		{
			get => _filterSet;
			set
			{
				if (Equals(_filterSet, value))
				{
					return;
				}

				_filterSet = value;
				OnPropertyChanged(nameof(FilterSet));
			}
		}

		private ObservableCollection<SelectionWrapperViewModel> _filteredElementViewModels = new ObservableCollection<SelectionWrapperViewModel>();
		/// <summary>
		/// Elements that match the filter settings by catgory
		/// </summary>
		public ObservableCollection<SelectionWrapperViewModel> FilteredElementViewModels
		{
			get => _filteredElementViewModels;
			private set
			{
				if (Equals(FilteredElementViewModels, value))
				{
					return;
				}

				_filteredElementViewModels = value;
				// ElementViewModels wraps this collection's default view, so bindings to it must
				// refresh whenever the collection is replaced.
				OnPropertyChanged(nameof(ElementViewModels));
				OnPropertyChanged(nameof(FilteredElementViewModels));
			}
		}


		/// <summary>
		/// Also used as an integer position when tag or dimension task settings are updated.
		/// </summary>
		private string _indexOrderList;
		/// <summary>
		/// Index order list Number.
		/// </summary>
		public string IndexOrderList
		{
			get => _indexOrderList;
			set
			{
				if (string.Equals(_indexOrderList, value, StringComparison.Ordinal))
				{
					return;
				}

				_indexOrderList = value;
				OnPropertyChanged(nameof(IndexOrderList));
			}
		}

		private Visibility _removeButtonVisibility = Visibility.Collapsed;
		/// <summary>
		/// Remove button visibility
		/// </summary>
		public Visibility RemoveButtonVisibility
		{
			get => _removeButtonVisibility;
			set
			{
				if (_removeButtonVisibility == value)
				{
					return;
				}

				_removeButtonVisibility = value;
				OnPropertyChanged(nameof(RemoveButtonVisibility));
			}
		}

		public System.ComponentModel.ICollectionView ElementViewModels
		{
			get
			{
				// The default view belongs to the current FilteredElementViewModels instance, so
				// replacing that collection yields a different view. Filter is reassigned on every
				// read, and assigning it makes the view evaluate its items again. That is why both
				// the collection setter and TextElementSearch raise a change for
				// ElementViewModels.
				System.ComponentModel.ICollectionView elements = CollectionViewSource.GetDefaultView(FilteredElementViewModels);
				elements.Filter = FilterTasksFromUserInput;
				return elements;
			}
			private set
			{
				if (Equals(ElementViewModels, value))
				{
					return;
				}

				OnPropertyChanged(nameof(ElementViewModels));
			}
		}

		private ElementSelectionOption _elementSelectionOptionSelected;
		/// <summary>
		/// Selected Element Selection Option
		/// </summary>
		public ElementSelectionOption ElementSelectionOptionSelected
		{
			get => _elementSelectionOptionSelected;
			set
			{
				if (_elementSelectionOptionSelected == value)
				{
					return;
				}

				_elementSelectionOptionSelected = value;
				OnPropertyChanged(nameof(ElementSelectionOptionSelected));
			}
		}

		/// <summary>
		/// Lists every defined ElementSelectionOption value, ordered by numeric value.
		/// </summary>
		private List<ElementSelectionOption> _elementSelectionOptions = ((ElementSelectionOption[])Enum.GetValues(typeof(ElementSelectionOption))).Cast<ElementSelectionOption>().ToList();
		/// <summary>
		/// List of Element Selection Options
		/// </summary>
		public List<ElementSelectionOption> ElementSelectionOptions
		{
			get => _elementSelectionOptions;
			private set
			{
				if (Equals(ElementSelectionOptions, value))
				{
					return;
				}

				_elementSelectionOptions = value;
				OnPropertyChanged(nameof(ElementSelectionOptions));
			}
		}

		private string _textElementSearch = "";
		/// <summary>
		/// Text for the Element selection search
		/// </summary>
		public string TextElementSearch
		{
			get => _textElementSearch;
			set
			{
				if (string.Equals(_textElementSearch, value, StringComparison.Ordinal))
				{
					return;
				}

				_textElementSearch = value;
				OnPropertyChanged(nameof(ElementViewModels));
				OnPropertyChanged(nameof(TextElementSearch));
			}
		}

		private bool _isListVisible;
		/// <summary>
		/// If the list is editable by the user, this boolean will determine if it's visible or not
		/// </summary>
		public bool IsListVisible
		{
			get => _isListVisible;
			set
			{
				if (_isListVisible == value)
				{
					return;
				}

				_isListVisible = value;
				OnPropertyChanged(nameof(IsListVisible));
			}
		}

		private Action<ElementViewModelSelectionList> _onDeleteClicked;
		/// <summary>
		/// Action that fires when the delete button is pressed
		/// </summary>
		public Action<ElementViewModelSelectionList> OnDeleteClicked
		{
			get => _onDeleteClicked;
			set
			{
				if (Equals(OnDeleteClicked, value))
				{
					return;
				}

				_onDeleteClicked = value;
				OnPropertyChanged(nameof(OnDeleteClicked));
			}
		}

		private Action _onSelectionChanged;
		/// <summary>
		/// Action that fires when the list changes
		/// </summary>
		public Action OnSelectionChanged
		{
			get => _onSelectionChanged;
			set
			{
				if (Equals(_onSelectionChanged, value))
				{
					return;
				}

				_onSelectionChanged = value;
				OnPropertyChanged(nameof(OnSelectionChanged));
			}
		}


		public string BundleOptionName
		{
			get
			{
				return $"Selection Bundle Option - {Category.Name}";
			}
		}

		/// <summary>
		/// Lists every defined UniqueElementSelection value, ordered by numeric value.
		/// </summary>
		private List<UniqueElementSelection> _uniqueElementSelectionOptions = ((UniqueElementSelection[])Enum.GetValues(typeof(UniqueElementSelection))).Cast<UniqueElementSelection>().ToList();
		/// <summary>
		/// List of Unique Element Selection Options
		/// </summary>
		public List<UniqueElementSelection> UniqueElementSelectionOptions
		{
			get => _uniqueElementSelectionOptions;
			private set
			{
				if (Equals(UniqueElementSelectionOptions, value))
				{
					return;
				}
				_uniqueElementSelectionOptions = value;
				OnPropertyChanged(nameof(UniqueElementSelectionOptions));
			}
		}

		private UniqueElementSelection _uniqueElementSelectionSelected;
		/// <summary>
		/// Selected Unique Element Selection Option
		/// </summary>
		public UniqueElementSelection UniqueElementSelectionSelected
		{
			get => _uniqueElementSelectionSelected;
			set
			{
				if (_uniqueElementSelectionSelected == value)
				{
					return;
				}

				_uniqueElementSelectionSelected = value;
				OnPropertyChanged(nameof(UniqueElementSelectionSelected));
			}
		}

		/// <summary>
		/// Command that selects elements based on the category picked from the Dockapble Panel
		/// </summary>
		public ICommand SelectElementsCommand { get; }
		/// <summary>
		/// Command that deselects the selected elements
		/// </summary>
		public ICommand UnSelectElementsCommand { get; }
		/// <summary>
		/// Command that used the current active view instead of the picked views if Category is Views or Sheets
		/// </summary>
		public ICommand UseActiveViewCommand { get; }
		/// <summary>
		/// Command that used the picked views instead of the ones picked through the Dockable Panel
		/// </summary>
		public ICommand PickViewsOrSheetsCommand { get; }
		/// <summary>
		/// Command that finished the selection tool in case the user clicked the selection tools instead of the Glyph DockPanel
		/// </summary>
		public ICommand FinishOrCancelSelectionCommand { get; }
		/// <summary>
		/// Command that selects all
		/// </summary>
		public ICommand SelectAllElementsCommand { get; }
		/// <summary>
		/// Command that deselects all
		/// </summary>
		public ICommand DeSelectAllElementsCommand { get; }
		/// <summary>
		/// Command that updates the Selection list based on the category selected
		/// </summary>
		public ICommand UpdateElementsFromCategoryCommand { get; }
		/// <summary>
		/// Command for deleting this viewmodel either from the user input (clicking on the minus button) or programatically
		/// </summary>
		public ICommand DeleteElementSelectionListCommand { get; }
		/// <summary>
		/// Command that fires when the selection changes
		/// </summary>
		public ICommand ElementSelectionListChangedCommand { get; }
		/// <summary>
		/// Command that updates the Selection List by filtering it
		/// </summary>
		public ICommand FilterElementsCommand { get; }
		/// <summary>
		/// Command that erases that search box
		/// </summary>
		public ICommand EraseTextElementSearchCommand { get; }

		public ElementViewModelSelectionList(string taskOrderNumber, bool allowCategoryChange, bool isListVisible, CategoryViewModel startingCategory, Action<ElementViewModelSelectionList> onDeleteClicked, Action onSelectionChanged, bool initializeElements = true)
		{
			IndexOrderList = taskOrderNumber;
			AllowCategoryChange = allowCategoryChange;
			IsListVisible = isListVisible;
			OnDeleteClicked = onDeleteClicked;
			OnSelectionChanged = onSelectionChanged;
			UpdateElementsFromCategoryCommand = new RelayCommand(UpdateElementsForSelection);
			SelectElementsCommand = new RelayCommand(SelectElementsForSelection);
			UnSelectElementsCommand = new RelayCommand(UnSelectElementsForSelection);
			FinishOrCancelSelectionCommand = new RelayCommand(FinishOrCancelSelection);
			UseActiveViewCommand = new RelayCommand(UseActiveViewOrSheet);
			PickViewsOrSheetsCommand = new RelayCommand(UsePickedViewsOrSheets);
			SelectAllElementsCommand = new RelayCommand(SelectAll);
			DeSelectAllElementsCommand = new RelayCommand(DeSelectAll);
			DeleteElementSelectionListCommand = new RelayCommand(DeleteElementViewModelSelectionList);
			ElementSelectionListChangedCommand = new RelayCommand(_ => { ElementSelectionListChanged(); });
			FilterElementsCommand = new RelayCommand(_ => { FilterElements(); });
			EraseTextElementSearchCommand = new RelayCommand(_ => { EraseTextElementSearch(); });

			UpdateElementsForSelectionFromCategory(startingCategory, initializeElements);
		}

		/// <summary>
		/// Updates elements after user picks a category
		/// </summary>
		/// <param name="category"></param>
		/// <param name="initializeElements"></param>
		private void UpdateElementsForSelectionFromCategory(CategoryViewModel category, bool initializeElements = true)
		{
			//Update Category and generate the List<ElementViewModel> for the filter
			Category = category;
			// startingCategory must not be null. When initializeElements is false, FilterSet is
			// still created but the element list stays as it was.
			int catID = category.ElementId;
			FilterSet = new FilterSetViewModel(catID, true);
			if (initializeElements)
			{
				ObservableCollection<ElementViewModel> list2Update = new ObservableCollection<ElementViewModel>();
				// These categories reuse collections held by RevitStateViewModel.Instance. Every
				// other category is built from the current document on each call.
				if (catID == EnumToIntConverter.LevelCategoryEnum)
				{
					list2Update = RevitStateViewModel.Instance.Levels;
				}
				else if (catID == EnumToIntConverter.ScopeBoxCategoryEnum)
				{
					list2Update = RevitStateViewModel.Instance.ScopeBoxes;
				}
				else if (catID == EnumToIntConverter.RoomCategoryEnum)
				{
					list2Update = RevitStateViewModel.Instance.Rooms;
				}
				else if (catID == EnumToIntConverter.ViewCategoryEnum)
				{
					list2Update = RevitStateViewModel.Instance.Views;
				}
				else if (catID == EnumToIntConverter.SheetCategoryEnum)
				{
					list2Update = RevitStateViewModel.Instance.Sheets;
				}
				else if (catID == EnumToIntConverter.TitleBlockCategoryEnum)
				{
					list2Update = RevitStateViewModel.Instance.TitleBlocks;
				}
				else
				{
					list2Update = new ObservableCollection<ElementViewModel>(RevitViewModelBuilder.BuildElementViewModelsFromCurrentDocument(catID));
				}

				UpdateElementsForSelection(catID, list2Update);
			}
		}

		/// <summary>
		/// Generates the list of wrapped elements that are showned on the interface
		/// </summary>
		/// <param name="catId"></param>
		/// <param name="listToUpdateTo"></param>
		public void UpdateElementsForSelection(int catId, ObservableCollection<ElementViewModel> listToUpdateTo)
		{
			// Each element is wrapped in a new SelectionWrapperViewModel inside a new collection,
			// so moving or selecting rows here never reorders or marks the shared
			// RevitStateViewModel lists. All filters are cleared and the filterable parameters are
			// reloaded for the new category, sorted by name.
			FilteredElementViewModels = listToUpdateTo.Select(e => new SelectionWrapperViewModel { ElementViewModel = e }).ToList().ToObservableCollection();
			FilterSet.FilterOrFilterSets.Clear();
			FilterSet.Category = catId;
			FilterSet.SelectableParametersForFiltering = new ObservableCollection<ParameterViewModel>(
				ParameterViewModelBuilder.GetParameterViewModelsForCategory(catId, false).OrderBy(e => e.ParameterName));
		}

		/// <summary>
		/// Action that fires when selections changes
		/// </summary>
		private void ElementSelectionListChanged()
		{
			try
			{
				// Any exception from the callback, including a null callback, is logged rather
				// than passed to the caller.
				OnSelectionChanged();
			}
			catch (Exception e)
			{
				GlyphLogger.Log(new AppLog { Status = Status.Failed, AppAction = AppAction.SelectionChanged, Notes = e.ToString() });
			}
		}

		/// <summary>
		/// Uses the views or sheets currently selected in the document
		/// </summary>
		/// <param name="o"></param>
		private void UsePickedViewsOrSheets(object o)
		{
			try
			{
				// Reset before any early return, so an empty or unmatched pick leaves no stale
				// manual ids. This reads Revit's current selection and does not prompt.
				ElementsSelectedManually = new ObservableCollection<int>();
				UIDocument uiDoc = new UIDocument(RevitState.Document);
				var pickedIds = uiDoc.Selection.GetElementIds().ToList();

				if (!pickedIds.Any())
				{
					MainWindow.OpenSnackBar("No elements selected", ReportType.Notification);
					return;
				}

				var pickedElements = pickedIds.Select(i => RevitState.Document.GetElement(i)).ToList();
				var viewsOrSheetsIds = pickedElements.Where(s => s != null && s.Category.Id.IntegerValue.Equals(Category.ElementId)).Select(x => x.Id.IntegerValue).ToList();
				//For views - No viewports included

				if (Category.ElementId.Equals(EnumToIntConverter.ViewCategoryEnum))
				{
					var viewPorts = pickedElements.OfType<Viewport>().ToList();
					if (viewPorts.Any())
					{
						// For the view category, a picked viewport stands for the view it places.
						// Its ViewId is added unless that id is already collected, so a view
						// picked directly and through its viewport appears once.
						viewsOrSheetsIds.AddRange(viewPorts.Where(v => !viewsOrSheetsIds.Contains(v.ViewId.IntegerValue)).Select(x => x.ViewId.IntegerValue));
					}
				}

				if (!viewsOrSheetsIds.Any())
				{
					MainWindow.OpenSnackBar($"No {Category.Name} were selected.", ReportType.Notification);
					return;
				}

				// Matched wrappers are moved to the front in pick order, and listIndex counts only
				// ids found in the list. Example: the list is [X, B, A] and A then B are picked. A
				// moves from 2 to 0, giving [A, X, B]; B moves from 2 to 1, giving [A, B, X]. Ids
				// absent from the list are skipped and are not recorded in
				// ElementsSelectedManually.
				int listIndex = 0;
				foreach (var viewId in viewsOrSheetsIds)
				{
					SelectionWrapperViewModel wrapper = FilteredElementViewModels.FirstOrDefault(w => w.ElementViewModel.ElementId.Equals(viewId));

					if (wrapper == null)
					{
						continue;
					}

					ElementsSelectedManually.Add(viewId);
					int index = FilteredElementViewModels.IndexOf(wrapper);
					if (index != listIndex)
					{
						FilteredElementViewModels.Move(index, listIndex);
					}

					wrapper.IsSelected = true;
					listIndex++;
				}

				Analytics.TriggerEvent(
					GlyphExtApp.Instance, "Element Selection", $"{AppAction.ElementSelection.GetDescription()} - Completed",
					true);


			}
			catch (Exception e)
			{
				MainWindow.CloseDialog();
				Analytics.TriggerEvent(GlyphExtApp.Instance, "Element Selection", $"{AppAction.ElementSelection.GetDescription()} - Failed Miserably :: {e.Message}",
					true);
			}
		}

		/// <summary>
		/// Uses the Selected Sheet or view of the active view 
		/// </summary>
		/// <param name="o"></param>
		public void UseActiveViewOrSheet(object o)
		{
			try
			{
				ElementsSelectedManually = new ObservableCollection<int>();
				int activeViewId = RevitState.Document.ActiveView.Id.IntegerValue;
				// The active view must be a sheet only when the category is sheets. For other
				// categories, any active view is accepted as long as it has a row in the list.
				if (!(RevitState.Document.ActiveView is ViewSheet) && Category.ElementId.Equals(EnumToIntConverter.SheetCategoryEnum))
				{
					MainWindow.OpenSnackBar("Active view is not a sheet.", ReportType.Notification);
					return;
				}

				SelectionWrapperViewModel wrapper = FilteredElementViewModels.FirstOrDefault(w => w.ElementViewModel.ElementId.Equals(activeViewId));

				if (wrapper == null)
				{
					MainWindow.OpenSnackBar("View is not found on the list. Check filters.", ReportType.Notification);
					return;
				}

				ElementsSelectedManually.Add(wrapper.ElementViewModel.ElementId);
				int index = FilteredElementViewModels.IndexOf(wrapper);
				FilteredElementViewModels.Move(index, 0);
				wrapper.IsSelected = true;

				Analytics.TriggerEvent(
					GlyphExtApp.Instance, "Element Selection", $"{AppAction.ElementSelection.GetDescription()} - Completed",
					true);
			}
			catch (Exception e)
			{
				GlyphLogger.Log(new AppLog { Status = Status.Failed, AppAction = AppAction.ElementSelection, Notes = e.ToString() });
				Analytics.TriggerEvent(
					GlyphExtApp.Instance, "Element Selection", $"{AppAction.ElementSelection.GetDescription()} - Failed Miserably :: {e.Message}", true);
			}
		}

		/// <summary>
		/// Pick the Revit Select objects button so that the user could use the selection byt Revit Finish/Cancel buttons
		/// It opens a "Snackbar" notification that prompts the user to pick the finish button or use the glyph interface
		/// </summary>
		/// <param name="o"></param>
		private void FinishOrCancelSelection(object o)
		{
			try
			{
				if (!(o is string s))
				{
					return;
				}

				// Only the exact string "Cancel" selects the cancel label; any other string is
				// treated as finish. A non-string parameter does nothing.
				if (s.Equals("Cancel"))
				{
					s = LanguageConverter.ConvertCancelButtonString(s);
				}
				else
				{
					s = LanguageConverter.ConvertFinishButtonString(s);
				}

				// Revit's child windows are searched for the first one whose text equals the
				// localized label exactly, ordinal and case-sensitive. If none matches, buttonPtr
				// stays zero and the user is told to click Finish themselves.
				IntPtr buttonPtr = IntPtr.Zero;
				List<IntPtr> childrenWindows =
					new WindowHandleInfo(new UIDocument(RevitState.Document).Application.MainWindowHandle).GetAllChildHandles();

				foreach (var childrenWindowPtr in childrenWindows)
				{
					StringBuilder retstring = new StringBuilder(255);
					GetWindowText(childrenWindowPtr, retstring, retstring.Capacity + 1);
					if (retstring.ToString().Equals(s))
					{
						buttonPtr = childrenWindowPtr;
						SendMessage(buttonPtr, 245, new IntPtr(0), IntPtr.Zero);
						break;
					}
				}

				if (buttonPtr == IntPtr.Zero)
				{
					Analytics.TriggerEvent(
						GlyphExtApp.Instance, "Element Selection", $"{AppAction.ElementSelection.GetDescription()} - Finish/Cancel button not found",
						true);
					MainWindow.CloseDialog();
					MainWindow.OpenSnackBar("Click the finish button on the top left corner.", ReportType.Notification);
				}
			}
			catch (Exception e)
			{
				MainWindow.CloseDialog();
				MainWindow.OpenSnackBar("Click the finish button on the top left corner.", ReportType.Notification);
				Analytics.TriggerEvent(
					GlyphExtApp.Instance, "Element Selection", $"{AppAction.ElementSelection.GetDescription()} - Failed Miserably :: {e.Message}", true);
			}
		}

		/// <summary>
		/// Erases the search filter
		/// </summary>
		private void EraseTextElementSearch()
		{
			try
			{
				TextElementSearch = "";
			}
			catch (Exception)
			{
				// ignored
			}
		}

		private ObservableCollection<int> _elementsSelectedManually = new ObservableCollection<int>();
		/// <summary>
		/// Elements ids in case the user selects them manually
		/// </summary>
		public ObservableCollection<int> ElementsSelectedManually
		{
			get => _elementsSelectedManually;
			set
			{
				if (Equals(_elementsSelectedManually, value))
				{
					return;
				}

				_elementsSelectedManually = value;
				OnPropertyChanged(nameof(ElementsSelectedManually));
			}
		}

		/// <summary>
		/// Opens the selection tools from Revit and wait until it's finished
		/// </summary>
		/// <param name="o"></param>
		private void SelectElementsForSelection(object o)
		{
			try
			{
				// Reset first so that cancelling or an empty pick leaves no ids from an earlier
				// pick.
				ElementsSelectedManually = new ObservableCollection<int>();

				// A category id of -1 closes the dialog without opening a Revit prompt.
				if (Category.ElementId == -1)
				{
					MainWindow.CloseDialog();
					return;
				}

				// Find Elements using Prompt
				UIDocument uiDoc = new UIDocument(RevitState.Document);
				SelectElementsFilter bundleFilter = new SelectElementsFilter(Category.ElementId);
				// PickObjects blocks until the user finishes or cancels in Revit, and cancelling
				// throws. The catch below then closes the dialog and logs the failure. Only
				// elements admitted by SelectElementsFilter for this category can be picked.
				IList<Reference> references = uiDoc.Selection.PickObjects(
					Autodesk.Revit.UI.Selection.ObjectType.Element, bundleFilter);
				MainWindow.CloseDialog();

				var selectedIds = references.Where(r => r.ElementId != null).Select(r => r.ElementId.IntegerValue).ToList();
				if (!selectedIds.Any())
				{
					return;
				}

				foreach (var elementId in selectedIds)
				{
					ElementsSelectedManually.Add(elementId);
				}

				// Picked ids are kept even when the list is hidden; only the reordering and
				// checking of visible rows is skipped.
				if (!IsListVisible)
				{
					return;
				}

				// Same front-of-list ordering as for picked views. Unlike there, every picked id
				// has already been recorded above, including ids with no row in the list.
				int listIndex = 0;
				foreach (var elementId in selectedIds)
				{
					SelectionWrapperViewModel wrapper = FilteredElementViewModels.FirstOrDefault(w => w.ElementViewModel.ElementId.Equals(elementId));

					if (wrapper == null)
					{
						continue;
					}

					int index = FilteredElementViewModels.IndexOf(wrapper);
					FilteredElementViewModels.Move(index, listIndex);
					wrapper.IsSelected = true;
					listIndex++;
				}

				Analytics.TriggerEvent(GlyphExtApp.Instance, "Element Selection", $"{AppAction.ElementSelection.GetDescription()} - Completed",
					true);
			}
			catch (Exception e)
			{
				MainWindow.CloseDialog();
				GlyphLogger.Log(new AppLog { Status = Status.Failed, AppAction = AppAction.ElementSelection, Notes = e.ToString() });
				Analytics.TriggerEvent(GlyphExtApp.Instance, "Element Selection", $"{AppAction.ElementSelection.GetDescription()} - Failed Miserably :: {e.Message}",
					true);
			}
		}

		/// <summary>
		/// Unselects the selected elements
		/// </summary>
		/// <param name="o"></param>
		private void UnSelectElementsForSelection(object o)
		{
			try
			{
				foreach (var elementId in ElementsSelectedManually)
				{
					SelectionWrapperViewModel wrapper = FilteredElementViewModels.FirstOrDefault(w => w.ElementViewModel.ElementId.Equals(elementId));

					if (wrapper == null)
					{
						continue;
					}

					wrapper.IsSelected = false;
				}

				// Replaced after the loop rather than inside it, so the collection being
				// enumerated is not changed.
				ElementsSelectedManually = new ObservableCollection<int>();
			}
			catch (Exception e)
			{
				GlyphLogger.Log(new AppLog { Status = Status.Failed, AppAction = AppAction.ElementSelection, Notes = e.ToString() });
			}
		}

		/// <summary>
		/// Updates the list of elements in Selection
		/// </summary>
		/// <param name="o"></param>
		private void UpdateElementsForSelection(object o)
		{
			try
			{
				// The parameter must be an object array holding a CategoryViewModel first and a
				// GlyphTaskViewModel second. The category is applied before the second item is
				// checked, so the list is rebuilt even when no task follows. Indexing a
				// single-item array throws, and that exception is ignored below.
				if (!(o is object[] os))
				{
					return;
				}

				if (os.FirstOrDefault() is CategoryViewModel vm)
				{
					UpdateElementsForSelectionFromCategory(vm);
				}
				else
				{
					return;
				}

				if (!(os.ElementAt(1) is GlyphTaskViewModel glyphTaskVm))
				{
					return;
				}

				int catID = vm.ElementId;

				// Create tasks on categories only refresh naming schemes and return, so the tag
				// and dimension branches below are never reached for them. View creation updates
				// every setting's scheme; sheet creation has one scheme.
				if (glyphTaskVm.Task.Action == TaskAction.Create && glyphTaskVm.Task.ProjectElement == TaskObject.Category)
				{
					if (glyphTaskVm.SettingsCollection is TaskCreateViewSettingsViewModel taskCreateViewSettingsViewModel)
					{
						foreach (CreateViewUserSettingViewModel setting in taskCreateViewSettingsViewModel.ViewCreationSettings)
						{
							setting.NamingScheme.UpdateNamingSchemeCategoryAndNamingUnits(catID);
						}

						return;
					}

					if (glyphTaskVm.SettingsCollection is TaskSheetCreationSettingsViewModel taskSheetCreationSettingsViewModel)
					{
						taskSheetCreationSettingsViewModel.NamingScheme.UpdateNamingSchemeCategoryAndNamingUnits(catID);

						return;
					}
				}

				if (glyphTaskVm.SettingsCollection is TaskTagSettingsViewsModel taskTagSettingsViewsModel)
				{

					// IndexOrderList must parse as an int here. If it doesn't, int.Parse throws
					// and the catch ignores it, leaving the category change unapplied to the task
					// settings.
					taskTagSettingsViewsModel.UpdateCategoryInLoadedTagsList(catID, int.Parse(IndexOrderList));
					return;
				}

				if (glyphTaskVm.SettingsCollection is TaskDimViewCategorySettingsViewModel taskDimViewCategorySettings)
				{
					taskDimViewCategorySettings.UpdateCategoryInCategoriesSelectedList(vm.ElementName, vm.ElementId, int.Parse(IndexOrderList));
					return;
				}
			}
			catch (Exception)
			{
				// ignored
			}
		}

		/// <summary>
		/// Deletes the viewmodel
		/// </summary>
		/// <param name="o"></param>
		private void DeleteElementViewModelSelectionList(object o)
		{
			// Passes this instance so the owner can remove exactly this list; a null callback
			// throws here.
			OnDeleteClicked(this);
		}

		/// <summary>
		/// Filters the list of elements based on user filter input
		/// </summary>
		public void FilterElements()
		{
			try
			{
				//don't bother filtering if the list is not visible
				if (!IsListVisible)
				{
					return;
				}

				// With no filters, the list is rebuilt from the document with nothing selected.
				// With filters, every matching element starts selected. Either way the collection
				// is replaced, which discards earlier selection states and any order set by manual
				// picks.
				if (!FilterSet.FilterOrFilterSets.Any())
				{
					FilteredElementViewModels = new List<SelectionWrapperViewModel>(RevitViewModelBuilder.BuildElementViewModelsFromCurrentDocument(FilterSet.Category).Select(e => new SelectionWrapperViewModel { ElementViewModel = e, IsSelected = false })).ToObservableCollection();
				}
				else
				{
					FilteredElementViewModels = new List<SelectionWrapperViewModel>(FilterSet.ReturnFilteredElements().Select(e => new SelectionWrapperViewModel { ElementViewModel = e, IsSelected = true })).ToObservableCollection();
				}
			}
			catch (Exception e)
			{
				GlyphLogger.Log(new AppLog { Status = Status.Failed, AppAction = AppAction.FilterEvaluator, Notes = e.ToString() });
			}

		}


		/// <summary>
		/// Filters element view models based on text search
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		private bool FilterTasksFromUserInput(object item)
		{
			if (string.IsNullOrEmpty(TextElementSearch))
			{
				return true;
			}

			// Case-insensitive substring match on ElementName. An empty or null search shows every
			// row.
			return (item as SelectionWrapperViewModel).ElementViewModel.ElementName.ToUpper().Contains(TextElementSearch.ToUpper());
		}


		/// <summary>
		/// Selects all element view models
		/// </summary>
		/// <param name="o"></param>
		private void SelectAll(object o)
		{
			try
			{
				foreach (SelectionWrapperViewModel selectionWrapperViewModel in FilteredElementViewModels)
				{
					// Uses the same case-insensitive match as FilterTasksFromUserInput, so only
					// rows visible under the current search get selected.
					if (string.IsNullOrEmpty(TextElementSearch))
					{
						selectionWrapperViewModel.IsSelected = true;
						continue;
					}

					if (selectionWrapperViewModel.ElementViewModel.ElementName.ToUpper().Contains(TextElementSearch.ToUpper()))
					{
						selectionWrapperViewModel.IsSelected = true;
					}
				}
			}
			catch (Exception e)
			{
				GlyphLogger.Log(new AppLog { Status = Status.Failed, AppAction = AppAction.SelectAllElements, Notes = e.ToString() });
			}
		}

		/// <summary>
		/// Deselects all element view models
		/// </summary>
		/// <param name="o"></param>
		private void DeSelectAll(object o)
		{
			try
			{
				// Unlike SelectAll, this ignores the search text. It clears every row and the
				// manually picked ids.
				ElementsSelectedManually = new ObservableCollection<int>();
				foreach (SelectionWrapperViewModel selectionWrapperViewModel in FilteredElementViewModels)
				{
					selectionWrapperViewModel.IsSelected = false;
				}
			}
			catch (Exception e)
			{
				GlyphLogger.Log(new AppLog { Status = Status.Failed, AppAction = AppAction.DeSelectAllElements, Notes = e.ToString() });
			}
		}

		/// <summary>
		/// Filter for a custom selection from Revit UI
		/// </summary>
		public class SelectElementsFilter : Autodesk.Revit.UI.Selection.ISelectionFilter
		{
			/// <summary>
			/// The filter for the selection based on category
			/// </summary>
			private int CategoryToFilterBy { get; }

			public SelectElementsFilter(int categoryToFilterBy)
			{
				this.CategoryToFilterBy = categoryToFilterBy;
			}

			public bool AllowElement(Element element)
			{
				// Elements without a category can never match, so they are rejected before the id
				// comparison.
				if (element.Category == null)
				{
					return false;
				}

				if (element.Category.Id.IntegerValue == CategoryToFilterBy)
				{
					return true;
				}

				return false;
			}

			/// <summary>
			/// Every reference is rejected; only AllowElement admits items.
			/// </summary>
			public bool AllowReference(Reference refer, XYZ point)
			{
				return false;
			}
		}
	}
}
