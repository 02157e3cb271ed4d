/*
 * Base for every task-settings view-model: it exposes the built model through CommandSettings,
 * which runs the subclass's GetCommandSettings override each time it is read. Because the property
 * is computed, each read builds a fresh settings object from the current form state. Read it once
 * and keep the result rather than comparing separate reads.
 */
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.AssemblyScheduler;
using RalveZo.Glyph.UI.ViewModel.ParameterSetter;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.Revit.Views;
using RalveZo.Glyph.UI.ViewModel.State;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.UI.ViewModel.Tasks;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections;
using Parameter = RalveZo.Glyph.UI.ViewModel.Revit.ParameterViewModel;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.CommandSettings.Views;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections
{
    public abstract partial class BaseCommandSettingViewModel: BaseViewModel, ITaskSettingViewModelCollection
    {
        public IGlyphTaskSettings CommandSettings => GetCommandSettings();

        /// <summary>
        /// The constructor is protected, so only subclasses create instances.
        /// </summary>
        protected BaseCommandSettingViewModel()
        {
        }
        
        
    }
}
