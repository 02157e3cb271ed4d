using System.Collections.Generic;
using System.Linq;
using RalveZo.Common.Enums.Revit;
using RalveZo.Common.Structs;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Common.Utils;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.UI;

namespace RalveZo.Revit.Extensions
{
    #region Class Definitions

    #region GlyphRevitExtensions
    /// <summary>
    /// Provides a dot notation for Revit API extension methods  
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Retrieves the Element Id and (opt) the linkInstance from an Autodesk.Revit.UI.Selection.Reference
        /// </summary>
        /// <param name="elementRef"></param>
        /// <param name="linkInstanceId"></param>
        /// <returns></returns>
        public static ElementId GetElementId(this Reference elementRef, out ElementId linkInstanceId)
        {
            // Stays InvalidElementId unless the reference points into a linked document.
            linkInstanceId = ElementId.InvalidElementId;

            // For a reference into a link, ElementId is the link instance in the host, and
            // LinkedElementId is the element inside the linked document.
            if (elementRef.LinkedElementId != null
                && elementRef.LinkedElementId != ElementId.InvalidElementId)
            {
                linkInstanceId = elementRef.ElementId;
                return elementRef.LinkedElementId;
            }

            return elementRef.ElementId;
        }

        /// <summary>
        /// Retrieves the Autodesk.Revit.UI.Selection.Element from an Autodesk.Revit.UI.Selection.Reference and returns the link document (does not work with in-place families)
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elementRef"></param>
        /// <param name="linkedDocument"></param>
        /// <returns></returns>
        public static Element GetElement(this Document doc, Reference elementRef, out Document linkedDocument)
        {
            linkedDocument = null;
            ElementId elementId = elementRef.GetElementId(out ElementId linkInstanceId);

            // A valid link instance id means elementId belongs to the linked document, so it is
            // looked up there, not in doc.
            if (linkInstanceId != ElementId.InvalidElementId)
            {
                RevitLinkInstance linkInstance = doc.GetElement(linkInstanceId) as RevitLinkInstance;
                linkedDocument = linkInstance.GetLinkDocument();

                Element linkedElement = linkedDocument.GetElement(elementId);
                return linkedElement;
            }

            else
            {
                Element element = doc.GetElement(elementId);
                return element;
            }
        }

        /// <summary>
        /// Returns an EvolveElementId given an element id as an Autodesk.Revit.DB.ElementId
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static EvolveElementId ToEvolveElementId(this ElementId id)
        {
            return new EvolveElementId(id.GetElementIdInteger());
        }

        /// <summary>
        /// Returns Autodesk.Revit.DB.ElementId given an EvolveElementId
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ElementId ToElementId(this EvolveElementId id)
        {
            return new ElementId(id.Id);
        }

        /// <summary>
        /// Retrieves the ES_ParameterStorageType that corresponds with a Revit StorageType
        /// </summary>
        /// <param name="st"></param>
        /// <returns></returns>
        public static ParameterStorageType ToEvolveParameterStorageType(this StorageType st)
        {
            // Any storage type not listed maps to None.
            switch (st)
            {
                case StorageType.Integer:
                    return ParameterStorageType.Integer;
                case StorageType.Double:
                    return ParameterStorageType.Double;
                case StorageType.String:
                    return ParameterStorageType.String;
                case StorageType.ElementId:
                    return ParameterStorageType.ElementId;
                default:
                    return ParameterStorageType.None;
            }
        }

