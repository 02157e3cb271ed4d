using Autodesk.Revit.DB;
using RalveZo.Revit.Extensions;

#nullable enable
namespace RalveZo.Revit.UI
{
    public static class WorkplaneUtil
    {

        /// <summary>
        /// Joins the caller's transaction when the document is already modifiable; otherwise it
        /// starts one and commits it here. Each call creates a new SketchPlane element. Regenerate
        /// applies the new work plane before returning.
        /// </summary>
        public static void SetActiveWorkPlane(Document doc, Reference plane)
        {
            //Start Transaction
            using(Transaction t = new Transaction(doc).SetErrorHandling())
            {
                //Check if modifiable, otherwise, start the transaction
                if(!doc.IsModifiable) t.Start($"Set Workplane");

                SketchPlane sp = SketchPlane.Create(doc, plane);
                doc.ActiveView.SketchPlane = sp;

                //Regenerate model
                doc.Regenerate();

                //Commit only if started here
                if(t.HasStarted()) t.Commit();
            }
        }

        public static void SetActiveWorkPlane(Document doc, SketchPlane sp)
        {
            //Start Transaction
            using(Transaction t = new Transaction(doc).SetErrorHandling())
            {
                //Check if modifiable, otherwise, start the transaction
                if(!doc.IsModifiable) t.Start($"Set Workplane");

                // The given sketch plane is assigned as-is; no new element is created.
                doc.ActiveView.SketchPlane = sp;

                //Regenerate model
                doc.Regenerate();

                //Commit only if started here
                if(t.HasStarted()) t.Commit();
            }
        }

        /// <summary>
        /// Same transaction rule as above. A new SketchPlane element is created from the plane
        /// geometry on every call.
        /// </summary>
        public static void SetActiveWorkPlane(Document doc, Plane plane)
        {
            //Start Transaction
            using(Transaction t = new Transaction(doc).SetErrorHandling())
            {
                //Check if modifiable, otherwise, start the transaction
                if(!doc.IsModifiable) t.Start($"Set Workplane");

                SketchPlane sp = SketchPlane.Create(doc, plane);
                doc.ActiveView.SketchPlane = sp;

                //Regenerate model
                doc.Regenerate();

                //Commit only if started here
                if(t.HasStarted()) t.Commit();
            }
        }
    }
}
