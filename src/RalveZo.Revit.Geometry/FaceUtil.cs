using Autodesk.Revit.DB;

namespace RalveZo.Revit.Geometry
{
    public static class FaceUtil
    {
        /// <summary>
        /// The centre of the face's parameter box.
        /// </summary>
        public static UV GetFaceCenter(this Face face)
        {
            var box = face.GetBoundingBox();
            // Midpoint of the UV bounds, e.g. Min (0,0) and Max (4,2) give (2,1).
            return (box.Min + box.Max) / 2;
        }
    }
}
