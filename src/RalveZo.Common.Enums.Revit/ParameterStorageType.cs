namespace RalveZo.Common.Enums.Revit
{
    /// <summary>
    /// The kind of value a parameter holds, apart from Revit's own StorageType.
    /// </summary>
    public enum ParameterStorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId
    }
}
