using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.Revit.Commands.Sheets.Helpers
{
	/// <summary>
	/// Groups views placed along one direction on a sheet and derives their extents from the
	/// rectangle that encloses them all. Every property is recomputed from PlacedViews on each
	/// read. With PlacedViews empty, the LINQ Min/Max calls throw InvalidOperationException.
	/// </summary>
	public class ViewArray
	{
		public double ArrayDirectionLength => ViewArray.CalcLength(PlacedViews, this.Orientation, InPrimaryDirection: true);

		public double PerpendicularDirectionLength => ViewArray.CalcLength(PlacedViews, this.Orientation, InPrimaryDirection: false);

		private AnchorPoint AnchorPoint { get; }

		public UV AnchorPointPosition => this.CalcAnchorPointPosition();

		private ZoneArrangeOrientation Orientation { get; }

		public List<ViewTracker> PlacedViews { get; } = new List<ViewTracker>();


		public ViewArray(ZoneArrangeOrientation orientation, AnchorPoint anchorPoint)
		{
			this.Orientation = orientation;
			this.AnchorPoint = anchorPoint;
		}

		private static double CalcLength(List<ViewTracker> views, ZoneArrangeOrientation orientation, bool InPrimaryDirection)
		{
			BoundingBoxUV boundingBoxUV = ViewArray.CalcBoundingBox(views);
			// For Columns the array runs along V, so the primary length is the height; any other
			// orientation treats U as primary.
			if (orientation == ZoneArrangeOrientation.Columns)
			{
				if (InPrimaryDirection)
				{
					return boundingBoxUV.Max.V - boundingBoxUV.Min.V;
				}
				return boundingBoxUV.Max.U - boundingBoxUV.Min.U;
			}
			if (InPrimaryDirection)
			{
				return boundingBoxUV.Max.U - boundingBoxUV.Min.U;
			}
			return boundingBoxUV.Max.V - boundingBoxUV.Min.V;
		}

		/// <summary>
		/// The enclosing box spans the minimum Left and Bottom to the maximum Right and Top over
		/// all views.
		/// </summary>
		private static BoundingBoxUV CalcBoundingBox(List<ViewTracker> views)
		{
			double min = views.Select((ViewTracker v) => v.Left).Min();
			double max = views.Select((ViewTracker v) => v.Right).Max();
			double min2 = views.Select((ViewTracker v) => v.Bottom).Min();
			double max2 = views.Select((ViewTracker v) => v.Top).Max();
			return new BoundingBoxUV(min, min2, max, max2);
		}

		private UV CalcAnchorPointPosition()
		{
			BoundingBoxUV boundingBoxUV = ViewArray.CalcBoundingBox(this.PlacedViews);
			// A box from (0,0) to (4,2) gives the center (2,1), width 4 and height 2;
			// Rectangle.GetAnchorPoint then picks the requested point on it.
			UV uV = new UV((boundingBoxUV.Min.U + boundingBoxUV.Max.U) / 2.0, (boundingBoxUV.Min.V + boundingBoxUV.Max.V) / 2.0);
			double width = boundingBoxUV.Max.U - boundingBoxUV.Min.U;
			double height = boundingBoxUV.Max.V - boundingBoxUV.Min.V;
			Rectangle rectangle = new Rectangle(uV, width, height);
			return Rectangle.GetAnchorPoint(rectangle, this.AnchorPoint);
		}
	}
}
