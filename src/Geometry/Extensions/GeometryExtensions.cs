/*
 * Converts points and vectors between Revit XYZ and UV, System.Numerics Vector3 and the XY struct,
 * where 2D targets drop Z and 2D sources get Z = 0. It also adds helpers for edges, faces and
 * bounding boxes. FaceCenterXYZ and FaceNormal both evaluate the face at FaceCenterUV. No method
 * keeps state.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Numerics;
using Autodesk.Revit.DB;
using RalveZo.Common.Structs;

namespace RalveZo.Revit.Geometry.Extensions
{

    public static class GeometryExtensions
    {
        #region Vector3/XYZ

        /// <summary>
        /// Each double coordinate is narrowed to float, so only about seven significant digits
        /// survive.
        /// </summary>
        public static Vector3 ToVector3( this XYZ pt )
        {
            return new Vector3( (float)pt.X, (float)pt.Y, (float)pt.Z );
        }


        public static XYZ ToXYZ( this Vector3 pt )
        {
            return new XYZ( pt.X, pt.Y, pt.Z );
        }


        public static XYZ ToXYZ( this XY p )
        {
            return new XYZ( p.X, p.Y, 0.0 );
        }


        public static XYZ ToXYZ( this UV x )
        {
            return new XYZ( x.U, x.V, 0.0 );
        }
        #endregion

        #region Vector2/UV/XY

        public static XY ToXY( this XYZ pt )
        {
            return new XY( pt.X, pt.Y );
        }


        public static XY ToXY( this UV pt )
        {
            return new XY( pt.U, pt.V );
        }
        #endregion

        #region XYZ

        /// <summary>
        /// The raw dot product is tested against the band, so the result depends on vector lengths
        /// as well as angle unless both are unit length.
        /// </summary>
        public static bool IsPerpendicular( this XYZ x, XYZ y )
        {
            var dot = x.DotProduct( y );
            return ( dot > -0.01 ) && ( dot < 0.001 );
        }


        /// <summary>
        /// A zero-length vector on either side gives a zero cross product, so it counts as parallel
        /// to anything.
        /// </summary>
        public static bool IsParallel( this XYZ x, XYZ y )
        {
            var cross = x.CrossProduct( y );
            return cross.IsAlmostEqualTo( XYZ.Zero );
        }
        #endregion

        public static Vector3 ToVector3( this UV uv )
        {
            return new Vector3( (float)uv.U, (float)uv.V, 0.0f );
        }


        public static UV ToUV( this Vector3 pt )
        {
            return new UV( pt.X, pt.Y );
        }


        /// <summary>
        /// Edge parameters are normalized, so 0 and 1 are the start and end; both tangents are
        /// returned as unit vectors.
        /// </summary>
        public static XYZ Direction( this Edge e, out XYZ endDir )
        {
            endDir = e.ComputeDerivatives( 1d ).BasisX.Normalize();
            return e.ComputeDerivatives( 0d ).BasisX.Normalize();
        }


        /// <summary>
        /// Half the normalized parameter range is half the length only when the edge is evenly
        /// parameterized, as a line is.
        /// </summary>
        public static XYZ Midpoint( this Edge e )
        {
            return e.Evaluate( 0.5 );
        }


        public static List<Edge> ToList( this EdgeArray array )
        {
            List<Edge> retList = new List<Edge>();
            foreach (Edge e in array)
            {
                retList.Add( e );
            }
            return retList;
        }


        /// <summary>
        /// The result is the unsigned length of the offset from pt1 to pt2 measured along
        /// direction: pt1 (0,0,0), direction (1,0,0) and pt2 (3,4,0) project to (3,0,0), giving 3.
        /// </summary>
        public static double DistanceToAlongVector( this XYZ pt1, XYZ pt2, XYZ direction )
        {
            Line l = Line.CreateUnbound( pt1, direction );
            IntersectionResult ir = l.Project( pt2 );
            return ( ir.XYZPoint.DistanceTo( pt1 ) );
        }


        /// <summary>
        /// Takes the middle of the face's UV bounding box: with Min (0,0) and Max (4,2), dif is
        /// (2,1) and the result is (2,1).
        /// </summary>
        public static UV FaceCenterUV( this Face f )
        {
            var max = f.GetBoundingBox().Max;
            var min = f.GetBoundingBox().Min;
            var dif = ( max - min ) / 2;
            var rc = max - dif;
            return rc;
        }


        /// <summary>
        /// The surface is evaluated at the UV box center, which for a face with holes or a
        /// non-rectangular outline need not lie on the face itself.
        /// </summary>
        public static XYZ FaceCenterXYZ( this Face f )
        {
            var uv = f.FaceCenterUV();
            var rc = f.Evaluate( uv );
            return rc;
        }


        public static XYZ GetEdgeDirection( this Edge e )
        {
            return e.ComputeDerivatives( 0.0 ).BasisX.Normalize();
        }


        /// <summary>
        /// Min and Max are in the box's own coordinates, so the rectangle is drawn at Min.Z and
        /// extruded upward by the Z extent before bbox.Transform moves it into model space.
        /// </summary>
        public static Solid ToSolid( this BoundingBoxXYZ bbox )
        {
            var p0 = new XYZ( bbox.Min.X, bbox.Min.Y, bbox.Min.Z );
            var p1 = new XYZ( bbox.Max.X, bbox.Min.Y, bbox.Min.Z );
            var p2 = new XYZ( bbox.Max.X, bbox.Max.Y, bbox.Min.Z );
            var p3 = new XYZ( bbox.Min.X, bbox.Max.Y, bbox.Min.Z );

            var l0 = Line.CreateBound( p0, p1 );
            var l1 = Line.CreateBound( p1, p2 );
            var l2 = Line.CreateBound( p2, p3 );
            var l3 = Line.CreateBound( p3, p0 );
            var lines = new List<Curve>() { l0, l1, l2, l3 };

            var height = bbox.Max.Z - bbox.Min.Z;

            CurveLoop profileLoop = CurveLoop.Create( lines );
            var profileLoops = new List<CurveLoop>();
            profileLoops.Add( profileLoop );
            var sol = GeometryCreationUtilities.CreateExtrusionGeometry( profileLoops, XYZ.BasisZ, height );

            var rc = SolidUtils.CreateTransformed( sol, bbox.Transform );
            return rc;
        }


        public static XYZ FaceNormal( this Face f )
        {
            var uv = f.FaceCenterUV();
            return f.ComputeNormal( uv );
        }


        public static IList<Face> ToList( this FaceArray fa )
        {
            IList<Face> retList = new List<Face>();
            foreach (var f in fa)
            {
                retList.Add( ( f as Face )! );
            }
            return retList;
        }


        public static double GetWidth( this BoundingBoxXYZ bbox )
        {
            return Math.Abs( bbox.Max.X - bbox.Min.X );
        }


        public static double GetHeight( this BoundingBoxXYZ bbox )
        {
            return Math.Abs( bbox.Max.Y - bbox.Min.Y );
        }

        
        /// <summary>
        /// Returns the height in feet
        /// </summary>
        /// <param name="bbox"></param>
        /// <returns></returns>
        public static double GetZHeight( this BoundingBoxXYZ bbox )
        {
            return Math.Abs( bbox.Max.Z - bbox.Min.Z );
        }


        public static double GetWidth( this BoundingBoxUV bbox )
        {
            return Math.Abs( bbox.Max.U - bbox.Min.U );
        }


        public static double GetHeight( this BoundingBoxUV bbox )
        {
            return Math.Abs( bbox.Max.V - bbox.Min.V );
        }


        public static Outline ToOutline( this BoundingBoxXYZ bb )
        {
            return new Outline( bb.Min, bb.Max );
        }
    }
}
