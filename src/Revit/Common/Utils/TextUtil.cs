/*
 * Finds text note type ids in a document, either by exact case-sensitive name (null when none
 * matches) or as the first one the collector yields.
 */
using System.Linq;
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Annotations
{
    public static class TextUtil
    {
        public static ElementId GetTextNoteTypeByName(Document doc, string name)
        {
            FilteredElementCollector filteredElements = new FilteredElementCollector(doc);
            var textTypes = filteredElements.OfClass(typeof(TextNoteType)).ToElementIds();

            foreach (ElementId id in textTypes)
            {
                if (doc.GetElement(id) is TextNoteType currentTextType && currentTextType.Name == name)
                {
                    return id;
                }
            }

            return null;
        }
        public static ElementId GetDefaultTextNoteType(Document doc)
        {
            FilteredElementCollector filteredElements = new FilteredElementCollector(doc);
            // Returns the collector's first TextNoteType rather than a setting read from the
            // document. First throws when the document has no text note types.
            return filteredElements.OfClass(typeof(TextNoteType)).ToElementIds().First();
        }
    }
}
