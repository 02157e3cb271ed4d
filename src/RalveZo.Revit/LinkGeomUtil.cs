/*
 * Helpers for Revit linked models and transactions. Two handlers cover copy and commit: one keeps
 * the destination's types on duplicate names, the other drops warnings. Queries find link file
 * references, the open documents behind them, link instances and elements inside a link.
 * GetLinkedDocuments builds on GetExternalFileReferences by matching each open document's path
 * against a link's user-visible path.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Revit
{
    public static class Handlers
    {
        public class DuplicateCopyHandler : IDuplicateTypeNamesHandler
        {
            /// <summary>
            /// When copied types clash by name with types already in the target document, the
            /// target's existing types are kept.
            /// </summary>
            public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args) => DuplicateTypeAction.UseDestinationTypes;
        }

        public class WarningErrorHandler : IFailuresPreprocessor
        {
            /// <summary>
            /// Deletes warnings only; errors are left alone, and Continue lets Revit carry on
            /// processing them as usual.
            /// </summary>
            public FailureProcessingResult PreprocessFailures(FailuresAccessor data)
            {
                IList<FailureMessageAccessor> failList = data.GetFailureMessages();

                foreach (FailureMessageAccessor failure in failList)
                {
                    if (failure.GetSeverity() == FailureSeverity.Warning)
                    {
                        data.DeleteWarning(failure);
                    }
                }

                return FailureProcessingResult.Continue;
            }
        }
    }

    public static class LinkUtil
    {
        public static IEnumerable<ExternalFileReference> GetExternalFileReferences(Document _document)
        {
            var collector = new FilteredElementCollector(_document);

            // The query is deferred, so the collector runs only when the caller enumerates the
            // result, not when this method returns.
            var externalLinks = from x
                in collector.OfClass(typeof(RevitLinkType))
                select x.GetExternalFileReference();

            return externalLinks;
        }

        public static IEnumerable<Document> GetLinkedDocuments(Document doc)
        {
            var externalLinks = GetExternalFileReferences(doc);
            var linkedFileNames = externalLinks.Select(x => ModelPathUtils.ConvertModelPathToUserVisiblePath(x.GetAbsolutePath()));
            // Only documents currently open in the application can match, and string.Equals
            // compares paths exactly and case-sensitively, so an unloaded link or a path that
            // differs only in case yields nothing.
            var linkedDocuments = doc.Application.Documents.Cast<Document>().Where(d => linkedFileNames.Any(fileName => d.PathName.Equals(fileName)));

            return linkedDocuments;
        }

        public static Element GetElementFromLinkElement(Document doc, Reference selection)
        {
            // In a Reference to a linked element, ElementId is the link instance in the host and
            // LinkedElementId is the element inside the linked file.
            return GetElementFromLinkElement(doc, selection.ElementId, selection.LinkedElementId);
        }

        public static Element GetElementFromLinkElement(Document doc, ElementId selection, ElementId linkInstanceElementId)
        {
            // The as cast gives null when the id is not a RevitLinkInstance, and GetLinkDocument
            // gives null for an unloaded link; either case throws NullReferenceException on the
            // next access.
            RevitLinkInstance linkInstance = doc.GetElement(selection) as RevitLinkInstance;
            Document linkDoc = linkInstance.GetLinkDocument();

            Element linkElement = linkDoc.GetElement(linkInstanceElementId);

            return linkElement;
        }

        public static List<RevitLinkInstance> GetRvtLinkIntances(Document doc)
        {
            List<RevitLinkInstance> linkInstances = new List<RevitLinkInstance>();

            FilteredElementCollector collector
              = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_RvtLinks);

            // The OST_RvtLinks category also contains link types, so the type check keeps only the
            // instances.
            foreach (Element e in collector)
            {
                if (e is RevitLinkInstance)
                {
                    linkInstances.Add((RevitLinkInstance)e);
                }
            }

            return linkInstances;
        }
    }
}
