/*
 * Maps each naming unit view model to its template by runtime type. Parameter units, custom user
 * values and separators each have one template. Any other item returns null, so a new unit type
 * has no template from this selector until a case is added for it.
 */
using System.Windows;
using System.Windows.Controls;
using RalveZo.Glyph.UI.ViewModels.Settings.NamingSettings.NamingUnits;

namespace RalveZo.Glyph.UI.Helpers.TemplateSelectors
{
    public class NamingUnitDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ParameterUnitTemplate { get; set; }
        public DataTemplate CustomUserValueTemplate { get; set; }
        public DataTemplate SeparatorTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch (item)
            {
                case ParameterNamingUnitViewModel _:
                    return ParameterUnitTemplate;
                case CustomValueNamingUnitViewModel _:
                    return CustomUserValueTemplate;
                case SeparatorNamingUnitViewModel _:
                    return SeparatorTemplate;
            }
            return null;
        }
    }
}
