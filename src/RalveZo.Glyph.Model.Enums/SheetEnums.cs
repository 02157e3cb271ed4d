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

    public enum SheetPackItemSetting
    {
        SingleItemPerSheet,
        MultipleItemsPerSheet
    }

    /// <summary>
    /// What happens to views that do not fit: a new sheet is made for them (the default), or they stay on the sheet outside the title block.
    /// </summary>
    public enum SheetPackOverflowSetting
    {
        CreateNewSheets,
        LeaveViewsOnSheet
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
