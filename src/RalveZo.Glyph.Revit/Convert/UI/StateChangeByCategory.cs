namespace RalveZo.Glyph.Revit.Convert.UI
{
    public class StateChangeByCategory
    {
        public int CategoryId { get; }

        public StateChangeByCategory(int categoryId)
        {
            CategoryId = categoryId;
        }
    }
}
