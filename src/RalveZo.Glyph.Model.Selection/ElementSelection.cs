namespace RalveZo.Glyph.Model.Selection
{
    /// <summary>
    /// An element picked in Revit, as the web page lists it.
    /// </summary>
    public class ElementSelection
    {
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public int CategoryId { get; set; }
    }
}
