/*
 * Six thicknesses; each Pixel member's value is its pixel count minus one (Pixel3 is 2), and
 * FullRow is 5.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

public enum OrderBookLevelThickness
{
    Pixel1, 
    Pixel2, 
    Pixel3, 
    Pixel4, 
    Pixel5, 
    FullRow
}
