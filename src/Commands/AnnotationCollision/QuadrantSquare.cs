/*
 * Measures how dark a rectangle of a bitmap is. The constructor reads every in-bounds pixel
 * between two corners, then sets Ratio to the percentage of those pixels that count as black. The
 * max point gives the right edge and the top row, and the min point gives the left edge and the
 * bottom row.
 */
using RalveZo.Glyph.Revit.Commands.AnnotationCollision;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RalveZo.Glyph.Revit.Commands.AnnotationCollision
{
    public class QuadrantSquare
    {
        public double Ratio { get; set; }
        // we need to know what pixels are already black to find out the ratio of black pixels to all pixel in the area
        public QuadrantSquare(Bitmap image, (int x, int y ) maxPlacementPoint, (int x, int y) minPlacementPoint)
        {
            Pixeles = new List<((int x, int y), Color color)>();
            Pixeles = GetPixelsBetweenTwoPixel(image, maxPlacementPoint, minPlacementPoint);
            Ratio = FindOutPixelWhiteBlackRatio(Pixeles.Select(x => x.color).ToList());
        }

        public List<((int x, int y) pixelLocation, Color color)> Pixeles;



        #region STATIC METHODS
        public static List<((int x, int y) pixelLocation, Color color)> GetPixelsBetweenTwoPixel(Bitmap image, (int x, int y) maxPlacementPoint, (int x, int y) minPlacementPoint)
        {
            List<((int, int), Color)> pixelsBetweenBothEnds = new List<((int x, int y), Color color)>();
            // Both spans exclude their end: a min of (2,10) and a max of (5,7) give columns 2 to 4
            // and rows 7 to 9. If max.x ≤ min.x or min.y ≤ max.y, a loop runs zero times and the
            // list is empty.
            int xInAHorizontalRow = maxPlacementPoint.x - minPlacementPoint.x;
            int yInAVerticalRow = minPlacementPoint.y - maxPlacementPoint.y;

            int column_x = minPlacementPoint.x;
            int row_y = maxPlacementPoint.y;

            for (int i = 0; i < xInAHorizontalRow; i++)
            {
                for (int j = 0; j < yInAVerticalRow; j++)
                { 
                    int currentColumn = column_x + i;
                    int currentRow = row_y + j;

                    // Off-image pixels are skipped rather than read, so a rectangle that crosses
                    // the bitmap edge is measured only over its in-image part.
                    if(currentColumn>= 0 && currentRow >=0 && currentColumn < image.Width && currentRow < image.Height)
                    {
                        pixelsBetweenBothEnds.Add((( currentColumn, currentRow),image.GetPixel(currentColumn, currentRow)));
                    }
                }
            }
            return pixelsBetweenBothEnds;

        }

        static double FindOutPixelWhiteBlackRatio(List<Color> pixelsBetweenBothEnds)
        {
            List<Color> blackPixelsInSquare = new List<Color>();
            foreach (Color pixel in pixelsBetweenBothEnds)
            {
                if (IsPixelBlack(pixel))
                    blackPixelsInSquare.Add(pixel);
            }

            // This early return also covers an empty pixel list, where the division below would
            // give NaN.
            if (!blackPixelsInSquare.Any())
                return 0.0;

            // Gives a percentage from 0 to 100; for example, 6 black pixels out of 24 give 25.0.
            return blackPixelsInSquare.Count * 100.0 / pixelsBetweenBothEnds.Count;
        }

        static bool IsPixelBlack(Color pixelColor)
        {
            // GetBrightness returns HSL lightness from 0 to 1, so only near-black pixels count,
            // and dark colours such as navy do not.
            if (pixelColor.GetBrightness() < 0.02)
                return true;
            else
                return false;
        }
        #endregion
    }
}
