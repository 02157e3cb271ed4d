/*
 * Measures the sheet space a view will take by placing it temporarily and reading the result.
 * SetViewportSize opens a TransactionGroup and places the view at the origin, as a schedule
 * instance or as a viewport. A viewport may first be switched to a type that shows a title. The
 * method then records the width, the height and the offset from the box center to the center of
 * the box plus its label, and rolls the whole group back. Only those measurements remain, on this
 * object. PlacementPoint uses the offset to turn the tracked rectangle's center into the point
 * where the view is placed.
 */
using Autodesk.Revit.DB;
using RalveZo.Revit.Sheets;
using System;
using System.Linq;
using ThirdParty.Revit;

namespace RalveZo.Glyph.Revit.Commands.Sheets.Helpers
{
	public class ViewTracker : Rectangle
	{
		public ElementId ViewportTypeId { get; set; }

		public ElementId RevitId { get; }

		/// <summary>
		/// For example, a center of (5,3) with a translation of (0,-0.2) gives a placement point of
		/// (5,3.2).
		/// </summary>
		public XYZ PlacementPoint => this.CenterPoint - this.CenterPointToPlacementPointTranslation;

		public XYZ CenterPointToPlacementPointTranslation { get; set; }

		public XYZ CenterPoint => new XYZ(base.Center.U, base.Center.V, 0.0);

		public bool IsViewportSizeCalculated => base.HasSize;

		public bool IsInOverflow { get; set; }

		public ViewTracker(ElementId viewId)
		{
			this.RevitId = viewId;
		}

