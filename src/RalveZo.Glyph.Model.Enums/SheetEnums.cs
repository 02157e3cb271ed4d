namespace RalveZo.Glyph.Model.Enums
{
    public enum ZoneViewItemType
    {
        None,
        Any,
        Views,
        Legend,
        Schedule
    }

    public enum ZoneArrangeOrientation
    {
        Rows,
        Columns
    }

    public enum AnchorPoint
    {
        TopLeft,
        TopCenter,
        TopRight,
        CenterLeft,
        Center,
        CenterRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }
}
