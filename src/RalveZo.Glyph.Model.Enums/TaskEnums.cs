namespace RalveZo.Glyph.Model.Enums
{
    /// <summary>
    /// What a task does.
    /// </summary>
    public enum ItemAction
    {
        Create,
        Dimension,
        Tag,
        Place,
        Import,
        Bundle
    }

    /// <summary>
    /// The kind of Revit object a task makes or works from.
    /// </summary>
    public enum TaskObject
    {
        NotSet,
        View,
        Sheet,
        Level,
        Room,
        ScopeBox,
        Category,
        Legend,
        Spreadsheet,
        Assembly,
        Element,
        ElementType,
        Parameter,
        Phase,
        Revision
    }

    /// <summary>
    /// Where a task's input elements come from: the model, or the output of the task before it in a bundle.
    /// </summary>
    public enum ElementSelectionOption
    {
        ExistingElements,
        ElementsPreviousTask
    }

    public enum UniqueElementSelection
    {
        UniqueElementsByType,
        UniqueElementsByFamily,
        UniqueElementsByMark,
        UniqueElementsByGeometry
    }

    public enum SelectionModeEnum
    {
        ByView,
        ByLine,
        LineByCategory
    }

    /// <summary>
    /// How a new view is made. The generations of the code name the plain new view differently; those names are one value here.
    /// </summary>
    public enum ViewCreationMode
    {
        NewView,
        Dependent,
        Callout,
        Independent = NewView,
        Duplicate = NewView,
        Template = NewView
    }

    /// <summary>
    /// The Glyph view kinds (Revit's own ViewType is Autodesk.Revit.DB.ViewType).
    /// </summary>
    public enum ViewType
    {
        None,
        All,
        Plan,
        ReflectedCeilingPlan,
        StructuralPlan,
        AreaPlan,
        Elevation,
        Section,
        Detail,
        ThreeD,
        DraftingViews,
        Schedule,
        Legend,
        AssemblyView,
        Assembly3DView
    }

    public enum ElevationDirection
    {
        Clockwise,
        CounterClockwise
    }

    public enum ElevationMarkerOption
    {
        SingleMarkerMultipleElevations,
        MultipleMarkersSingleElevation
    }

    public enum ViewOrientationEnum
    {
        Exterior,
        Interior
    }

    public enum ViewSortingOption
    {
        None,
        Ascending,
        Descending,
        NameAscending,
        NameDescending
    }

    /// <summary>
    /// The unit system of the project, as Glyph shows values in it.
    /// </summary>
    public enum RevitDisplayUnit
    {
        Imperial,
        Metric
    }

    /// <summary>
    /// The kind of value a parameter holds, as the Glyph filters and view models see it.
    /// </summary>
    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId,
        Invalid
    }

    public enum FilterEvaluator
    {
        Equals,
        DoesNotEqual,
        GreaterThan,
        LessThan,
        Contains,
        DoesNotContain,
        StartsWith,
        EndsWith
    }
}
