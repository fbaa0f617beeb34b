/*
 * Maps a watchlist group to one of six shared fill paints, falling back to the transparent first
 * paint for any value outside the table.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Watchlist.Utilities;

public static class WatchlistUtilities
{
    private static readonly SKPaint[] WatchlistGroupPaints =
    [
        new SKPaint { Color = SKColors.Transparent, Style = SKPaintStyle.Fill, IsAntialias = true },
        new SKPaint { Color = SKColors.Firebrick, Style = SKPaintStyle.Fill, IsAntialias = true },
        new SKPaint { Color = SKColors.ForestGreen, Style = SKPaintStyle.Fill, IsAntialias = true },
        new SKPaint { Color = SKColors.DarkCyan, Style = SKPaintStyle.Fill, IsAntialias = true },
        new SKPaint { Color = SKColors.SandyBrown, Style = SKPaintStyle.Fill, IsAntialias = true },
        new SKPaint { Color = SKColors.Purple, Style = SKPaintStyle.Fill, IsAntialias = true }
    ];

    public static SKPaint GetWatchlistGroupColor(WatchlistGroupType group)
    {
        // Casting to uint turns negative values into huge ones, so one comparison rejects both
        // ends: -1 becomes 4294967295 and falls back to index 0, as does 6.
        return (uint)(int)group < WatchlistGroupPaints.Length
                   ? WatchlistGroupPaints[(int)group]
                   : WatchlistGroupPaints[0];
    }

    public const float GroupFixedColumn = 24;
}
