/*
 * Manages the list of parameter filter rows for one category. The constructor loads the category's
 * parameters sorted by name. Each new row gets either the first of those or a named one, and it
 * fetches its value options before it is added to ParameterSets. Rows hold a reference back to
 * this object so they can remove themselves. Failures while adding a row are logged and shown to
 * the user in a snackbar.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.Core;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.Exceptions;
using RalveZo.Glyph.Core.Logger;
using RalveZo.Glyph.Core.Triggers;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit;

namespace RalveZo.Glyph.UI.ParameterSetter
{
    public class ParameterSetterViewModel : BaseViewModel
    {
        private int _category;
        private ObservableCollection<ParameterViewModel> _selectableParametersForFiltering;
        private ObservableCollection<ParameterSetViewModel> _parameterSets;

        public ParameterSetterViewModel(int categoryId)
        {
            // The collection is created first so rows can be added or removed as soon as the
            // object exists.
            _parameterSets = new ObservableCollection<ParameterSetViewModel>();
            Category = categoryId;
            AddNewParameterToSetCommand = new RelayCommand(x => { AddParameterToSet(); });
            RefreshSelectableParameters();
        }

        /// <summary>
        /// Changing the category does not reload SelectableParametersForFiltering. Call
        /// RefreshSelectableParameters afterwards to keep the two in step.
        /// </summary>
        public int Category
        {
            get { return _category; }
            set
            {
                if (_category == value)
                {
                    return;
                }

                _category = value;
                OnPropertyChanged(nameof(Category));
            }
        }

        public ObservableCollection<ParameterViewModel> SelectableParametersForFiltering
        {
            get { return _selectableParametersForFiltering; }
            set
            {
                if (Equals(SelectableParametersForFiltering, value))
                {
                    return;
                }

                _selectableParametersForFiltering = value;
                OnPropertyChanged(nameof(SelectableParametersForFiltering));
            }
        }

        public ObservableCollection<ParameterSetViewModel> ParameterSets
        {
            get { return _parameterSets; }
            set
            {
                if (Equals(ParameterSets, value))
                {
                    return;
                }

                _parameterSets = value;
                OnPropertyChanged(nameof(ParameterSets));
            }
        }

        public ICommand AddNewParameterToSetCommand { get; }

        public void RefreshSelectableParameters()
        {
            // Replaces the whole collection, sorted by ParameterName, so bindings see one property
            // change rather than item-by-item updates.
            SelectableParametersForFiltering =
                new ObservableCollection<ParameterViewModel>(
                    ParameterViewModelBuilder.GetParameterViewModelsForCategory(Category, false)
                        .OrderBy(e => e.ParameterName));
        }

        /// <summary>
        /// Adds a row with the first parameter and no input. A GlyphException message is shown to
        /// the user as it is. Any other exception is logged in full and shown with a generic
        /// message.
        /// </summary>
        internal void AddParameterToSet()
        {
            try
            {
                AddParameterSet(Category, "", null);
            }
            catch (GlyphException ex)
            {
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ListFilterAdded,
                    Notes = ex.Message
                });
                MainWindow.OpenSnackBar(ex.Message, ReportType.Fail);
            }
            catch (System.Exception ex)
            {
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ListFilterAdded,
                    Notes = ex.ToString()
                });
                MainWindow.OpenSnackBar("Could not add filter, see app logs for more details.", ReportType.Fail);
            }
        }

        /// <summary>
        /// Picks the parameter, builds the row, fetches its value options and adds the row only if
        /// that fetch succeeds. For example, with selectable names sorted as Comments and Mark, an
        /// empty name gives Comments and "Mark" gives Mark. "mark" throws, because the == match is
        /// case-sensitive.
        /// </summary>
        public void AddParameterSet(int category, string parameterName, string input = null)
        {
            ParameterViewModel parameter = null;
            // The empty list is checked first, since the empty-name branch would otherwise pick
            // null.
            if (!SelectableParametersForFiltering.Any())
            {
                throw new GlyphException("Could not find parameter for this category.");
            }


            if (string.IsNullOrEmpty(parameterName))
            {
                parameter = SelectableParametersForFiltering.FirstOrDefault();
            }
            else
            {
                parameter = SelectableParametersForFiltering.FirstOrDefault(p => p.ParameterName == parameterName);
                if (parameter == null)
                {
                    throw new GlyphException($"Could not find parameter '{parameterName}' in project.");
                }
            }

            var filterFactory = new ParameterSetViewModel(category, this)
            {
                CurrentParameter = parameter,
                CurrentUserInput = input
            };
            // A failed fetch is logged under ParameterSetterLoad and rethrown as a GlyphException
            // with a short message, so callers such as AddParameterToSet show it directly.
            try
            {
                filterFactory.RefreshInputOptions();
            }
            catch (System.Exception exception)
            {
                ParameterSets.Remove(filterFactory);
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ParameterSetterLoad,
                    Notes = exception.ToString()
                });
                throw new GlyphException("Issue building final parameter setter. See logs for more details.");
            }
            // This is reached only after the fetch succeeds, so ParameterSets never gains a row
            // whose options failed to load.
            ParameterSets.Add(filterFactory);
        }
    }
}
