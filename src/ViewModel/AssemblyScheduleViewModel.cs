/*
 * Holds a schedule view model tied to one category id; callers set the selected category, naming
 * scheme and view template through object initializers.
 */
using System.Runtime.CompilerServices;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.ViewModels.Settings.NamingSettings;

namespace RalveZo.Glyph.UI.ViewModel.AssemblyScheduler
{
    public partial class AssemblyScheduleViewModel : BaseViewModel
    {
        public AssemblyScheduleViewModel(int categoryId)
        {
            CategoryId = categoryId;
        }
    }
}
