/*
 * Colours faces in the active view with Revit's Analysis Visualization Framework. PaintGeometryAVF
 * prepares the view in a fixed order: display style first, then the spatial field manager, then a
 * registered result schema. It then hands each face of a Solid, or a lone Face, to
 * AddSpatialPrimitives, which attaches one value to that face. The result index is kept in the
 * static schemaId, which AddSpatialPrimitives reads, so PaintGeometryAVF must run first.
 * CreateSphereAt is a separate helper that builds a sphere solid that can be painted this way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;

namespace RalveZo.Revit.Geometry
{
    public static class AnalysisSurfacePainter
    {
        /// <summary>
        /// Index of the registered result schema, shared by all calls in the process. It starts at
        /// 0, so the first paint checks whether index 0 is registered in the view's manager. The
        /// value -1 means a new schema must be registered.
        /// </summary>
        public static int schemaId;
        public static void PaintGeometryAVF(Document doc, object geometry, double value)
        {
            View v = doc.ActiveView;
            if (v.AnalysisDisplayStyleId == ElementId.InvalidElementId)
            {
                CreateAVFDisplayStyle(doc, v);
            }
            SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(v);
            if (sfm == null)
            {
                // Uses one measurement per point, matching the single value that
                // AddSpatialPrimitives puts in each ValueAtPoint.
                sfm = SpatialFieldManager.CreateSpatialFieldManager(v, 1);
            }

            // The cached index may belong to another view's manager or to a removed result, so it
            // is kept only if this manager still lists it.
            if (schemaId != -1)
            {
                IList<int> schemeIds = sfm.GetRegisteredResults();
                if (!schemeIds.Contains(schemaId)) schemaId = -1;
            }

            if (schemaId == -1)
            {
                AnalysisResultSchema sch = new AnalysisResultSchema("Nexa Analysis Surface: " + DateTime.Now.ToString(), "Nexa Analysis Surface");
                schemaId = sfm.RegisterResult(sch);
            }

            Transform trf = Transform.Identity;
            // Any geometry other than a Solid or a Face is ignored without error.
            if (geometry is Solid solid)
            {
                FaceArray fArray = solid.Faces;
                foreach (Face f in fArray)
                {
                    AddSpatialPrimitives(sfm, f, trf, value);
                }
            }
            else if (geometry is Face face)
            {
                AddSpatialPrimitives(sfm, face, trf, value);
            }
        }

        /// <summary>
        /// Registers the face as a primitive and supplies a single sample point, the lower UV
        /// corner of the face's bounding box. That point carries value under the schema stored in
        /// schemaId.
        /// </summary>
        public static void AddSpatialPrimitives(SpatialFieldManager sfm, Face face, Transform trf, double value)
        {
            int idx = sfm.AddSpatialFieldPrimitive(face, trf); // parameter is an optional transformation to apply to the mesh points.
            IList<UV> pts = new List<UV>();
            List<double> doubles = new List<double>();
            IList<ValueAtPoint> valList = new List<ValueAtPoint>();
            BoundingBoxUV bb = face.GetBoundingBox();
            pts.Add(bb.Min);
            doubles.Add(value);
            valList.Add(new ValueAtPoint(doubles));

            FieldDomainPointsByUV uvPts = new FieldDomainPointsByUV(pts);
            FieldValues vals = new FieldValues(valList);

            sfm.UpdateSpatialFieldPrimitive(idx, uvPts, vals, schemaId);
        }

        /// <summary>
        /// Builds a coloured-surface style with contour lines, no grid lines, no legend and default
        /// colour settings. Creating the style and setting the view property both change the
        /// document, so in Revit this must run inside an open transaction.
        /// </summary>
        public static void CreateAVFDisplayStyle(Document doc, View view)
        {
            AnalysisDisplayColoredSurfaceSettings coloredSurfaceSettings = new AnalysisDisplayColoredSurfaceSettings();
            coloredSurfaceSettings.ShowGridLines = false;
            coloredSurfaceSettings.ShowContourLines = true;

            AnalysisDisplayColorSettings colorSettings = new AnalysisDisplayColorSettings();

            AnalysisDisplayLegendSettings legendSettings = new AnalysisDisplayLegendSettings();
            legendSettings.ShowLegend = false;

            AnalysisDisplayStyle analysisDisplayStyle = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(
                doc,
                "Collisions: "+ DateTime.Now.ToString(),
                coloredSurfaceSettings,
                colorSettings,
                legendSettings);

            // Set the new AnalysisDisplayStyle as active
            view.AnalysisDisplayStyleId = analysisDisplayStyle.Id;
        }

        /// <summary>
        /// Revolves a closed half-disc one full turn about the frame's Z axis through centre.
        /// Example: centre (0,0,0) with radius 2 gives an arc from (0,0,-2) through (2,0,0) to
        /// (0,0,2), closed by a line back down.
        /// </summary>
        public static Solid CreateSphereAt(XYZ centre, double radius)
        {
            Frame frame = new Frame(centre, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);
            Arc arc = Arc.Create(centre - radius * XYZ.BasisZ, centre + radius * XYZ.BasisZ, centre + radius * XYZ.BasisX);
            Line diameter = Line.CreateBound(arc.GetEndPoint(1), arc.GetEndPoint(0));
            CurveLoop halfCircle = new CurveLoop();
            halfCircle.Append(arc);
            halfCircle.Append(diameter);
            List<CurveLoop> halfCircleList = new List<CurveLoop>(1);
            halfCircleList.Add(halfCircle);
            return GeometryCreationUtilities.CreateRevolvedGeometry(frame, halfCircleList, 0, 2 * Math.PI);
        }
    }
}
