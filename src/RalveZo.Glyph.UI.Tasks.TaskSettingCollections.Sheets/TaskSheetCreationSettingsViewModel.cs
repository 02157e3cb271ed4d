/*
 * Edits the settings for a sheet-creation task and turns them back into a SheetCreationSettings.
 * The constructor reads the stored settings and the current Revit state from
 * RevitStateViewModel.Instance. It moves the starting sheet number past numbers already in use,
 * finds the title block by UniqueId, and replays the saved parameter filters. The bindable
 * properties raise change notifications only when their value really changes. GenericTaskClicked
 * strips parameter-driven naming units from the naming scheme. GetCommandSettings writes the
 * edited state back out, or returns null when no sheet number is set.
 */
using RalveZo.Common.UI.Commands;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Core.CommandSettings;
using RalveZo.Glyph.Core.CommandSettings.Sheets;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.Models;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ParameterSetter;
using RalveZo.Glyph.UI.State;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Glyph.UI.ViewModels.Revit.Views;
using RalveZo.Glyph.UI.ViewModels.Settings.NamingSettings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Sheets
{
    public class TaskSheetCreationSettingsViewModel : BaseCommandSettingViewModel
    {
        private string _sheetNumber;
        private TitleBlockTypeViewModel _titleBlockType;
        /// <summary>
        /// Sheet numbers that exist when the constructor runs. The list is filled once and read
        /// only in the constructor, so sheets added later in Revit are not seen here.
        /// </summary>
        private IList<string> takenSheetNumbers;
        private int _numberOfSheets;
        private int _numberOfSheetsPerElement;
        private bool _isGenericCreation;
        private bool _useAsGenericTask;
        private ParameterSetterViewModel _parameterSetterViewModel;

        public string SheetNumber
        {
            get
            {
                return this._sheetNumber;
            }
            set
            {
                TaskSheetCreationSettingsViewModel creationSettingsViewModel = this;
                string sheetNumber = this._sheetNumber;
                string input = value;
                // The comparison is ordinal, so changing only the case ("a101" to "A101") counts
                // as a change and notifies. The same text, or null replaced by null, returns
                // without raising PropertyChanged.
                if (string.Equals(sheetNumber, input, StringComparison.Ordinal))
                    return;
                this._sheetNumber = input;
                creationSettingsViewModel.OnPropertyChanged("SheetNumber");
            }
        }

        public NamingSchemeViewModel NamingScheme { get; }

        public TitleBlockTypeViewModel TitleBlockType
        {
            get
            {
                return this._titleBlockType;
            }
            set
            {
                TaskSheetCreationSettingsViewModel creationSettingsViewModel = this;
                TitleBlockTypeViewModel titleBlockType = creationSettingsViewModel._titleBlockType;
                TitleBlockTypeViewModel newValue = value;
                // object.Equals returns true for two nulls and otherwise uses the first instance's
                // Equals. Re-selecting an equal title block therefore raises no notification.
                if (object.Equals((object)titleBlockType, (object)newValue))
                    return;
                this._titleBlockType = newValue;
                creationSettingsViewModel.OnPropertyChanged("TitleBlockType");
            }
        }

        public int NumberOfSheets
        {
            get
            {
                return this._numberOfSheets;
            }
            set
            {
                TaskSheetCreationSettingsViewModel creationSettingsViewModel = this;
                int numberOfSheets = creationSettingsViewModel._numberOfSheets;
                int num = value;
                // Plain integer comparison. Any new count, including zero or a negative value, is
                // stored and notified, because this setter does no range check.
                if (numberOfSheets == num)
                    return;
                this._numberOfSheets = num;
                creationSettingsViewModel.OnPropertyChanged("NumberOfSheets");
            }
        }

        public int NumberOfSheetsPerElement
        {
            get
            {
                return this._numberOfSheetsPerElement;
            }
            set
            {
                TaskSheetCreationSettingsViewModel creationSettingsViewModel = this;
                int sheetsPerElement = creationSettingsViewModel._numberOfSheetsPerElement;
                int num = value;
                if (sheetsPerElement == num)
                    return;
                this._numberOfSheetsPerElement = num;
                creationSettingsViewModel.OnPropertyChanged("NumberOfSheetsPerElement");
            }
        }

        public bool IsGenericCreation
        {
            get
            {
                return this._isGenericCreation;
            }
            set
            {
                TaskSheetCreationSettingsViewModel creationSettingsViewModel = this;
                bool isGenericCreation = this._isGenericCreation;
                bool flag = value;
                // Raising the event only on a real change keeps bindings from re-entering this
                // setter in a loop.
                if (isGenericCreation == flag)
                    return;
                this._isGenericCreation = flag;
                creationSettingsViewModel.OnPropertyChanged("IsGenericCreation");
            }
        }

        public bool UseAsGenericTask
        {
            get
            {
                return this._useAsGenericTask;
            }
            set
            {
                TaskSheetCreationSettingsViewModel creationSettingsViewModel = this;
                bool useAsGenericTask = this._useAsGenericTask;
                bool flag = value;
                if (useAsGenericTask == flag)
                    return;
                this._useAsGenericTask = flag;
                creationSettingsViewModel.OnPropertyChanged("UseAsGenericTask");
            }
        }

        public ParameterSetterViewModel ParameterSetterViewModel
        {
            get
            {
                return this._parameterSetterViewModel;
            }
            set
            {
                TaskSheetCreationSettingsViewModel creationSettingsViewModel = this;
                ParameterSetterViewModel setterViewModel = this._parameterSetterViewModel;
                ParameterSetterViewModel newValue = value;
                if (object.Equals((object)setterViewModel, (object)newValue))
                    return;
                this._parameterSetterViewModel = newValue;
                creationSettingsViewModel.OnPropertyChanged("ParameterSetterViewModel");
            }
        }

        public ICommand GenericTaskClicked { get; }

        public TaskSheetCreationSettingsViewModel
            (
                SheetCreationSettings createSettings,
                TaskObject            taskObject
            )
        {
            // Flattens every SheetViewModel in the shared Revit state into a list of plain
            // sheet-number strings. The uniqueness check below uses this list.
            this.takenSheetNumbers
                = (IList<string>)((System.Collections.IEnumerable)
                                    State.RevitStateViewModel.Instance.Sheets)
                                  .Cast<SheetViewModel>().Select<SheetViewModel, string>
                                    (
                                        (Func<SheetViewModel, string>)(s => s.SheetNumber)).ToList<string>();

            // Only TaskObject.Category gives generic creation. Every other task object leaves it
            // false. The flag is not written back by GetCommandSettings, so it is derived again on
            // each load.
            this.IsGenericCreation = taskObject == TaskObject.Category;

            // These go through the property setters, so each one raises its own change
            // notification while the object is being built.
            this.UseAsGenericTask   = createSettings.UseAsGenericTask;
            this.NumberOfSheets     = createSettings.NumberOfSheets;
            this.NumberOfSheetsPerElement= createSettings.NumberOfSheetsPerElement;
            var sheetNumber         = createSettings.SheetNumber;

            // Each pass replaces the number with the result of StringUtil.IncrementAlphanumString
            // and stops at the first value that is not taken. Ending the loop depends on that
            // helper eventually producing a free value. A null stored number passes through
            // unchanged unless the list holds a null.
            if (this.takenSheetNumbers.Contains(sheetNumber))
            {
                while (takenSheetNumbers.Contains(sheetNumber))
                {
                    sheetNumber = StringUtil.IncrementAlphanumString(sheetNumber);
                }
            }

            // Assigned after the adjustment, so the UI shows the free number and not the stored
            // one.
            this.SheetNumber = sheetNumber;

            // Looks for the title block whose UniqueId matches the saved one.
            this.TitleBlockType = ((System.Collections.IEnumerable)RevitStateViewModel.Instance.TitleBlocks)
                                          .Cast<TitleBlockTypeViewModel>()
                                          .FirstOrDefault<TitleBlockTypeViewModel>
                                           (
                                               (Func<TitleBlockTypeViewModel, bool>)(x => x.UniqueId.Equals(createSettings.TitleBlockTypeUniqueId)));

            // The saved title block is gone or was never set, so the first title block in the
            // project is used. The property stays null when the project has no title blocks.
            if (this.TitleBlockType == null)
            {
                this.TitleBlockType = ((System.Collections.IEnumerable)
                                       State.RevitStateViewModel.Instance.TitleBlocks)
                      .Cast<TitleBlockTypeViewModel>().FirstOrDefault<TitleBlockTypeViewModel>();
            }

            // Built once from the saved naming. It has no setter, so the instance that
            // GenericTask_Clicked edits is the same one GetCommandSettings reads.
            this.NamingScheme
                = new NamingSchemeViewModel(createSettings.SheetNaming);
            // A fresh setter for the sheet category. The saved filters are then replayed into it.
            this.ParameterSetterViewModel
                = new ParameterSetterViewModel(EnumToIntConverter.SheetCategoryEnum);

            // A filter is restored only if its parameter name appears among the parameters
            // selectable for filtering. Filters for parameters that are no longer offered are
            // dropped here, so the next save no longer contains them.
            if (createSettings.ParameterSetter != null
                 && createSettings.ParameterSetter.Filters.Any())
            {
                foreach (var parameter in createSettings.ParameterSetter.Filters)
                {
                    if (this.ParameterSetterViewModel.SelectableParametersForFiltering.Any(x =>
                                                                                                 x.ParameterName
                                                                                                     .Equals
                                                                                                         (parameter
                                                                                                              .ParameterName)))
                    {
                        this.ParameterSetterViewModel.AddParameterSet
                            (
                                parameter.CategoryId,
                                parameter.ParameterName,
                                parameter.Input
                            );
                    }
                }
            }

            // Created last, after NamingScheme exists, because the handler reads it.
            this.GenericTaskClicked
                = new RelayCommand(this.GenericTask_Clicked);
        }

        /// <summary>
        /// Runs only while UseAsGenericTask is true. It removes every ParameterNamingUnitViewModel
        /// from the displayed naming units. If that leaves the scheme empty, it adds a single
        /// custom-value unit, "GENERIC LABEL", so the name still has content. Clearing the flag
        /// does not bring the removed units back. Any exception is caught and ignored, and no
        /// message is shown.
        /// </summary>
        private void GenericTask_Clicked
            (
                object o
            )
        {
            try
            {
                if (!UseAsGenericTask)
                {
                    return;
                }

                // Matches are gathered first and removed in a second loop. Removing them inside
                // the first loop would change DisplayNamingUnits while it is being enumerated.
                var paramvm
                    = new List<RalveZo.Glyph.UI.ViewModels.Settings.NamingSettings.NamingUnits.NamingUnitViewModel>();

                foreach (var vm in NamingScheme
                                   .DisplayNamingUnits)
                {
                    if (vm is
                        RalveZo.Glyph.UI.ViewModels.Settings.NamingSettings.NamingUnits.
                            ParameterNamingUnitViewModel)
                    {
                        paramvm.Add(vm);
                    }
                }

                foreach (var param in paramvm)
                {
                    NamingScheme.DisplayNamingUnits
                                .Remove(param);
                }

                // Example: a scheme of [parameter unit, parameter unit] becomes empty and then
                // gets the one custom label. A scheme of [custom text, parameter unit] keeps only
                // its custom text.
                if (NamingScheme.DisplayNamingUnits.Count == 0)
                {
                    NamingScheme.DisplayNamingUnits
                                .Add
                                (
                                    new
                                       RalveZo.Glyph.UI.ViewModels.Settings.NamingSettings.NamingUnits.
                                       CustomValueNamingUnitViewModel(NamingScheme, "GENERIC LABEL")
                                );
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Returns null when SheetNumber is null, empty or only whitespace, so no settings are
        /// produced without a starting number.
        /// </summary>
        protected override IGlyphTaskSettings GetCommandSettings()
        {
            if (!string.IsNullOrWhiteSpace(this.SheetNumber))
            {
                // One GlyphFilter per parameter set. ParameterName is null when a set has no
                // parameter chosen, and such a filter is still written.
                var parameterFilterSet
                    = new GlyphFilterSet
                    {
                        Filters = this.ParameterSetterViewModel.ParameterSets
                                        .Select(f => new GlyphFilter
                                        {
                                            CategoryId    = f.Category,
                                            ParameterName = f.CurrentParameter?.ParameterName,
                                            Input         = f.CurrentUserInput
                                        }).ToList()
                    };

                // The sheet number stored here is the adjusted, currently free value, not the one
                // originally loaded.
                var createSettings
                    = new SheetCreationSettings
                      {
                          SheetNumber            = this.SheetNumber,
                          SheetNaming            = this.NamingScheme.GetScheme(),
                          NumberOfSheets         = this.NumberOfSheets,
                          NumberOfSheetsPerElement= this.NumberOfSheetsPerElement,
                          ParameterSetter = parameterFilterSet,
                          UseAsGenericTask = this.UseAsGenericTask
                      };

                // With no title block selected, TitleBlockTypeUniqueId keeps whatever default
                // SheetCreationSettings gives it.
                if (this.TitleBlockType != null)
                {
                    createSettings.TitleBlockTypeUniqueId = this.TitleBlockType.UniqueId;
                }

                return createSettings;
            }

            return null;
        }
    }
}
