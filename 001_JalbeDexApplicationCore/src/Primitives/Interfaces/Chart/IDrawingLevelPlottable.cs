/*
 * A drawing plottable that also carries a GenericLevel, which it can both read and replace.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using ScottPlot;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Chart
{
    public interface IDrawingLevelPlottable : IDrawingPlottable, IPlottable
    {
        public GenericLevel Level { get; set; }
    }
}