        /// <summary>
        /// Returns all the sketches for a provided element. This needs a transaction for retrieving (but then rolls it back)
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static IList<Sketch> GetSketchElementsFromElement(this Element e)
        {

            Document doc = e.Document;
            IList<Sketch> sketches = new List<Sketch>();

            // Runs only when no transaction is open on doc. Inside an open transaction the result
            // is always an empty list.
            if (!doc.IsModifiable)
            {
                ICollection<ElementId> ids;
                // Deleting the element reports every element removed with it, sketches included.
                // Rolling back restores them, so the ids resolve again in the loop below.
                using (Transaction t = new Transaction(doc).SetErrorHandling())
                {
                    t.Start("ROLL BACK DELETE");
                    ids = doc.Delete(e.Id);
                    t.RollBack();
                }


                foreach (ElementId id in ids)
                {
                    // Only deleted elements that are sketches are kept; other dependents are
                    // ignored.
                    if (doc.GetElement(id) is Sketch sketch)
                    {
                        sketches.Add(sketch);
                    }
                }
            }

            return sketches;
        }

        /// <summary>
        /// Checks if an Autodesk.Revit.DB.Wall has a custom profile (as dictated by a SketchId) 
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public static bool HasCustomProfile(this Wall w)
        {
            return w.SketchId != ElementId.InvalidElementId;
        }

        /// <summary>
        /// Sets the given failure preprocessor for the transaction
        /// </summary>
        /// <param name="t"></param>
        /// <param name="preprocessor"></param>
        /// <returns></returns>
        public static Transaction SetFailurePreprocessor(this Transaction t, IFailuresPreprocessor preprocessor)
        {
            // The changed options take effect only once passed back through
            // SetFailureHandlingOptions. Returns t so calls can be chained.
            FailureHandlingOptions failOpt = t.GetFailureHandlingOptions();
            failOpt = failOpt.SetFailuresPreprocessor(preprocessor);
            t.SetFailureHandlingOptions(failOpt);
            return t;
        }

        #region Parameter Extensions
        /// <summary>
        /// Retrieves the revit parameter value and casts them into the provided type (excludes None as storage type)
        /// NOTE: For Yes\No values, the AsString() method will return null, so AsValueString() is used instead
        /// EvolveElementId structs are also returned when calling on StorageType Element Id
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="p"></param>
        /// <returns></returns>
        public static T GetValue<T>(this Parameter p)
        {
            object o = null;

            // T must match the stored type exactly: int for Integer, double for Double, string for
            // String, and ElementId or EvolveElementId for ElementId. A boxed value cannot be
            // unboxed to another numeric type. For None, the null cannot be cast to a value type.
            switch (p.StorageType)
            {
                case StorageType.Integer:
                    o = p.AsInteger();
                    break;
                case StorageType.Double:
                    o = p.AsDouble();
                    break;
                case StorageType.String:
                    // AsString is tried first; AsValueString is used only when AsString returns
                    // null.
                    o = p.AsString() != null ? 
                        p.AsString() : 
                        p.AsValueString();
                    break;
                case StorageType.ElementId:
                    o = p.AsElementId();
                    // The id is converted only when EvolveElementId is asked for; otherwise the
                    // ElementId is returned as is.
                    if (typeof(T) == typeof(EvolveElementId))
                    {
                        o = ((ElementId)o).ToEvolveElementId();
                    }
                    break;
                case StorageType.None:
                default:
                    break;
            }

            return (T)o;
        }

        /// <summary>
        /// Retrieves the revit parameter value as an object type (excludes None as storage type)
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static object GetValue(this Parameter p)
        {
            // None storage gives null, and ElementId storage always gives an ElementId, never an
            // EvolveElementId.
            object o = null;
            switch (p.StorageType)
            {
                case StorageType.Integer:
                    o = p.AsInteger();
                    break;
                case StorageType.Double:
                    o = p.AsDouble();
                    break;
                case StorageType.String:
                    o = p.AsString() != null ? 
                        p.AsString() : 
                        p.AsValueString();
                    break;
                case StorageType.ElementId:
                    o = p.AsElementId();
                    break;
                case StorageType.None:
                default:
                    break;
            }

            return o;
        }

