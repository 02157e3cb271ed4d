/*
 * View template item that records the view type name and whether the template belongs to a
 * schedule.
 */
namespace RalveZo.Glyph.UI.ViewModel.Revit.Views
{
    public partial class ViewTemplateViewModel : RevitViewViewModel
    {
        /// <summary>
        /// The flag is set after the base constructor has already set it to false.
        /// </summary>
        public ViewTemplateViewModel(string templateName, int elementId, string uniqueId, string viewTypeName, bool isScheduleViewTemplate = false) : base(templateName, elementId, uniqueId)
        {
            ViewTypeName = viewTypeName;
            IsScheduleViewTemplate = isScheduleViewTemplate;
        }



        public override string ToString()
        {
            return ElementName;
        }


        /// <summary>
        /// Compares ElementId only, and GetHashCode returns the same id.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ViewTemplateViewModel v)
                return v.ElementId.Equals(ElementId);
            return false;
        }

        public override int GetHashCode()
        {
            return ElementId;
        }
    }
}
