/*
 * Turns a stored assembly schedule set into the view models a settings page binds to. The
 * constructor keeps the set, builds the categories on offer from it, and then builds the schedule
 * rows. Each AssemblyScheduleViewModel carries a fixed category id together with the category,
 * naming scheme and view template picked for it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.ViewModels.Settings.NamingSettings;

namespace RalveZo.Glyph.UI.ViewModel.AssemblyScheduler
{
    /// <summary>
    /// The schedules a view task makes per assembly, built from the stored set.
    /// </summary>
    public partial class AssemblySchedulerGroupViewModel
    {
        private readonly GlyphAssemblyScheduleSet _assemblyScheduleSet;

        public AssemblySchedulerGroupViewModel(GlyphAssemblyScheduleSet assemblyScheduleSet)
        {
            // The set is stored before the two builders run, and the schedule builder takes no
            // argument.
            _assemblyScheduleSet = assemblyScheduleSet;
            AvailableCategories = BuildAvailableCategories(assemblyScheduleSet);
            AssemblySchedules = CreateAssemblySchedulesBasedOnGlyphAssemblyScheduleSet();
        }

        /// <summary>
        /// Observable, so a list bound to it follows schedules that are added or removed.
        /// </summary>
        public ObservableCollection<AssemblyScheduleViewModel> AssemblySchedules { get; set; }
        public List<CategoryViewModel> AvailableCategories { get; set; }
    }

    public partial class AssemblyScheduleViewModel
    {
        /// <summary>
        /// Read-only after construction, unlike SelectedCategory, which the user can change.
        /// </summary>
        public int CategoryId { get; }
        public CategoryViewModel SelectedCategory { get; set; }
        public NamingSchemeViewModel NamingScheme { get; set; }
        public ElementViewModel ViewTemplateSelected { get; set; }
    }
}
