using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace RalveZo.Glyph.Revit.Commands.Tags.Helpers
{
	public class TagLeader
	{

		private Document doc;
		private View currentView;
		public Element taggedElement;//element related to a tag
		public IndependentTag _tag;//actual tag
		public XYZ tagHeadPosition;

		private XYZ headOffset;    // offset value between tag head and tag center

		private XYZ _tagCenter;    // center of the tag
		private Line _endLine;     // end line
		private Line _baseLine;    // base line
		public ViewSides _side;   // its side

		private XYZ _elbowPosition;  // elbow position for the tag
		private XYZ _leaderEnd;      // leader end position for the tag

		private double _tagHeight;   // bbox boundry based height
		private double _tagWidth;  // bbox boundry based width



		public TagLeader(IndependentTag tag,
						  Document doc,
						  double tagHeight, double tagWidth)
		{

			this.doc = doc;

			currentView = this.doc.GetElement(tag.OwnerViewId) as View;

			_tag = tag;

			taggedElement = GetTaggedElement(this.doc, _tag);

			// All layout math runs in crop box (view) coordinates with Z dropped. The head is
			// mapped back through the crop box transform when it is written.
			tagHeadPosition = currentView.CropBox.Transform.Inverse.OfPoint(tag.TagHeadPosition);
			tagHeadPosition = new XYZ(tagHeadPosition.X, tagHeadPosition.Y, 0);

			_leaderEnd = GetLeaderEnd(taggedElement, currentView);

			// compare crop box extreme points to create tagEnd at a proper place
			XYZ _cropMaxMin = (currentView.CropBox.Max + currentView.CropBox.Min) / 2;

			if (_cropMaxMin.X > _leaderEnd.X)
				_side = ViewSides.Left;
			else
				_side = ViewSides.Right;

			_tagHeight = tagHeight;
			_tagWidth = tagWidth;

			BoundingBoxXYZ tagBoundingBox = tag.get_BoundingBox(currentView);
			BoundingBoxXYZ _viewCropBox = currentView.CropBox;
			XYZ tagCoord = (_viewCropBox.Transform.Inverse.OfPoint(tagBoundingBox.Max) +
							_viewCropBox.Transform.Inverse.OfPoint(tagBoundingBox.Min)) / 2;

			_tagCenter = new XYZ(tagCoord.X, tagCoord.Y, 0);

			// Keeping this offset lets a moved center carry the head along unchanged.
			headOffset = tagHeadPosition - _tagCenter;

		}

		/// <summary>
		/// Keeps the head in model coordinates and leaves the center, side, leader end and offset
		/// unset.
		/// </summary>
		public TagLeader(IndependentTag tag,
						  Document doc)
		{

			this.doc = doc;

			currentView = this.doc.GetElement(tag.OwnerViewId) as View;

			_tag = tag;

			taggedElement = GetTaggedElement(this.doc, _tag);

			tagHeadPosition = tag.TagHeadPosition;
			tagHeadPosition = new XYZ(tagHeadPosition.X, tagHeadPosition.Y, 0);

		}

		public XYZ TagCenter
		{
			get { return _tagCenter; }
			// Setting the center recalculates the elbow and both lines from _leaderEnd, which only
			// the four-argument constructor sets.
			set { _tagCenter = value; UpdateLeaderPosition(); }
		}

		public Line EndLine
		{
			get { return _endLine; }
		}

		public Line BaseLine
		{
			get { return _baseLine; }
		}

	   

		public ViewSides Side
		{
			get { return _side; }
		}

		public XYZ ElbowPosition
		{
			get { return _elbowPosition; }
		}

		private void UpdateLeaderPosition()
		{
			// this is the vector from tagCenter to the leader end
			XYZ unnormalVector = _leaderEnd - _tagCenter;

			// calculate direction of the normal vector
			double normalSum = unnormalVector.X * unnormalVector.Y;
			// Sign is -1, 0 or 1, so the tangent is -1, 0 or 1. The elbow X is dx -
			// dy*sign(dx*dy). For an offset of (3, 1) the elbow is at +2 in X, which leaves a
			// 45-degree leg of (1, 1) to the leader end.
			normalSum = Math.Sign(normalSum);

			// vector for elbowPosition
			XYZ elbowVector = new XYZ(unnormalVector.X - unnormalVector.Y * Math.Tan(normalSum * Math.PI / 4), 0, 0);

			_elbowPosition = _tagCenter + elbowVector;

			// draw leader lines
			if (_leaderEnd.DistanceTo(_elbowPosition) > doc.Application.ShortCurveTolerance)
				_endLine = Line.CreateBound(_leaderEnd, _elbowPosition);
			else
				_endLine = Line.CreateBound(new XYZ(0, 0, 0), new XYZ(0, 0, 1));

			if (_elbowPosition.DistanceTo(_tagCenter) > doc.Application.ShortCurveTolerance)
				_baseLine = Line.CreateBound(_elbowPosition, _tagCenter);
			else
				_baseLine = Line.CreateBound(new XYZ(0, 0, 0), new XYZ(0, 0, 1));

		}

		public XYZ LeaderEnd
		{
			get { return _leaderEnd; }
		}

		public double TagHeight
		{
			get { return _tagHeight; }
		}

		public double TagWidth
		{
			get { return _tagWidth; }
		}

		// This function returns the element tagged by the given tag
		public static Element GetTaggedElement(Document doc, IndependentTag tag)
		{

			LinkElementId _linkElementId = null;

			// Get Element Id of the tagged element
			_linkElementId = tag.GetTaggedElementIds().ToList()[0];

			Element taggedElement = null;
			// An invalid host id means the reference points into a linked model.
			if (_linkElementId.HostElementId == ElementId.InvalidElementId)
			{
				// the element is linked so get it from the link
				RevitLinkInstance linkInstance = doc.GetElement(_linkElementId.LinkInstanceId) as RevitLinkInstance;
				Document linkDoc = linkInstance.GetLinkDocument();
				taggedElement = linkDoc.GetElement(_linkElementId.LinkedElementId);
			}
			else
			{
				// the element is in host project
				taggedElement = doc.GetElement(_linkElementId.HostElementId);
			}

			return taggedElement;
		}

		// This function calculates the leader end point for a given tag
		public static XYZ GetLeaderEnd(Element taggedElement, View currentView)
		{

			BoundingBoxXYZ boundingBox = taggedElement.get_BoundingBox(currentView);
			BoundingBoxXYZ _viewCropBox = currentView.CropBox;

			// set the leader end at the center of the element's bounding box
			XYZ point = new XYZ();
			if (boundingBox != null)
			{
				point = (boundingBox.Max + boundingBox.Min) / 2;
			}
			else
			{
				// If the element has no box in this view, the crop box center is used, shifted
				// 0.001 in X.
				point = (_viewCropBox.Max + _viewCropBox.Min) / 2 + new XYZ(0.001, 0, 0);
			}

			// transform the point into view coordinates
			point = _viewCropBox.Transform.Inverse.OfPoint(point);

			// Rounding to 4 decimals keeps tiny float noise out of later comparisons.
			point = new XYZ(Math.Round(point.X, 4), Math.Round(point.Y, 4), 0);

			return point;

		}

		public void UpdateTagPosition()
		{
			_tag.LeaderEndCondition = LeaderEndCondition.Attached;
			XYZ tagToMove = new XYZ();
			if (_side == ViewSides.Left)
			{
				// Moves the head half the tag width plus 0.1 outward, onto the element's side.
				tagToMove = new XYZ(-Math.Abs(_tagWidth) * 0.5 - 0.1, 0, 0);
				_tag.TagHeadPosition = currentView.CropBox.Transform.OfPoint(headOffset + _tagCenter + tagToMove);
			}

			else
			{
				tagToMove = new XYZ(Math.Abs(_tagWidth) * 0.5 + 0.1, 0, 0);
				_tag.TagHeadPosition = currentView.CropBox.Transform.OfPoint(headOffset + _tagCenter + tagToMove);
			}
		}

		public void UpdateTagPosition(TagLeader tag,
									   TagLeader tagToMove, bool organizeVertically,
									   double tagHeight, double tagWidth, TagOrientation tgOrient,
									   LeaderEndCondition ldCondition, View view,
									   XYZ vector, double distanceifAngled, bool organizeAtAngle)
		{
			tagToMove._tag.LeaderEndCondition = LeaderEndCondition.Attached;

			XYZ tagToMoveXYZ = null;

			double itemSpace = 0.6;

			// A zero vector cannot be normalized.
			XYZ normalVector = vector.Normalize();

			XYZ userVector = null;

			// Width is the step when the stacking direction matches the tag orientation, otherwise
			// height. For a width of 2 the step is 2.6.
			if (((organizeVertically == false) && (tgOrient == TagOrientation.Horizontal)) || (organizeVertically == true && tgOrient == TagOrientation.Vertical))
			{
				if (organizeAtAngle)
				{
					userVector = normalVector * distanceifAngled;
					Transform _translate = Transform.CreateTranslation(userVector);
					tagToMoveXYZ = _translate.OfPoint(tag.tagHeadPosition);
				}
				else
				{
					userVector = normalVector * (tagWidth + itemSpace);
					Transform _translate = Transform.CreateTranslation(userVector);
					tagToMoveXYZ = _translate.OfPoint(tag.tagHeadPosition);
				}

			}
			else
			{
				if (organizeAtAngle)
				{
					userVector = normalVector * distanceifAngled;
					Transform _translate = Transform.CreateTranslation(userVector);
					tagToMoveXYZ = _translate.OfPoint(tag.tagHeadPosition);
				}
				else
				{
					userVector = normalVector * (tagHeight + itemSpace);
					Transform _translate = Transform.CreateTranslation(userVector);
					tagToMoveXYZ = _translate.OfPoint(tag.tagHeadPosition);
				}
			}

			tagToMove._tag.TagHeadPosition = tagToMoveXYZ;

			Arrange.UpdateLeaderEndToCenter(tagToMove, ldCondition, view);

			// Storing the new head makes the next tag step from this one.
			tagToMove.tagHeadPosition = tagToMoveXYZ;
		}
	}
}
