using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.DimensionRefineries.ComposerStacker
{
    using AnnotationCollision = RalveZo.Glyph.Revit.Commands.AnnotationCollision.AnnotationCollision;

    /// <summary>
    /// Stacks the dimension options of a composer group as parallel strings: the first option in the order nearest the elements,
    /// each next one the layer offset farther out.
    /// </summary>
    public class DimensionComposerManager
    {
        public View View { get; }
        public double OffsetBetweenLayers { get; }

        public DimensionComposerManager(View view, double offsetBetweenLayers)
        {
            View = view;
            OffsetBetweenLayers = offsetBetweenLayers;
        }

        /// <summary>The string of the given layer: the stack's first string moved away from the elements by the layers below it.</summary>
        public Line StackLine(Line firstLine, Line line, IEnumerable<DimElement> elements, int layerIndex)
        {
            var side = View.ViewDirection.CrossProduct(firstLine.Direction).Normalize();
            var elementSide = elements.Select(d => d.ElementPoint ?? d.ElementCurve?.Evaluate(0.5, true) ?? d.Edge?.Evaluate(0.5)).Where(p => p != null)
                .Select(p => (p - firstLine.Origin).DotProduct(side)).DefaultIfEmpty(0).Average();
            if (elementSide > 0) side = side.Negate();
            var shift = side * ((firstLine.Origin - line.Origin).DotProduct(side) + OffsetBetweenLayers * layerIndex);
            return Line.CreateBound(line.GetEndPoint(0) + shift, line.GetEndPoint(1) + shift);
        }

        /// <summary>Each ordered layer's refineries, made from its category's elements with only that layer's option.</summary>
        public static Dictionary<(int, DimensionOption), List<DimensionRefinery>> PreprocessDimensionOptions(View view, List<DimensionElementData> dimensionData,
            List<(int, DimensionOption)> orderOfDimensionOptions, SelectionModeEnum selectionMode, AnnotationCollision annotationCollision)
        {
            var layers = new Dictionary<(int, DimensionOption), List<DimensionRefinery>>();
            foreach (var layer in orderOfDimensionOptions.Distinct())
            {
                var data = dimensionData.FirstOrDefault(d => d.Settings.CategoryId == layer.Item1);
                if (data == null) continue;
                layers[layer] = DimensionViewsByCategoryCommand.CreateDimensionRefineriesForSpecificOption(view, data.Elements, data.Settings, layer.Item2, selectionMode, annotationCollision);
            }
            return layers;
        }

        /// <summary>Creates the strings of every stack, layer by layer in the group's order, with each layer's category settings.</summary>
        public static List<Dimension> ProcessDirectionAndProximityGroups(Document doc, View view,
            List<List<((int, DimensionOption) Layer, DimensionRefinery Refinery)>> stacks, List<(int, DimensionOption)> orderOfDimensionOptions,
            List<DimensionElementData> dimensionData, DimensionComposerManager composerManager, AnnotationCollision annotationCollision, bool suppressLogging)
        {
            var dimensions = new List<Dimension>();
            foreach (var stack in stacks)
            {
                var ordered = stack.OrderBy(i => orderOfDimensionOptions.IndexOf(i.Layer)).ToList();
                var firstLine = ordered[0].Refinery.Line;
                for (var i = 0; i < ordered.Count; i++)
                {
                    var (layer, refinery) = ordered[i];
                    refinery.Line = composerManager.StackLine(firstLine, refinery.Line, refinery.ElementsBeingDimensioned, i);
                    var settings = dimensionData.First(d => d.Settings.CategoryId == layer.Item1).Settings;
                    dimensions.AddRange(DimensionViewsByCategoryCommand.ProcessDimensionRefineries(doc, view, new List<DimensionRefinery> { refinery },
                        settings, annotationCollision, suppressLogging).Dimensions);
                }
            }
            return dimensions;
        }
    }
}
