/*
 * Time-in-force codes as bare upper-case members, with no JSON name attributes.
 */
namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum TimeInForce
{
    GTC,
    IOC,
    FOK,
    GTX
}
