/*
 * Derives the categories open to assembly schedules, either from the selected assemblies or from a
 * saved schedule set, by matching ids against the shared RevitStateViewModel category list. It
 * also keeps the AssemblySchedules collection consistent with them. New schedules are built with
 * default naming and the first schedule view template, or rebuilt from the saved set with its
 * naming and template where those can still be found. When the selection changes,
 * UpdateAvailableCategories drops schedules whose category is no longer used before replacing
 * AvailableCategories. Category ids that cannot be found in the shared list are logged and
 * skipped.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.Model.Utilities;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.State;
using RalveZo.Glyph.UI.ViewModel.ViewModels.Settings.NamingSettings;

namespace RalveZo.Glyph.UI.ViewModel.AssemblyScheduler
{
    public partial class AssemblySchedulerGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// Builds a list of categories used by the selected assemblies.
        /// </summary>
        public List<CategoryViewModel> BuildAvailableCategories(IList<ElementViewModel> assembliesSelected)
        {
            // Null input yields an empty list; the Contains check keeps each category once, in the
            // order first met across assemblies.
            var categories = new List<CategoryViewModel>();
            if (assembliesSelected == null) return categories;
            foreach (var assembly in assembliesSelected)
            {
                // A null assembly or a null category list adds nothing instead of throwing.
                var assemblyCategories = assembly?.AssemblyCategories ?? [];
                foreach (int categoryId in assemblyCategories)
                {
                    var category = RevitStateViewModel.Instance.Categories
                        .FirstOrDefault(x => x.ElementId.Equals(categoryId));
                    if (category is null) DebugLogger.Log("Category assembly not found");
                    else if (!categories.Contains(category))
                        categories.Add(category);
                }
            }

            return categories;
        }

        /// <summary>
        /// Builds a list of categories from the schedules of the given GlyphAssemblyScheduleSet.
        /// </summary>
        public List<CategoryViewModel> BuildAvailableCategories(GlyphAssemblyScheduleSet assemblyScheduleSet)
        {
            var categories = new List<CategoryViewModel>();
            // The set and its schedule list are dereferenced directly, so both must be non-null
            // here.
            foreach (var schedule in assemblyScheduleSet.GlyphAssemblySchedules)
            {
                var category = RevitStateViewModel.Instance.Categories
                    .FirstOrDefault(x => x.ElementId.Equals(schedule.CategoryId));
                if (category is null) DebugLogger.Log("Category assembly not found");
                else if (!categories.Contains(category))
                    categories.Add(category);
            }

            return categories;
        }

        public void AddAssemblySchedule()
        {
            // This guard is needed because the next line reads ElementId from the first element,
            // which would throw on an empty list.
            if (!AvailableCategories.Any())
            {
                DebugLogger.Log("No available categories for schedule creation");
                return;
            }

            var firstCategory = AvailableCategories.FirstOrDefault().ElementId;
            // The id is resolved again against the shared list so that the schedule holds that
            // instance; if the category is gone, nothing is added.
            var category = RevitStateViewModel.Instance.Categories.FirstOrDefault(x => x.ElementId.Equals(firstCategory));
            if (category == null)
            {
                DebugLogger.Log("Category not found for schedule set entry");
                return;
            }
            // A fresh default naming scheme gets the fixed user unit "Schedule", whereas
            // CreateDefaultAssemblySchedules uses the category name.
            var namingScheme = NamingSchemeUtil.CreateDefaultNamingSchemeSetting(TaskObject.Assembly);
            namingScheme.AddUserUnit("Schedule");
            // This takes the first schedule view template, or null if there is none.
            var viewTemplateSelected = RevitStateViewModel.Instance.ViewTemplates.FirstOrDefault(x => x.IsScheduleViewTemplate);
            var assemblySchedule = new AssemblyScheduleViewModel(category.ElementId)
            {
                SelectedCategory = category,
                NamingScheme = new NamingSchemeViewModel(namingScheme),
                ViewTemplateSelected = viewTemplateSelected
            };
            AssemblySchedules.Add(assemblySchedule);
        }

        public void RemoveAssemblySchedule(AssemblyScheduleViewModel schedule)
        {
            // Removing a schedule that is not in the collection leaves the collection unchanged.
            AssemblySchedules.Remove(schedule);
        }

        /// <summary>
        /// Returns the number of AssemblySchedules that have been removed.
        /// </summary>
        public int UpdateAvailableCategories(IList<ElementViewModel> selectedElementViewModels)
        {
            // Build Categories used by assemblies
            var updatedCategories = BuildAvailableCategories(selectedElementViewModels);
            
            // Remove schedules using categories no longer in use
            var schedulesToRemove = AssemblySchedules
                .Where(s => !updatedCategories.Any(c => c.ElementId == s.CategoryId))
                .ToList();
            // Removal walks a ToList snapshot, so the collection is not changed while the query
            // still enumerates it. For example, with schedules for categories 5 and 7 and a
            // selection now using only 5, the schedule for 7 is removed and 1 is returned.
            foreach (var schedule in schedulesToRemove)
            {
                AssemblySchedules.Remove(schedule);
            }

            AvailableCategories = updatedCategories;
            // Returns zero when every existing schedule still matches a used category.
            return schedulesToRemove.Count;
        }

        private ObservableCollection<AssemblyScheduleViewModel> CreateAssemblySchedulesBasedOnGlyphAssemblyScheduleSet()
        {
            var schedules = new ObservableCollection<AssemblyScheduleViewModel>();
            // This needs _assemblyScheduleSet to be assigned; saved entries keep their order in
            // the result.
            foreach (var glyphSchedule in _assemblyScheduleSet.GlyphAssemblySchedules)
            {
                var category = RevitStateViewModel.Instance.Categories.FirstOrDefault(x => x.ElementId.Equals(glyphSchedule.CategoryId));
                // Entries whose category is missing are dropped, so the result can be shorter than
                // the saved set.
                if (category is null) DebugLogger.Log("Category not found for schedule set entry");
                else
                {
                    // A saved naming scheme is reused when present; otherwise a default one is
                    // built without adding a user unit.
                    var namingScheme = glyphSchedule.ViewNaming ?? NamingSchemeUtil.CreateDefaultNamingSchemeSetting(TaskObject.Assembly);
                    var viewTemplateSelected = RevitStateViewModel.Instance.ViewTemplates
                        .FirstOrDefault(x => (x.IsScheduleViewTemplate && x.UniqueId == glyphSchedule.ViewTemplate));
                    // If the saved template's UniqueId no longer matches a schedule template, this
                    // falls back to the first schedule template, which may still be null.
                    if (viewTemplateSelected == null) viewTemplateSelected = RevitStateViewModel.Instance.ViewTemplates
                        .FirstOrDefault(x => x.IsScheduleViewTemplate);
                    var assemblySchedule = new AssemblyScheduleViewModel(category.ElementId)
                    {
                        SelectedCategory = category,
                        NamingScheme = new NamingSchemeViewModel(namingScheme),
                        ViewTemplateSelected = viewTemplateSelected
                    };
                    schedules.Add(assemblySchedule);
                }
            }

            return schedules;
        }
        private ObservableCollection<AssemblyScheduleViewModel> CreateDefaultAssemblySchedules()
        {
            var schedules = new ObservableCollection<AssemblyScheduleViewModel>();
            // Builds one schedule per available category, with the user unit "<name> Schedule",
            // such as "Walls Schedule"; no available categories gives an empty collection.
            foreach (var category in AvailableCategories)
            {
                var namingScheme = NamingSchemeUtil.CreateDefaultNamingSchemeSetting(TaskObject.Assembly);
                namingScheme.AddUserUnit($"{category.Name} Schedule");
                var viewTemplateSelected = RevitStateViewModel.Instance.ViewTemplates.FirstOrDefault(x => x.IsScheduleViewTemplate);
                var assemblySchedule = new AssemblyScheduleViewModel(category.ElementId)
                {
                    SelectedCategory = category,
                    NamingScheme = new NamingSchemeViewModel(namingScheme),
                    ViewTemplateSelected = viewTemplateSelected
                };
                schedules.Add(assemblySchedule);
            }

            return schedules;
        }
    }
}
