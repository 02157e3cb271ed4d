/*
 * Draws a 64x64 icon: a sea-blue filled circle with the first two characters of the given text,
 * upper-cased and centred in near-black. It draws "AB" when the text is null, empty or whitespace.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using RalveZo.Common.Utils;

namespace RalveZo.Common.UI;

public static class UIElementCreation
{
    /// <summary>
    /// Create a minimal button bitmap
    /// </summary>
    /// <param name="buttonText"></param>
    /// <returns></returns>
  public static Bitmap MakeCircleButtonBitmap(string buttonText) {
    Bitmap bmp = new Bitmap(64, 64);
    Graphics g = Graphics.FromImage(bmp);
    g.SmoothingMode = SmoothingMode.AntiAlias;
    g.InterpolationMode = InterpolationMode.HighQualityBicubic;

    //background circle      
    Color shadowColor = Color.FromArgb(91, 198, 208); // sea blue
    Brush bckgCircleShadow1 = new SolidBrush(shadowColor);
    // The ellipse spans 62 pixels from the origin, leaving a two-pixel margin on the right and
    // bottom edges.
    g.FillEllipse(bckgCircleShadow1, 0 , 0, 64 -2, 64 - 2);
    
    //Text
    var buttonNameStr = string.IsNullOrWhiteSpace(buttonText) ? "AB" : buttonText.Take(2).StringBuilderChars().ToUpper();
    // The text rectangle covers the whole bitmap, so centring on both axes puts the letters at the
    // bitmap's centre.
    var rect = new RectangleF(0, 0, 64, 64);
    StringFormat format = new StringFormat();
    format.Alignment = StringAlignment.Center;
    format.LineAlignment = StringAlignment.Center;
    var font = new Font(FontFamily.GenericSansSerif, 18, System.Drawing.FontStyle.Regular);
    var textColor = Color.FromArgb(15, 15, 15); //near black

    g.DrawString(buttonNameStr, font, new SolidBrush(textColor), rect, format);

    return bmp;
  }
}
