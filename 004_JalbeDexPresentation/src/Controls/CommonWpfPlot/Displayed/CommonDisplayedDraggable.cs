namespace JalbeDex.Presentation.Controls.CommonWpfPlot.Displayed;

/// <summary>
/// Mouse and drag state for a plot object that can be dragged alone or as part of a group.
/// </summary>
public class CommonDisplayedDraggable
{
    public bool IsMouseOver;

    /// <summary>
    /// Определяет перетаскиваемый сейчас объект или фигура.
    /// </summary>
    public bool IsDragged;

    /// <summary>
    /// Определяет находится ли данный объект в перетаскиваемом множестве объектов или фигур.
    /// </summary>
    public bool IsMultiDragged;

    public bool IsReady;

    /// <summary>
    /// Null when no drag position has been set.
    /// </summary>
    public float? DraggableX;

    public float? DraggableY;
}
