/*
 * Narrows a collection of element view models to the view family types for one Revit view type,
 * for use in a multi-binding. The first bound value must be the ObservableCollection and the last
 * the ViewType. The result is a default collection view over the elements whose ElementName
 * contains the localized family label followed by a colon.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.LanguageConverter;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.UI.Helpers.ValueConverters
{

    [ValueConversion(typeof(ObservableCollection<ElementViewModel>), typeof(CollectionViewSource))]
    public class GlyphViewTypeToViewFamilyTypeSourceConverter : IMultiValueConverter
    {
        //filters the given elements down to the view family types matching the given view type
        public object Convert(object[] values, Type targetType, object parameter,
           CultureInfo culture)
        {
            var collectionSource =values.FirstOrDefault() as ObservableCollection<ElementViewModel>;
            // If the first value is not the collection or the last is not a ViewType, the method
            // falls through to the final return and yields null.
            if (collectionSource != null)
            if (values.LastOrDefault() is ViewType viewType)
            {
                // All seven labels are built on every call, though only one is used. The appended
                // colon means a name matches only when the label is followed by a colon.
                var languageAdjustedFloorPlan = LanguageConverter.FloorPlanString() + ":";
                var languageAdjustedCeilingPlan = LanguageConverter.CeilingPlanString() + ":";
                var languageAdjustedStructuralPlan = LanguageConverter.StructuralPlanString() + ":";
                var languageAdjustedAreaPlan = LanguageConverter.AreaPlanString() + ":";
                var languageAdjustedElevation = LanguageConverter.ElevationString() + ":";
                var languageAdjustedSection = LanguageConverter.SectionString() + ":";
                var languageAdjustedThreeD = LanguageConverter.ThreeDViewString() + ":";

                // For example, ViewType.Section keeps only names that contain the section label
                // plus a colon. View types without a case here get a view over the whole,
                // unfiltered collection.
                return viewType switch
                {
                    ViewType.Plan => CollectionViewSource.GetDefaultView(collectionSource.Where(v => v.ElementName.Contains(languageAdjustedFloorPlan))),
                    ViewType.ReflectedCeilingPlan => CollectionViewSource.GetDefaultView(collectionSource.Where(v => v.ElementName.Contains(languageAdjustedCeilingPlan))),
                    ViewType.StructuralPlan => CollectionViewSource.GetDefaultView(collectionSource.Where(v => v.ElementName.Contains(languageAdjustedStructuralPlan))),
                    ViewType.AreaPlan => CollectionViewSource.GetDefaultView(collectionSource.Where(v => v.ElementName.Contains(languageAdjustedAreaPlan))),
                    ViewType.Elevation => CollectionViewSource.GetDefaultView(collectionSource.Where(v => v.ElementName.Contains(languageAdjustedElevation))),
                    ViewType.Section => CollectionViewSource.GetDefaultView(collectionSource.Where(v => v.ElementName.Contains(languageAdjustedSection))),
                    ViewType.ThreeD => CollectionViewSource.GetDefaultView(collectionSource.Where(v => v.ElementName.Contains(languageAdjustedThreeD))),
                    _ => CollectionViewSource.GetDefaultView(collectionSource)
                };
            }

            return null;
        }

        /// <summary>
        /// No reverse conversion is done; it returns null for any input.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter,
            CultureInfo culture)
        {
            return null;
        }
    }
}