        /// <summary>
        /// Sets the given parameter to the given type
        /// </summary>
        /// <param name="p"></param>
        /// <param name="o"></param>
        /// <returns></returns>
        public static bool Set(this Parameter p, object o)
        {
            // Read-only parameters are left untouched and report false without an error dialog.
            if (p.IsReadOnly)
            {
                return false;
            }

            try
            {
                // The value must already have the parameter's type: a boxed int for Integer, a
                // boxed double for Double. Anything else makes the cast throw and goes to the
                // error path. String storage takes any object through ToString, and null sets a
                // null string.
                switch (p.StorageType)
                {
                    case StorageType.None:
                        return false;
                    case StorageType.Integer:
                        return p.Set((int)o);
                    case StorageType.Double:
                        return p.Set((double)o);
                    case StorageType.String:
                        return p.Set(o?.ToString());
                    case StorageType.ElementId:
                        // Takes either an ElementId or a boxed int id.
                        return (o is ElementId id) ?
                            p.Set(id) :
                            p.Set(((int)o).ToElementId());
                    default:
                        return false;
                }
                
            }
            catch (System.Exception)
            {
                // Any exception from a cast or from Revit ends here, and the handler's result is
                // returned.
                return p.ShowRevitParameterError(o);
            }
        }

        /// <summary>
        /// Sets the given parameter from another given parameter
        /// </summary>
        /// <param name="newParam"></param>
        /// <param name="oldParameter"></param>
        /// <returns></returns>
        public static bool Set(this Parameter newParam, Parameter oldParameter)
        {
            object newValue = null;
            // The old value is read according to the target parameter's storage type. For None it
            // stays null, and the Set call returns false.
            switch (newParam.StorageType)
            {
                case StorageType.Integer:
                    newValue = oldParameter.AsInteger();
                    break;
                case StorageType.Double:
                    newValue = oldParameter.AsDouble();
                    break;
                case StorageType.String:
                    newValue = oldParameter.AsString();
                    break;
                case StorageType.ElementId:
                    newValue = oldParameter.AsElementId();
                    break;
                case StorageType.None:
                default:
                    break;
            }

            try
            {
                return Set(newParam, newValue);
            }
            catch (System.Exception exc)
            {
                UIUtil.ShowRevitDialogExceptionError(exc);
                return false;
            }
        }
        
        /// <summary>
        /// Retrieves a parameter of the specified element using <see cref="RalveZo.Common.Structs.EvolveElementId"/>.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public static Parameter GetParameterById(this Element e, int elementId)
        {
            EvolveElementId evolveId = elementId.ToEvolveElementId();
            return e.GetParameterById(evolveId.ToElementId());
        }

        /// <summary>
        /// Retrieves a parameter of the specified element using <see cref="Autodesk.Revit.DB.ElementId"/>.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public static Parameter GetParameterById(this Element e, ElementId elementId)
        {
            // Instance parameters are searched first; the element's type is searched only when
            // none matches.
            Parameter p = e.Parameters.Cast<Parameter>()
                .FirstOrDefault(x => x.Id.Equals(elementId));

            // If this doesn't return anything, then check the element type
            if (p == null)
            {
                Document doc = e.Document;
                // An element with no type element makes this null, and the method then returns
                // null.
                Element type = doc.GetElement(e.GetTypeId());

                if (type == null)
                {
                    return null;
                }

                p = type.Parameters.Cast<Parameter>()
                .FirstOrDefault(x => x.Id.Equals(elementId));
            }
            return p;
        }

