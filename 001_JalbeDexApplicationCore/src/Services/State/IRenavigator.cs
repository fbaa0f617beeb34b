/*
 * Offers one call, Renavigate, with no inputs or result.
 */
namespace JalbeDex.ApplicationCore.Services.State;

public interface IRenavigator
{
    void Renavigate();
}
