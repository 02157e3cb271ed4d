using Autodesk.Revit.DB;

namespace RalveZo.Glyph.Revit
{
    /// <summary>
    /// The failure handling of the commands' transactions: warnings are deleted before Revit would show them; an error is resolved
    /// (Revit drops what caused it) and its text is kept for the task's log.
    /// </summary>
    public class FailureHandler : IFailuresPreprocessor
    {
        public static string ErrorMessage { get; set; } = string.Empty;

        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            ErrorMessage = string.Empty;
            var result = FailureProcessingResult.Continue;
            foreach (var failure in failuresAccessor.GetFailureMessages())
            {
                if (failure.GetSeverity() == FailureSeverity.Warning)
                {
                    failuresAccessor.DeleteWarning(failure);
                    continue;
                }
                ErrorMessage = failure.GetDescriptionText();
                failuresAccessor.ResolveFailure(failure);
                result = FailureProcessingResult.ProceedWithCommit;
            }
            return result;
        }
    }
}
