/*
 * Contract for user drawings on a ScottPlot chart: they are built point by point, then moved,
 * dragged and hit-tested in pixel space. Members marked JsonIgnore hold runtime state and are left
 * out of System.Text.Json serialization. CanDrag, Points, DrawingState and DrawingElementType
 * carry no such mark.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using ScottPlot;
using SkiaSharp;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Chart
{
    public interface IDrawingPlottable : IPlottable
    {
        [JsonIgnore]
        public IAxes Axes { get; set; }

        /// <summary>
        /// The new modifier hides IPlottable.IsVisible so that JsonIgnore applies here; a call made
        /// through an IPlottable reference still reaches the base member.
        /// </summary>
        [JsonIgnore]
        public new bool IsVisible { get; set; }

        [JsonIgnore]
        public new IEnumerable<LegendItem> LegendItems { get; }

        [JsonIgnore]
        public bool IsMouseOver { get; set; }

        public bool CanDrag { get; set; }
        [JsonIgnore]
        public bool IsDragging { get; set; }
        [JsonIgnore]
        public bool IsTriggered { get; set; }

        public List<PixelCoordinates> Points { get; init; }
        /// <summary>
        /// Besides the true or false hit result, the out parameter index reports which point in
        /// Points lies near the pixel.
        /// </summary>
        bool IsPointNear(SKPoint pixel, out int index);
        void MoveFigureTo(ref Coordinates lastCoordinate, ref Coordinates newCoordinate);
        void MoveFigureTo(Coordinates newCoordinate);
        bool IsPointOverLine(SKPoint point);

        DrawingState DrawingState { get; set; }

        /// <summary>
        /// Returns the DrawingState after each added point, so callers learn the state without
        /// reading the property separately.
        /// </summary>
        DrawingState AddCoordinate(Coordinates coordinate);
        void ChangeCurrentCoordinate(Coordinates coordinate);
        DrawElementType DrawingElementType { get; set; }
    }
}
