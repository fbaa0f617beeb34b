/*
 * Caches the pixel geometry measured for the spreadsheet, namely its edges, row height, a fixed
 * left offset and a scale, behind a validity flag. Validate stores every value at once and then
 * sets the flag. Invalidate only clears the flag and leaves the old values readable, so readers
 * need to check IsValid first.
 */
namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;

public class SpreadsheetRendererPack
{
    #region Properties

    public bool IsValid { get; private set; }

    public float LeftEdgePixel { get; private set; }

    public float RightEdgePixel { get; private set; }

    public float TopEdgePixel { get; private set; }

    public float BottomEdgePixel { get; private set; }

    /// <summary>
    /// The drag handler treats a pointer whose Y is above this pixel value as outside the header
    /// band.
    /// </summary>
    public float RowHeightPixel { get; private set; }

    public float OffsetPixelScale { get; private set; }

    public float LeftFixedOffsetPixel { get; private set; }

    #endregion

    #region Methods

    public void Invalidate()
    {
        IsValid = false;
    }

    public void Validate(
        float leftEdgePixel,
        float rightEdgePixel,
        float topEdgePixel,
        float bottomEdgePixel,
        float rowHeightPixel,
        float leftFixedOffsetPixel,
        float offsetPixelScale)
    {
        LeftEdgePixel = leftEdgePixel;
        RightEdgePixel = rightEdgePixel;
        TopEdgePixel = topEdgePixel;
        BottomEdgePixel = bottomEdgePixel;
        RowHeightPixel = rowHeightPixel;
        OffsetPixelScale = offsetPixelScale;
        LeftFixedOffsetPixel = leftFixedOffsetPixel;
        IsValid = true;
    }

    #endregion
}
