using Autodesk.Revit.DB;

namespace RalveZo.Glyph.Revit
{
    public static class TransactionUtilities
    {
        /// <summary>
        /// Lets the commands' transactions commit through warnings and errors, as <see cref="FailureHandler"/> handles them.
        /// </summary>
        public static Transaction SetFailureHandling(this Transaction transaction)
        {
            var options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(new FailureHandler());
            transaction.SetFailureHandlingOptions(options);
            return transaction;
        }
    }
}
