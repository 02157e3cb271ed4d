namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    /// <summary>
    /// A reference plane of family instances (FamilyInstanceReferenceType) that a dimension can measure to.
    /// </summary>
    public class ReferenceViewModel : BaseViewModel
    {
        public ReferenceViewModel(string name, int referenceEnum)
        {
            Name = name;
            ReferenceEnum = referenceEnum;
        }

        public string Name { get; set; }
        public int ReferenceEnum { get; }
        public bool IsSelected { get; set; }
    }
}
