namespace RalveZo.Glyph
{
    /// <summary>
    /// The Glyph tag orientation. It sits in the enclosing namespace so that the tag command, which also imports
    /// Autodesk.Revit.DB, reads a bare TagOrientation as this one and qualifies Revit's.
    /// </summary>
    public enum TagOrientation
    {
        Horizontal,
        Vertical
    }
}
