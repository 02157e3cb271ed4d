using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.Revit.Commands.Tags.Helpers
{
    public static class TagCreation
    {
        /// <summary>
        /// A tag of the type on the element at the point, with its leader ending where the settings say.
        /// </summary>
        public static Element TagCreate(View view, Element tagType, Element element, bool leader, Autodesk.Revit.DB.TagOrientation orientation,
            LeaderEndCondition endCondition, XYZ tagPoint, XYZ leaderEnd, bool customElbow, ElbowOrientation elbowOrientation,
            double elbowOffset, TagTypeSize tagTypeSize, Reference reference)
        {
            reference = reference ?? new Reference(element);
            var tag = IndependentTag.Create(view.Document, tagType.Id, view.Id, reference, leader, orientation, tagPoint);
            if (!leader) return tag;
            tag.LeaderEndCondition = endCondition;
            if (endCondition == LeaderEndCondition.Free && leaderEnd != null)
                tag.SetLeaderEnd(reference, leaderEnd);
            if (customElbow && leaderEnd != null)
                tag.SetLeaderElbow(reference, ElbowPoint(tagPoint, leaderEnd, elbowOrientation, elbowOffset));
            return tag;
        }

        /// <summary>
        /// A room tag of the type on the room (in a link when a link instance is given) at the point.
        /// </summary>
        public static Element RoomTagCreate(View view, Element tagType, Element room, XYZ point, bool leader, Autodesk.Revit.DB.TagOrientation orientation,
            bool customElbow, ElbowOrientation elbowOrientation, double elbowOffset, ElementId linkInstanceId = null)
        {
            var linkId = linkInstanceId == null ? new LinkElementId(room.Id) : new LinkElementId(linkInstanceId, room.Id);
            var tag = view.Document.Create.NewRoomTag(linkId, new UV(point.X, point.Y), view.Id);
            if (tagType != null) tag.ChangeTypeId(tagType.Id);
            tag.HasLeader = leader;
            tag.TagOrientation = orientation;
            if (leader && customElbow && room.Location is LocationPoint location)
                tag.LeaderElbow = ElbowPoint(point, location.Point, elbowOrientation, elbowOffset);
            return tag;
        }

        /// <summary>
        /// The leader's elbow: the offset from the tag along the elbow's orientation, level with the tag.
        /// </summary>
        private static XYZ ElbowPoint(XYZ tagPoint, XYZ leaderEnd, ElbowOrientation orientation, double offset)
        {
            var towards = leaderEnd - tagPoint;
            return orientation == ElbowOrientation.Horizontal
                ? new XYZ(tagPoint.X + (towards.X < 0 ? -offset : offset), tagPoint.Y, tagPoint.Z)
                : new XYZ(tagPoint.X, tagPoint.Y + (towards.Y < 0 ? -offset : offset), tagPoint.Z);
        }
    }
}
