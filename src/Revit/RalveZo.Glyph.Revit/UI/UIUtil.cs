/*
 * Shows Revit task dialogs for messages, yes/no questions, choices and errors, and maps between
 * the screen cursor and model coordinates in the active view. Every dialog method first checks the
 * shared static HaltInternalDialogs flag and returns early with a fallback value when it is set.
 * The coordinate methods all start from GetActiveUiView and combine the window rectangle, which is
 * in screen pixels, with the zoom corners, which are in model space. DispatcherInvoke runs an
 * action on the ribbon's UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Autodesk.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Revit.Extensions;
using ThirdParty.Revit;

#nullable enable
namespace RalveZo.Revit.UI
{
    public static class UIUtil
    {

        #region Properties

        /// <summary>
        /// Process-wide switch. While it is true, no dialog appears: the message methods simply
        /// return, the yes/no method returns its defaultChoice and the choices method returns null.
        /// </summary>
        public static bool HaltInternalDialogs { get; set; }

        #endregion

        #region Methods

        #region Message Popups

        public static void ShowRevitDialogMessage(string title, string message)
        {
            if(HaltInternalDialogs) return;
            TaskDialog td = new TaskDialog(title)
            {
                MainInstruction = message,
                TitleAutoPrefix = false
            };
            td.Show();
        }

        public static void ShowRevitDialogMessage(string title, string message, string details)
        {
            if(HaltInternalDialogs) return;
            TaskDialog td = new TaskDialog(title)
            {
                MainInstruction = message,
                TitleAutoPrefix = false,
                ExpandedContent = details
            };
            td.Show();
        }

        public static TaskDialogResult ShowRevitDialogMessageYesNo(string title, string message, string? details = null, TaskDialogResult defaultChoice = TaskDialogResult.Yes)
        {
            if(HaltInternalDialogs) return defaultChoice;
            TaskDialog dialog = new TaskDialog("Yes / No Popup");
            dialog.Title = title;
            dialog.MainInstruction = message;
            // With cancellation turned off, the dialog can only end with Yes or No.
            dialog.AllowCancellation = false;
            if(details != null && details != "")
            {
                dialog.ExpandedContent = details;
            }//end if
            dialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
            // The default button is also what gets returned when dialogs are halted, so callers
            // see the same answer whether or not a dialog was shown.
            dialog.DefaultButton = defaultChoice;

            return dialog.Show();
        }//end METHOD ShowRevitDialogMessageYesNo

        public static string? ShowRevitDialogMessageWithChoices(string title, string message, List<string> choices, string? seeDetailsText = null)
        {
            if(HaltInternalDialogs) return null;
            TaskDialog taskDialog = new TaskDialog("Popup with Choices");
            taskDialog.Title = title;
            taskDialog.MainInstruction = message;
            if(seeDetailsText != null) taskDialog.ExpandedContent = seeDetailsText;

            //Determine which link was clicked by user
            TaskDialogResult tResult;

            // At most four choices become command links, with ids 1001 to 1004 matching list
            // indexes 0 to 3. Any later choices are not shown.
            for(int i = 0; i < choices.Count && i < 4; i++)
            {
                taskDialog.AddCommandLink((TaskDialogCommandLinkId)(1001 + i), choices[i]);
            }

            tResult = taskDialog.Show();
            // Maps the clicked link back to its choice: a result of 1002 returns choices[1]. Any
            // result that is not a link id, such as closing the dialog, falls through to null.
            for(int j = 0; j < 4; j++)
            {
                if(tResult == (TaskDialogResult)(1001 + j))
                {
                    return choices[j];
                }
            }

            return null;
        }

        /// <summary>
        /// Extension that builds a message naming the parameter, its storage type and the rejected
        /// value with its runtime type, then shows it through ShowRevitDialogMessage, so
        /// HaltInternalDialogs also silences it. It returns false in every case, so a caller can
        /// pass the result straight back as a failed set.
        /// </summary>
        public static bool ShowRevitParameterError(this Parameter newParam, object oldParameter)
        {
            string pName = newParam.Definition.Name;
            Type? oldType = oldParameter.GetType();

            string message = $"Parameter {pName} needs input of {newParam.StorageType}. Input value was {oldParameter} of type {oldType}.";
            ShowRevitDialogMessage("Parameter Not Set", "The input value to the parameter was not valid.", message);

            return false;
        }

        /// <summary>
        /// Shows the exception message followed by its stack trace in the main content.
        /// </summary>
        public static void ShowRevitDialogExceptionError(Exception e)
        {
            if(HaltInternalDialogs) return;
            var dialog = new TaskDialog("Error!")
            {
                TitleAutoPrefix = false,
                MainContent = e.Message +
                    Environment.NewLine + "Stack trace:" + Environment.NewLine +
                    e.StackTrace
            };

            dialog.Show();
        }

        #endregion

        public static void DispatcherInvoke(Action action)
        {
            // On the ribbon dispatcher's own thread the action runs directly. On any other thread
            // it is marshalled through Dispatcher.Invoke, which waits until the action finishes.
            // If the dispatcher is null, nothing runs.
            if(Autodesk.Windows.ComponentManager.Ribbon.Dispatcher?.CheckAccess() == true)
            {
                if(action != null) action.Invoke();
            }
            else
            {
                Autodesk.Windows.ComponentManager.Ribbon.Dispatcher?.Invoke(action);
            }
        }

        /// <summary>
        /// Turns the cursor position into a model point. It takes the cursor's fraction across the
        /// view window and scales the zoom-corner diagonal by it.
        /// </summary>
        public static XYZ? GetMousePoint(UIApplication HostApplication)
        {
            UIView uiView = GetActiveUiView(HostApplication.ActiveUIDocument);
            IList<XYZ> viewBox = uiView.GetZoomCorners();
            Autodesk.Revit.DB.Rectangle winRectRevit = uiView.GetWindowRectangle();

            System.Drawing.Point cursorPoint = System.Windows.Forms.Cursor.Position;
            // Horizontal fraction across the window: with Left 100, Right 500 and a cursor X of
            // 300 the result is 0.5.
            double vx = (cursorPoint.X - winRectRevit.Left) / (double)(winRectRevit.Right - winRectRevit.Left);
            // Screen Y grows downward, so measuring from Bottom gives 0 at the bottom edge and 1
            // at the top. With Top 100, Bottom 500 and a cursor Y of 400 the result is
            // (400-500)/(100-500) = 0.25.
            double vy = (cursorPoint.Y - winRectRevit.Bottom) / (double)(winRectRevit.Top - winRectRevit.Bottom);

            XYZ p1 = viewBox[0];
            XYZ p2 = viewBox[1];
            XYZ diff = p2 - p1;
            // Only the X and Y parts of the corner diagonal are used, along the world X and Y
            // axes. Z stays at the first corner's value.
            XYZ mousePt = p1 + vx * diff.X * XYZ.BasisX + vy * diff.Y * XYZ.BasisY;

            return mousePt;
        }

        /// <summary>
        /// Finds the open UI view whose ViewId equals the document's active view id, stopping at
        /// the first match.
        /// </summary>
        public static UIView GetActiveUiView(UIDocument uidoc)
        {
            Document doc = uidoc.Document;
            View activeView = doc.ActiveView;

            IList<UIView> uiViews = uidoc.GetOpenUIViews();

            UIView? uiView = null;
            foreach(UIView uv in uiViews)
            {
                if(uv.ViewId.Equals(activeView.Id))
                {
                    uiView = uv;
                    break; //break loop if we find the active view
                }
            }

            // When no open UI view matches the active view, the value returned here is null.
            return uiView!;
        }

        // Cursor location as an XYZ point in 3d space by finding the location in the view.
        // http://thebuildingcoder.typepad.com/blog/2012/11/cursor-location-in-model-space.html#2
        /// <summary>
        /// Cursor location as an XYZ point in 3d space by finding the location in the view.
        /// http://thebuildingcoder.typepad.com/blog/2012/11/cursor-location-in-model-space.html#2
        /// </summary>
        /// <param name="activeUIDocument"></param>
        /// <returns></returns>
        public static XYZ CursorLocationAsXYZ(UIDocument activeUIDocument)
        {
            UIView uiView = GetActiveUiView(activeUIDocument);
            Autodesk.Revit.DB.Rectangle rec = uiView.GetWindowRectangle();
            Document doc = activeUIDocument.Document;
            View view = doc.ActiveView;

            XYZ viewDir = view.ViewDirection;

            System.Drawing.Point cursorPoint = System.Windows.Forms.Cursor.Position;
            // Same window fractions as in GetMousePoint: vx runs left to right and vy runs bottom
            // to top.
            double vx = (cursorPoint.X - rec.Left) / (double)(rec.Right - rec.Left);
            double vy = (cursorPoint.Y - rec.Bottom) / (double)(rec.Top - rec.Bottom);

            IList<XYZ> viewBox = uiView.GetZoomCorners();
            XYZ p1 = viewBox[0];      // first corner of zoom region
            XYZ p2 = viewBox[1];      // second corner of zoom region
            Plane plane = Plane.CreateByNormalAndOrigin(viewDir, p1);

            XYZ rightDir = view.RightDirection;

            // This direction lies in the view plane and is perpendicular to RightDirection, giving
            // the view's vertical axis. Its sign does not matter, because it only defines unbound
            // lines.
            XYZ otherRightDir = rightDir.CrossProduct(viewDir);
            Line rightLine = Line.CreateUnbound(p1, rightDir);
            Line otherRightLine = Line.CreateUnbound(p2, otherRightDir);
            rightLine.Intersect(otherRightLine,
              out IntersectionResultArray results);
            // p3 is where the horizontal line through the first corner meets the vertical line
            // through the second corner. p3 - p1 is the full width of the zoom region, measured
            // along the view's right direction.
            XYZ p3 = results.get_Item(0).XYZPoint;
            XYZ rightDist = p3 - p1;

            Line upLine = Line.CreateUnbound(p1, otherRightDir);
            Line otherUpLine = Line.CreateUnbound(p2, rightDir);
            upLine.Intersect(otherUpLine,
              out results);

            // p4 is built the same way with the roles swapped, so p4 - p1 is the full height of
            // the zoom region along the view's vertical axis.
            XYZ p4 = results.get_Item(0).XYZPoint;
            XYZ upDist = p4 - p1;

            // Scales the width and height vectors by the cursor fractions. Cursor fractions of 0.5
            // and 0.25 give a point halfway across and a quarter of the way up from the first
            // corner.
            XYZ x1 = p1 + vx * rightDist + vy * upDist;
            return x1;
        }

        /// <summary>
        /// The reverse of CursorLocationAsXYZ. It projects the model point onto the view plane and
        /// splits offsets from the first zoom corner into horizontal and vertical parts using
        /// angles to the view's right direction. It then turns those parts into fractions of the
        /// window.
        /// </summary>
        public static void XYZAsScreenCoordinate(UIDocument uidoc, XYZ x, out int screenPtX, out int screenPtY)
        {
            UIView uiView = GetActiveUiView(uidoc);
            Autodesk.Revit.DB.Rectangle winRectRevit = uiView.GetWindowRectangle();
            View view = uidoc.ActiveView;

            IList<XYZ> viewBox = uiView.GetZoomCorners();
            XYZ p1 = viewBox[0];      // first corner of zoom region
            XYZ p2 = viewBox[1];      // second corner of zoom region
            Plane plane = Plane.CreateByNormalAndOrigin(view.ViewDirection, p1);

            XYZ actualRightDir = view.RightDirection;
            XYZ guessRightDir = XYZMath.FindDirection(p1, p2);
            double angleP1P2AndRightView = guessRightDir.AngleTo(actualRightDir);
            double distP1P2 = XYZMath.FindDistance(p1, p2);
            // Breaks the corner-to-corner diagonal into a width (cos) and a height (sin) relative
            // to the view's right direction. These two values are the divisors for the fractions
            // below.
            double distP1P2RotHorz = System.Math.Cos(angleP1P2AndRightView) * distP1P2;
            double distP1P2RotVert = System.Math.Sin(angleP1P2AndRightView) * distP1P2;

            XYZ xProj = plane.ProjectOnto(x);
            XYZ guessRightDirToXProj = XYZMath.FindDirection(p1, xProj);
            double angleP1XProjAndRightView = guessRightDirToXProj.AngleTo(actualRightDir);
            double distP1XProj = XYZMath.FindDistance(p1, xProj);
            // The projected point's offset from p1 is split the same way as the diagonal, so both
            // sets of numbers are in the same frame.
            double distP1XProjRotHorz = System.Math.Cos(angleP1XProjAndRightView) * distP1XProj;
            double distP1XProjRotVert = System.Math.Sin(angleP1XProjAndRightView) * distP1XProj;

            // Fractions of the zoom region: a horizontal offset of 5 against a width of 20 gives
            // 0.25.
            double percentHorz = distP1XProjRotHorz / distP1P2RotHorz;
            double percentVert = distP1XProjRotVert / distP1P2RotVert;

            // Screen X runs from the window's left edge. Left 100, Right 500 and percentHorz 0.25
            // give 100 + 100 = 200.
            screenPtX = winRectRevit.Left +
                (int)System.Math.Round((winRectRevit.Right - winRectRevit.Left) * percentHorz);
            // Screen Y is counted upward from the bottom edge because screen Y grows downward.
            // Bottom 500, Top 100 and percentVert 0.25 give 500 - 100 = 400.
            screenPtY = winRectRevit.Bottom -
                (int)System.Math.Round((winRectRevit.Bottom - winRectRevit.Top) * percentVert);
        }

        #endregion

    }
}
