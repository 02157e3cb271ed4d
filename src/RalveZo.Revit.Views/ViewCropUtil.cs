using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace RalveZo.Revit.Views
{
    public static class ViewCropUtil
    {
        /// <summary>
        /// The id of the view's crop region element.
        /// </summary>
        public static ElementId GetCropBoxForView(View view)
        {
#pragma warning disable CS0618 // the crop region is found as ViewUtil always found it
            return ViewUtil.GetCropBoxFor(view);
#pragma warning restore CS0618
        }

        /// <summary>
        /// Crops the view to the loop and turns the crop on.
        /// </summary>
        public static void CropViewToCurveLoop(View view, CurveLoop loop)
        {
            view.CropBoxActive = true;
            view.GetCropRegionShapeManager().SetCropShape(loop);
        }

        /// <summary>
        /// Sets the view's scope box (which then crops it).
        /// </summary>
        public static void SetViewScopeBox(View view, ElementId scopeBoxId)
        {
            view.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP)?.Set(scopeBoxId);
        }

        /// <summary>
        /// Crops the elevation from the room's level up to the room's height.
        /// </summary>
        public static ViewSection AdjustElevationCropBoundaryToRoomHeight(ViewSection section, Room room)
        {
            var bottom = room.Level?.Elevation ?? 0;
            return SetVerticalCrop(section, bottom, bottom + room.UnboundedHeight);
        }

        /// <summary>
        /// Crops the elevation from the room's level up to the top of the highest wall around the room.
        /// </summary>
        public static ViewSection AdjustElevationCropBoundaryToTopOfWall(ViewSection section, Room room)
        {
            var bottom = room.Level?.Elevation ?? 0;
            var roomBox = room.get_BoundingBox(null);
            if (roomBox == null) return AdjustElevationCropBoundaryToRoomHeight(section, room);
            var roomOutline = new Outline(roomBox.Min, roomBox.Max);
            var wallTops = new FilteredElementCollector(room.Document).OfClass(typeof(Wall)).ToElements()
                .Select(w => w.get_BoundingBox(null))
                .Where(b => b != null && roomOutline.Intersects(new Outline(b.Min, b.Max), 1e-6))
                .Select(b => b.Max.Z).ToList();
            return wallTops.Any() ? SetVerticalCrop(section, bottom, wallTops.Max()) : AdjustElevationCropBoundaryToRoomHeight(section, room);
        }

        /// <summary>
        /// Crops the elevation from the room's level up to the underside of the floor or roof above the room.
        /// </summary>
        public static ViewSection AdjustElevationCropBoundaryToFloorRoofAbove(ViewSection section, Room room)
        {
            var bottom = room.Level?.Elevation ?? 0;
            var view3D = new FilteredElementCollector(room.Document).OfClass(typeof(View3D)).Cast<View3D>().FirstOrDefault(v => !v.IsTemplate);
            var start = (room.Location as LocationPoint)?.Point;
            if (view3D == null || start == null) return AdjustElevationCropBoundaryToRoomHeight(section, room);
            var filter = new LogicalOrFilter(new ElementClassFilter(typeof(Floor)), new ElementClassFilter(typeof(RoofBase)));
            var hit = new ReferenceIntersector(filter, FindReferenceTarget.Face, view3D).FindNearest(new XYZ(start.X, start.Y, bottom + 0.01), XYZ.BasisZ);
            return hit == null ? AdjustElevationCropBoundaryToRoomHeight(section, room) : SetVerticalCrop(section, bottom, hit.GetReference().GlobalPoint.Z);
        }

        /// <summary>
        /// Sets the elevation's crop from bottom to top (model heights), in a transaction of its own where none is open,
        /// as the room elevation callbacks run after theirs has committed.
        /// </summary>
        private static ViewSection SetVerticalCrop(ViewSection section, double bottom, double top)
        {
            using (var t = new Transaction(section.Document, "Crop Elevation"))
            {
                if (!section.Document.IsModifiable) t.Start();
                var crop = section.CropBox;
                var originHeight = crop.Transform.Origin.DotProduct(section.UpDirection);
                section.CropBox = new BoundingBoxXYZ
                {
                    Min = new XYZ(crop.Min.X, bottom - originHeight, crop.Min.Z),
                    Max = new XYZ(crop.Max.X, top - originHeight, crop.Max.Z),
                    Transform = crop.Transform
                };
                if (t.HasStarted()) t.Commit();
            }
            return section;
        }
    }
}
