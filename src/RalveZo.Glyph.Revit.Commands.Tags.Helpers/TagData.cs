using System.Collections.Generic;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.CommandSettings.Tags;

namespace RalveZo.Glyph.Revit.Commands.Tags.Helpers
{
    public enum ViewSides
    {
        Left,
        Right
    }

    /// <summary>
    /// A view and, per category to tag in it, the tags to make.
    /// </summary>
    public class ViewTagData
    {
        public View View { get; set; }
        public List<TagElementData> TagData { get; set; } = new List<TagElementData>();
    }

    /// <summary>
    /// One category to tag in a view: its settings and the elements that still need a tag.
    /// </summary>
    public class TagElementData
    {
        public Category Category { get; set; }
        public TagCreationSetting Settings { get; set; }
        public List<TagElement> TagElements { get; set; } = new List<TagElement>();
    }
}
