/*
 * View model for a view template that also records the view type name. Only another
 * ViewTemplateViewModel with the same id counts as equal, narrower than the base equality.
 */
namespace RalveZo.Glyph.UI.ViewModels.Revit.Views
{
    public class ViewTemplateViewModel : RevitViewViewModel
    {
        /// <summary>
        /// Fixed at construction and not part of equality.
        /// </summary>
        public string ViewTypeName { get; }

        public ViewTemplateViewModel(string templateName, int elementId, string uniqueId, string viewTypeName) : base(templateName, elementId, uniqueId)
        {
            ViewTypeName = viewTypeName;
        }
        
        public override string ToString()
        {
            return ElementName;
        }

        public override bool Equals(object obj)
        {
            if (obj is ViewTemplateViewModel vm)
            {
                return vm.ElementId.Equals(ElementId);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return ElementId;
        }
    }
}
