namespace RalveZo.Revit.Parameters.Shared
{
    /// <summary>
    /// GUID's for Shared Parameters configured for RalveZo.
    /// </summary>
    public static class RalveZoParameterIds
    {
        /// <summary>
        /// A string for json data saved on a document.
        /// </summary>
        public static string JsonSettingStringGuid = "0a43d343-2371-45a3-be97-fdf3f3a21cd9";
        
        /// <summary>
        /// Shared parameter GUID for an element that has been processed during a plugin action.
        /// </summary>
        public static string ProcessedGuid = "840f6065-91ed-42a2-a58d-aa4d030a549d";
        
        /// <summary>
        /// Shared parameter GUID for an associated revit element id (type int) ralveZo Views use to
        /// store the element id tied to the view.
        /// </summary>
        public static string AssociatedElementIdGuid = "88130872-48f9-4a0d-a24e-c66262ef6dba";
        
        /// <summary>
        /// Shared parameter GUID for a delimitted string of revit document ids.
        /// Used in ralveZo families to store the associated view on documents.
        /// </summary>
        public static string AssociatedViewIdsGuid = "8a14bd2a-3e62-4856-a75f-98bd47c35475";

        /// <summary>
        /// A shared parameter GUID for a json formatted string for a given task.
        /// </summary>
        public static string JsonTaskStringGuid = "bc0066b1-110f-4548-a81c-a49a63004399";
    }
}
