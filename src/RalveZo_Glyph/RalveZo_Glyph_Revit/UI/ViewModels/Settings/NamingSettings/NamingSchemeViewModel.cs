/*
 * Edits one category's naming scheme as an ordered list of unit view models that mix parameter
 * values, custom text and separators. The constructor and UpdateNamingSchemeCategoryAndNamingUnits
 * load the category's selectable parameters first and then turn model units into view models, and
 * GetScheme turns that list back into a NamingScheme. Commands that add or remove units edit
 * DisplayNamingUnits in place and then renumber SchemeIndex. When UseSeparators is on, separators
 * sit between content units, and deletion assumes that alternating layout.
 */
using RalveZo.Common.Extensions;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.LanguageConverter;
using RalveZo.Glyph.Core.Logger;
using RalveZo.Glyph.Core.Settings.NamingScheme;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ViewModels;
using RalveZo.Glyph.UI.ViewModels.Revit;
using RalveZo.Glyph.UI.ViewModels.Settings.NamingSettings.NamingUnits;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace RalveZo.Glyph.UI.ViewModels.Settings.NamingSettings
{
    public class NamingSchemeViewModel
    {
        /// <summary>
        /// CategoryElementId is compared with this value to choose the scope-box handling of
        /// parameter names.
        /// </summary>
        private const int ScopeBoxesCategoryId = -2006000;
        /// <summary>
        /// Parameter id given to the extra level-name parameter that is appended for scope boxes.
        /// </summary>
        private const int LevelNameParameterId = -1008000;

        public int CategoryElementId { get; private set; }

        public ObservableCollection<NamingUnitViewModel> DisplayNamingUnits { get; private set; } =
            new ObservableCollection<NamingUnitViewModel>();

        public ObservableCollection<ParameterViewModel> SelectableParametersForNaming { get; set; }

        public bool UseSeparators { get; set; }
        public string Separator { get; set; }
        public bool AllCaps { get; set; }

        public ICommand AddParameterNamingUnitCommand { get; }

        public ICommand AddCustomNamingUnitCommand { get; }
        public ICommand DeleteNamingUnitCommand { get; }
        public ICommand AddSeparatorsCommand { get; }
        public ICommand DeleteSeparatorsCommand { get; }
        public ICommand UpdateSeparatorsCommand { get; }

        /// <summary>
        /// RefreshParameterViewModels must run before UpdateDisplayNamingUnits, because the latter
        /// looks parameters up in SelectableParametersForNaming, which is still null before the
        /// refresh.
        /// </summary>
        public NamingSchemeViewModel(NamingScheme setting)
        {
            UseSeparators = setting.UseSeparators;
            CategoryElementId = setting.CategoryEnum;
            RefreshParameterViewModels();
            DisplayNamingUnits = UpdateDisplayNamingUnits(setting.GetNamingSchemeUnits());
            UpdateNamingSchemeIndices();
            AllCaps = setting.AllCaps;

            AddParameterNamingUnitCommand = new RelayCommand(x => AddParameterNamingUnit());
            AddCustomNamingUnitCommand = new RelayCommand(x => AddCustomUserNamingUnit("Custom"));
            DeleteNamingUnitCommand = new RelayCommand(DeleteNamingUnit);
            AddSeparatorsCommand = new RelayCommand(x => AddSeparators());
            DeleteSeparatorsCommand = new RelayCommand(x => RemoveSeparators());
            UpdateSeparatorsCommand = new RelayCommand(x => UpdateSeparators());
        }

        /// <summary>
        /// Builds view models from model units in their stored order. A parameter unit whose id
        /// matches no selectable parameter is skipped without notice, and a unit of any other type
        /// yields no view model.
        /// </summary>
        private ObservableCollection<NamingUnitViewModel> UpdateDisplayNamingUnits(IList<INamingUnit> baseNamingUnits)
        {
            var collection = new ObservableCollection<NamingUnitViewModel>();
            foreach (var namingUnit in baseNamingUnits)
            {
                NamingUnitViewModel vm = null;
                if (namingUnit is ParameterNamingUnit p)
                {
                    
                    var param = SelectableParametersForNaming.FirstOrDefault(x => x.ParameterId.Equals(p.ParameterId));
                    if (param == null) continue;
                    vm = new ParameterNamingUnitViewModel(this, param);
                }

                else if (namingUnit is UserNamingUnit u)
                {
                    if (u.IsSeparator)
                    {
                        vm = new SeparatorNamingUnitViewModel(this, u.Value);
                    }
                    else
                    {
                        vm = new CustomValueNamingUnitViewModel(this, u.Value);
                    }
                }

                if (vm != null)
                {
                    collection.Add(vm);
                }
            }

            return collection;
        }

        /// <summary>
        /// Reloads the category's parameters sorted by name. It reuses the existing collection when
        /// there is one, so observers see Clear/Add notifications instead of a replaced reference.
        /// </summary>
        public void RefreshParameterViewModels()
        {
            var parameters = ParameterViewModelBuilder.GetParameterViewModelsForCategory(CategoryElementId).OrderBy(x => x.ParameterName).ToList();
            if (SelectableParametersForNaming == null)
            {
                SelectableParametersForNaming = new ObservableCollection<ParameterViewModel>(parameters);
            }
            else
            {
                SelectableParametersForNaming.Clear();
                foreach (var parameter in parameters) SelectableParametersForNaming.Add(parameter);
            }
            // First throws if no parameter is named exactly NameString(). The rename changes the
            // ParameterViewModel instance itself.
            if (CategoryElementId == ScopeBoxesCategoryId && SelectableParametersForNaming.Count > 0)
            {   
                // First rename "Name" to "Scope Box - Name"
                // Then add "Level - Name"

                var nameString = LanguageConverter.NameString();
                var scopeBox = LanguageConverter.ScopeBoxString();
                var level = LanguageConverter.LevelString();

                var name = SelectableParametersForNaming.First(p => p.ParameterName == nameString);
                name.ParameterName = scopeBox + " - " + (name.ParameterName);
                // This entry is added after sorting, so it always sits at the end of the list
                // rather than in alphabetical place.
                SelectableParametersForNaming.Add(new ParameterViewModel(CategoryElementId , level + " - " + nameString, LevelNameParameterId, true, false, true, Autodesk.Revit.DB.StorageType.String));
            }
        }

        /// <summary>
        /// Writes the view models back as model units in display order. A separator becomes a
        /// UserNamingUnit with IsSeparator set, and view models of any other type are left out.
        /// </summary>
        public NamingScheme GetScheme()
        {
            var setting = new NamingScheme(CategoryElementId);
            setting.UseSeparators = UseSeparators;
            setting.CategoryEnum = CategoryElementId;
            setting.AllCaps = AllCaps;
            IList<INamingUnit> namingScheme = new List<INamingUnit>();
            
            foreach (var unit in DisplayNamingUnits)
            {
                if (unit is ParameterNamingUnitViewModel p)
                {
                    namingScheme.Add(new ParameterNamingUnit(p.ParameterId, p.ParameterName));
                    continue;
                }

                if (unit is CustomValueNamingUnitViewModel v)
                {
                    namingScheme.Add(new UserNamingUnit(v.Value));
                    continue;
                }

                if (unit is SeparatorNamingUnitViewModel s)
                {
                    namingScheme.Add(new UserNamingUnit(s.Value) {IsSeparator = true});
                }
            }

            setting.UpdateNamingScheme(namingScheme);
            return setting;
        }

        /// <summary>
        /// Copies the current Separator text into every separator unit on a thread-pool task, so
        /// the command returns before the update has run.
        /// </summary>
        private void UpdateSeparators()
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                foreach (var unit in DisplayNamingUnits)
                {
                    if (unit is SeparatorNamingUnitViewModel sep) sep.Value = Separator;
                }
            });
        }

        /// <summary>
        /// Rebuilds the list with one separator between content units, dropping existing separators
        /// first and defaulting a blank Separator to "_". For example, [A, B, C] becomes [A, _, B,
        /// _, C], and [A, _, B] becomes [A, _, B] again.
        /// </summary>
        public IList<NamingUnitViewModel> AddSeparators()
        {
            if (string.IsNullOrWhiteSpace(Separator))
            {
                Separator = "_";
            }

            UseSeparators = true;
            IList<NamingUnitViewModel> namingUnitViewModels = new List<NamingUnitViewModel>();
            foreach (var vm in DisplayNamingUnits)
            {
                if (!(vm is SeparatorNamingUnitViewModel))
                {
                    namingUnitViewModels.Add(vm);
                    // This leaves out a separator after the unit that is last in the current
                    // collection.
                    if (!vm.Equals(DisplayNamingUnits.Last()))
                        namingUnitViewModels.Add(new SeparatorNamingUnitViewModel(this, Separator));
                }
            }

            UpdateNamingScheme(namingUnitViewModels);
            return namingUnitViewModels;
        }

        /// <summary>
        /// Keeps only content units in their current order and turns the separator flag off.
        /// </summary>
        public void RemoveSeparators()
        {
            IList<NamingUnitViewModel> namingUnitViewModels = new List<NamingUnitViewModel>();
            foreach (var vm in DisplayNamingUnits)
            {
                if (!(vm is SeparatorNamingUnitViewModel))
                {
                    namingUnitViewModels.Add(vm);
                }
            }

            UseSeparators = false;
            UpdateNamingScheme(namingUnitViewModels);
        }

        /// <summary>
        /// Takes a fresh parameter list from the builder, in builder order, and adds the first
        /// parameter not already held by a parameter unit. If every parameter is in use, nothing is
        /// added.
        /// </summary>
        public void AddParameterNamingUnit()
        {
            try
            {
                var nextAvailableParam = ParameterViewModelBuilder.GetParameterViewModelsForCategory(CategoryElementId)
                    .FirstOrDefault(
                        p => !DisplayNamingUnits.Where(d => d is ParameterNamingUnitViewModel)
                            .Cast<ParameterNamingUnitViewModel>().Select(n => n.Parameter).Contains(p));
                
                if (nextAvailableParam == null) return;

                // Applies the same scope-box prefix as RefreshParameterViewModels to this
                // parameter, which comes straight from the builder rather than from
                // SelectableParametersForNaming.
                if(CategoryElementId == ScopeBoxesCategoryId && 
                   SelectableParametersForNaming.Count > 0 &&
                   nextAvailableParam.ParameterName == LanguageConverter.NameString())
                {
                    nextAvailableParam.ParameterName =
                        LanguageConverter.ScopeBoxString() + " - " + nextAvailableParam.ParameterName;
                }

                var vm = new ParameterNamingUnitViewModel(this, nextAvailableParam);
                AddNamingUnit(vm);
            }
            catch (Exception e)
            {
                // Errors are logged and shown in a snackbar rather than thrown out of the command.
                GlyphLogger.Log(new AppLog()
                {
                    Status = Status.Failed,
                    AppAction = AppAction.AddingNamingParameter,
                    Notes = e.ToString()
                });
                MainWindow.OpenSnackBar("Adding parameter naming field failed. See app logs for more details.", ReportType.Fail);
            }
            
        }

        public void AddCustomUserNamingUnit(string s)
        {
            try
            {
                var vm = new CustomValueNamingUnitViewModel(this, s);
                AddNamingUnit(vm);
            }
            catch (Exception e)
            {
                GlyphLogger.Log(new AppLog()
                {
                    Status = Status.Failed,
                    AppAction = AppAction.AddingNamingParameter,
                    Notes = e.ToString()
                });
                MainWindow.OpenSnackBar("Adding custom naming field failed. See app logs for more details.", ReportType.Fail);
            }
        }

        /// <summary>
        /// The last remaining unit is never deleted. With separators, deleting the first unit also
        /// removes the separator after it at index 1, and deleting any other unit removes the entry
        /// just before it. For example, deleting B from [A, _, B, _, C] first removes index 1,
        /// giving [A, B, _, C], and then B, giving [A, _, C].
        /// </summary>
        public void DeleteNamingUnit(object parameter)
        {
           
            try
            {
                if (parameter is NamingUnitViewModel vm && DisplayNamingUnits.Count > 1)
                {
                    if (UseSeparators && !string.IsNullOrWhiteSpace(Separator))
                    {
                        if (vm.Equals(DisplayNamingUnits.FirstOrDefault()))
                        {
                            DisplayNamingUnits.RemoveAt(1);
                        }
                        else
                        {
                            var vmIndex = DisplayNamingUnits.IndexOf(vm) - 1;
                            DisplayNamingUnits.RemoveAt(vmIndex);
                        }
                    }

                    DisplayNamingUnits.Remove(vm);
                    UpdateNamingSchemeIndices();
                }
            }
            catch (Exception e)
            {
                GlyphLogger.Log(new AppLog()
                {
                    Status = Status.Failed,
                    AppAction = AppAction.DeletingNamingParameter,
                    Notes = e.ToString()
                });
                MainWindow.OpenSnackBar("Deleting naming field failed. See app logs for more details.", ReportType.Fail);
            }

        }

        /// <summary>
        /// Replaces the contents of the existing collection in place rather than assigning a new
        /// one, then renumbers.
        /// </summary>
        public void UpdateNamingScheme(IList<NamingUnitViewModel> units)
        {
            DisplayNamingUnits.Clear();
            foreach (var vm in units)
            {
                DisplayNamingUnits.Add(vm);
            }

            UpdateNamingSchemeIndices();
        }

        /// <summary>
        /// Appends at the end. With separators on and a non-blank Separator, a separator goes in
        /// first so the new unit is not joined directly to the previous one.
        /// </summary>
        private void AddNamingUnit(NamingUnitViewModel vm)
        {
            if (vm != null)
            {
                if (UseSeparators && !string.IsNullOrWhiteSpace(Separator))
                {
                    DisplayNamingUnits.Add(new SeparatorNamingUnitViewModel(this, Separator));
                }

                DisplayNamingUnits.Add(vm);
                UpdateNamingSchemeIndices();
            }
        }

        /// <summary>
        /// Numbers the units 0 to n-1 in their current collection order; for example [A, _, B] gets
        /// 0, 1 and 2. The collection is then sorted by those indices.
        /// </summary>
        private void UpdateNamingSchemeIndices()
        {
            int index = 0;
            foreach (var vm in DisplayNamingUnits)
            {
                vm.SchemeIndex = index;
                index++;
            }

            DisplayNamingUnits.Sort(x => x.SchemeIndex);
        }

        /// <summary>
        /// Reloads parameters for the new category and then resets the units to NamingScheme's
        /// default naming. Any default parameter unit that is not among the new selectable
        /// parameters is dropped by UpdateDisplayNamingUnits.
        /// </summary>
        public void UpdateNamingSchemeCategoryAndNamingUnits(int newCategoryId)
        {
            CategoryElementId = newCategoryId;
            RefreshParameterViewModels();
            var units = NamingScheme.MakeDefaultNaming(TaskObject.Category, "Sheet")
                .GetNamingSchemeUnits();
            UpdateNamingScheme(UpdateDisplayNamingUnits(units));
            UpdateNamingSchemeIndices();
        }
    }
}
