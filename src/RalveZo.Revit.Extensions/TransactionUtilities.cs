using Autodesk.Revit.DB;

namespace RalveZo.Revit.Extensions
{
    public static class TransactionUtilities
    {
        /// <summary>
        /// Lets the transaction commit through warnings: they are deleted before Revit would show them.
        /// </summary>
        public static Transaction SetErrorHandling(this Transaction t) => t.SetFailurePreprocessor(new Handlers.WarningErrorHandler());

        public static FilteredElementCollector NewCollector(this Document doc) => new FilteredElementCollector(doc);
    }
}
