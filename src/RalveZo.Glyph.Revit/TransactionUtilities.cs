using Autodesk.Revit.DB;
using RalveZo.Revit;

namespace RalveZo.Glyph.Revit
{
    public static class TransactionUtilities
    {
        /// <summary>
        /// Lets the commands' transactions commit through warnings: they are deleted before Revit would show them.
        /// </summary>
        public static Transaction SetFailureHandling(this Transaction transaction)
        {
            var options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(new Handlers.WarningErrorHandler());
            transaction.SetFailureHandlingOptions(options);
            return transaction;
        }
    }
}