		public void SetViewportSize(Document doc, ElementId sheetId, ElementId viewportTypeId)
		{
			using TransactionGroup transactionGroup = new TransactionGroup(doc);
			try
			{
				transactionGroup.Start("Create Temporary Viewport");
				Element element = doc.GetElement(this.RevitId);
				if (element == null)
				{
					// A missing element leaves the size unset.
					return;
				}
				Transaction trans = TransactionUtilities.SetFailureHandling(new Transaction(doc));
				double width;
				double height;
				if (element is ViewSchedule)
				{
					trans.Start("Create Temporary Viewport");
					// Schedules are placed as ScheduleSheetInstance rather than Viewport, and
					// their offset is taken from the bounding box alone.
					ScheduleSheetInstance scheduleSheetInstance = ScheduleSheetInstance.Create(doc, sheetId, this.RevitId, XYZ.Zero);
					trans.Commit();
					BoundingBoxXYZ boundingBox = scheduleSheetInstance.get_BoundingBox(doc.GetElement(sheetId) as View);
					width = boundingBox.Max.X - boundingBox.Min.X;
					height = boundingBox.Max.Y - boundingBox.Min.Y;
					double x = boundingBox.Min.X;
					// For a width of 4, a Min.X of -1 and a height of 2, this gives (1, -1, 0).
					this.CenterPointToPlacementPointTranslation = new XYZ(width / 2.0 + x, 0.0 - height / 2.0, 0.0);
				}
				else
				{
					trans.Start("Create Temporary Viewport");
					Viewport viewport = Viewport.Create(doc, sheetId, this.RevitId, XYZ.Zero);
					trans.Commit();
					// The requested type is used only if it shows a label and has a label tag
					// selected; otherwise the code below picks a type.
					if (viewportTypeId != null && doc.GetElement(viewportTypeId) is ElementType elementType && elementType.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_SHOW_LABEL).AsInteger().Equals(1) && !elementType.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_LABEL_TAG).AsElementId().Equals(ElementId.InvalidElementId))
					{
						trans.Start("Change Viewport Type");
						viewport.ChangeTypeId(viewportTypeId);
						trans.Commit();
					}
					else if (viewport != null)
					{
						// Whichever branch runs, the viewport is switched to the first ElementType
						// whose family name equals ViewportString and that shows a title with a
						// tag. If no such type exists, a GlyphException asks the user to create
						// one.
						if (doc.GetElement(viewport.GetTypeId()) is ElementType elementType2 && elementType2.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_LABEL_TAG).AsElementId().Equals(ElementId.InvalidElementId))
						{
							ElementType elementType3 = new FilteredElementCollector(doc).OfClass(typeof(ElementType)).OfType<ElementType>().Where(delegate (ElementType q)
							{
								string familyName2 = q.FamilyName;
								string str2 = RalveZo.Glyph.Model.LanguageConverter.LanguageConverter.ViewportString();
								return familyName2 == str2;
							})
								.ToList().FirstOrDefault(delegate (ElementType x)
								{
									Parameter parameter2 = x.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_SHOW_LABEL);
									if (parameter2.AsInteger().Equals(1))
									{
										return !x.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_LABEL_TAG).AsElementId().Equals(ElementId.InvalidElementId);
									}
									return false;
								});
							if (elementType3 == null)
							{
								throw new Model.Exceptions.GlyphException(Model.Logger.Status.Failed, "Please have at least one viewport type that has the title turned on and a title type selected");
							}
							trans.Start("Change Viewport Type");
							viewport.ChangeTypeId(elementType3.Id);
							trans.Commit();
						}
						else
						{
							ElementType elementType4 = new FilteredElementCollector(doc).OfClass(typeof(ElementType)).OfType<ElementType>().Where(delegate (ElementType q)
							{
								string familyName = q.FamilyName;
								string str = RalveZo.Glyph.Model.LanguageConverter.LanguageConverter.ViewportString();
								return familyName == str;
							})
								.ToList().FirstOrDefault(delegate (ElementType x)
								{
									Parameter parameter = x.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_SHOW_LABEL);
									if (parameter.AsInteger().Equals(1))
									{
										return !x.get_Parameter(BuiltInParameter.VIEWPORT_ATTR_LABEL_TAG).AsElementId().Equals(ElementId.InvalidElementId);
									}
									return false;
								});
							if (elementType4 == null)
							{
								throw new Model.Exceptions.GlyphException(Model.Logger.Status.Failed, "Please have at least one viewport type that has the title turned on and a title type selected");
							}
							trans.Start("Change Viewport Type");
							viewport.ChangeTypeId(elementType4.Id);
							trans.Commit();
						}
					}
					// Width and height include the label, so views laid out by these sizes leave
					// room for their titles.
					Outline boxAndLabelOutline = ViewportUtil.GetBoxAndLabelOutline(viewport);
					XYZ p = XYZMath.FindMidPoint(boxAndLabelOutline.MinimumPoint, boxAndLabelOutline.MaximumPoint);
					Outline boxOutline = viewport.GetBoxOutline();
					XYZ xYZ2 = XYZMath.FindMidPoint(boxOutline.MinimumPoint, boxOutline.MaximumPoint);
					// The offset runs from the box center to the center of the box and label
					// together; PlacementPoint subtracts it.
					this.CenterPointToPlacementPointTranslation = p - xYZ2;
					width = boxAndLabelOutline.MaximumPoint.X - boxAndLabelOutline.MinimumPoint.X;
					height = boxAndLabelOutline.MaximumPoint.Y - boxAndLabelOutline.MinimumPoint.Y;
				}
				this.SetSize(width, height);
				// Rolling back removes the temporary viewport or schedule instance from the model.
				transactionGroup.RollBack();
			}
			catch (Model.Exceptions.GlyphException ex)
			{
				// The group may not have started if the failure came first, so RollBack is called
				// only when it has.
				if (transactionGroup.HasStarted())
				{
					transactionGroup.RollBack();
				}
				Model.Logger.GlyphLogger.Log(new Model.Logger.TaskLog
				{
					Status = Model.Logger.Status.Failed,
					Notes = ex.Message
				});
				// The failure is logged with Failed status before the exception is rethrown to the
				// caller.
				throw ex;
			}
			catch (Exception innerException)
			{
				if (transactionGroup.HasStarted())
				{
					transactionGroup.RollBack();
				}
				// Any other failure is wrapped in a GlyphException, keeping the original as the
				// inner exception.
				throw new Model.Exceptions.GlyphException("Could not calculate viewport size", innerException);
			}
		}
	}
}
