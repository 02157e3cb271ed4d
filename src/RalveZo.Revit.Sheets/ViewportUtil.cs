using Autodesk.Revit.DB;

using System;

namespace RalveZo.Revit.Sheets
{
  /// <summary>
  /// Adds methods to combine the outlines of the viewport
  /// </summary>
  public static class ViewportUtil
  {
    /// <summary>
    /// The box outline is required; the label outline only widens it when it is available.
    /// </summary>
    public static Outline GetBoxAndLabelOutline ( this Viewport viewport )
    {
      Outline outline;
      try
      {
        outline = viewport.GetBoxOutline ();
        try
        {
          // If reading or adding the label outline throws, the box outline alone is returned.
          Outline labelOutline = viewport.GetLabelOutline ();
          outline.AddPoint ( labelOutline.MinimumPoint );
          outline.AddPoint ( labelOutline.MaximumPoint );
        }
        catch ( Exception ) { /* Skip the label outline if it cannot be added */ }
      }
      catch ( Exception e )
      { throw new Exception ( "Could not computer combined label and box viewport outline", e ); }

      return outline;
    }
  }
}