        #endregion
    }
    #endregion

    #region GlyphRevitRoomExtensions
    /// <summary>
    /// Provides a dot notation for Revit API extension methods for Rooms
    /// </summary>
    public static class RoomExtensions
    {
        /// <summary>
        /// Updates the provided room's Name parameter with a new name
        /// </summary>
        /// <param name="r"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public static bool UpdateName(this Room r, string newName)
        {
            Document doc = r.Document;

            // Opens its own transaction, so it cannot be called while another transaction is
            // running on the document. The result is whether the name read back equals newName.
            using (Transaction t = new Transaction(doc).SetErrorHandling())
            {
                t.Start("Update Room Name");
                r.Name = newName;
                t.Commit();
            }

            return r.Name == newName;
        }

        /// <summary>
        /// Updates the provided room's Number parameter with a new number
        /// </summary>
        /// <param name="r"></param>
        /// <param name="newNum"></param>
        /// <returns></returns>
        public static bool UpdateNumber(this Room r, string newNum)
        {
            Document doc = r.Document;
            // Opens its own transaction, like UpdateName. The result is whether the number read
            // back equals newNum.
            using (Transaction t = new Transaction(doc).SetErrorHandling())
            {
                t.Start("Update Room Number");
                r.Number = newNum;
                t.Commit();
            }

            return r.Number == newNum;
        }
    }
    #endregion

    #region GlyphRevitSystemExtensions
    /// <summary>
    /// Provides a dot notation for System API extension methods
    /// </summary>
    public static class SystemExtensions
    {
        /// <summary>
        /// Returns Autodesk.Revit.DB.ElementId from int
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ElementId ToElementId(this int id)
        {
            return new ElementId(id);
        }

        /// <summary>
        /// Returns EvolveElementId from int
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static EvolveElementId ToEvolveElementId(this int id)
        {
            return new EvolveElementId(id);
        }
    }
    #endregion

    #region GlyphRevitViewExtensions
    /// <summary>
    /// Provides a dot notation for System API extension methods for Revit Views
    /// </summary>
    public static class ViewExtensions
    {
        /// <summary>
        /// Updates the view's name and increments it if a similar view name already exists
        /// </summary>
        /// <param name="v"></param>
        /// <param name="name"></param>
        public static bool UpdateName(this View v, string name)
        {
            bool wasSuccessful = true;
            // Retries once with an incremented name after the first ArgumentException. If that
            // name is also taken, the view keeps its old name and false is returned.
            try
            {
                v.Name = name;
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // transaction fails if existing named view is found
                // uses string to try and find the next alphanumeric part
                // to increment off of
                try
                {
                    v.Name = StringUtil.IncrementAlphanumString(name);
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                    wasSuccessful = false;
                }
            }

            return wasSuccessful;
        }

        /// <summary>
        /// Updates the view's name and increments it if a similar view name already exists using a List of names
        /// to check for existing names
        /// </summary>
        /// <param name="v"></param>
        /// <param name="name">Desired name of a view</param>
        /// <param name="existingViewNames">List of existing names</param>
        /// <returns></returns>
        public static string UpdateName(this View v, string name, IList<string> existingViewNames)
        {
            bool isViewRenamed = false;

            string newName = name;
            // Increments until the name is not in existingViewNames. Only the list is checked, so
            // the Name setter can still throw for a name the document holds but the list lacks.
            // The list is only read, and the returned name is not added to it.
            while (!isViewRenamed)
            {
                if (existingViewNames.Contains(newName))
                {
                    newName = StringUtil.IncrementAlphanumString(newName);
                }
                else
                {
                    isViewRenamed = true;
                }
            }
            v.Name = newName;
            return newName;
        }

        /// <summary>
        /// Calculates the sheet width by dividing the viewport bounding box width by the view scale
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static double CalculateSheetWidth(this View v)
        {
            // Divides the crop box size in model units by the view scale to get the printed size:
            // a crop 40 wide at scale 100 gives 0.4.
            BoundingBoxXYZ bbox = v.CropBox;
            double boundingBoxWidth = bbox.GetWidth();
            int scale = v.Scale;

            return boundingBoxWidth / scale;
        }

        /// <summary>
        /// Calculates the sheet height by dividing the viewport bounding box height by the view scale
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static double CalculateSheetHeight(this View v)
        {
            // Same as the width, using the crop box height: a crop 30 high at scale 50 gives 0.6.
            BoundingBoxXYZ bbox = v.CropBox;
            double boundingBoxHeight = bbox.GetHeight();
            int scale = v.Scale;

            return boundingBoxHeight / scale;
        }
    }
    #endregion

    #endregion
}
