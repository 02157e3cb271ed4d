/*
 * Reads rooms and their boundary loops from a Revit document. Both boundary methods request
 * finish-face boundary segments, turn them into CurveLoops, and return null when the room reports
 * none.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry;

namespace RalveZo.Revit.Rooms;

public static class RoomUtil
{
    public static IEnumerable<Room> GetAllPlacedBoundRooms(Document doc)
    {
        FilteredElementCollector collector = new FilteredElementCollector(doc);
        var roomCollector = collector.WherePasses(new RoomFilter()).ToElements();
        var rooms = roomCollector.Cast<Room>().Where(IsBound);
        return rooms;
    }


    public static IEnumerable<CurveLoop> GetRoomBoundaries(Room rm)
    {
        var ops = new SpatialElementBoundaryOptions
        {
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish,
            StoreFreeBoundaryFaces = false
        };
        IList<IList<BoundarySegment>>? bs = rm.GetBoundarySegments( ops );

        // A null or empty segment list yields null rather than an empty sequence, so callers must
        // check before enumerating.
        if ( ( bs != null ) && ( bs.Count > 0 ) )
        {
            IList<CurveLoop> retList = new List<CurveLoop>();
            // Each inner list is one boundary loop, handed to CurveUtil to be ordered into a
            // continuous CurveLoop.
            foreach ( var seg in bs )
            {
                IList<Curve> subList = new List<Curve>();
                foreach ( var seggy in seg )
                {
                    subList.Add( seggy.GetCurve() );
                }

                retList.Add( CurveUtil.OrderCurvesIntoContinuousCurveLoop( subList ) );
            }

            return retList;
        }

        return null;
    }


    /// <summary>
    /// Returns the first boundary loop of the room, offset by the given distance.
    /// </summary>
    /// <param name="r"></param>
    /// <param name="roomCropRegionOffset"></param>
    /// <returns></returns>
    public static CurveLoop GetRoomOuterBoundary( Room r, double roomCropRegionOffset = 0.0 )
    {
        // Unlike GetRoomBoundaries, free boundary faces are stored here, though only loop 0 is
        // then used.
        var ops = new SpatialElementBoundaryOptions
        {
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish,
            StoreFreeBoundaryFaces = true
        };
        IList<IList<BoundarySegment>>? bs = r.GetBoundarySegments( ops );

        if ( ( bs != null ) && ( bs.Count > 0 ) )
        {
            var sgs = bs.ElementAt( 0 ).ToList();
            List<Curve> crvList = new List<Curve>();
            foreach ( BoundarySegment seg in sgs )
            {
                crvList.Add( seg.GetCurve() );
            }

            // Adjacent lines are joined first, then the loop is offset in the XY plane with BasisZ
            // as normal; 0 keeps it in place.
            CurveLoop rc = CurveLoop.CreateViaOffset( CurveUtil.JoinAdjacentLinesInCurves( crvList ),
                roomCropRegionOffset, XYZ.BasisZ );
            return rc;
        }

        return null;
    }


    /// <summary>
    /// A room counts as bound when its ROOM_IS_PLACED parameter has any value; the value itself is
    /// not read.
    /// </summary>
    public static bool IsBound( Room rm )
    {
        Parameter p = rm.get_Parameter( BuiltInParameter.ROOM_IS_PLACED );
        return p.HasValue;
    }
}
