/*
 * Five server choices, three in Frankfurt and two in Tokyo, with Frankfurt1 at zero.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Trade
{
    public enum TigerXServer
    {
        Frankfurt1,
        Frankfurt2,
        Frankfurt3,
        Tokyo1,
        Tokyo2
    }
}
