namespace JalbeDex.ApplicationCore.Primitives.Responses;

/// <summary>
/// Depth-of-book response. The Bids / Asks lists each hold one
/// list of decimal values per book level.
/// </summary>
public class GenericOrderBookResponse
{
    public long LastUpdateId { get; set; }
    /// <summary>
    /// The number of values in each level and their order are not enforced here. Both lists start
    /// empty rather than null.
    /// </summary>
    public List<List<decimal>> Bids { get; set; } = new List<List<decimal>>();
    public List<List<decimal>> Asks { get; set; } = new List<List<decimal>>();
}
