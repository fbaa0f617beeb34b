namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common.Transport;

/// <summary>
/// Represents a rate limit bucket for controlling the rate of requests.
/// This record is used to group and manage related requests with shared rate limiting requirements.
/// </summary>
public sealed record RateLimitBucket(string Name, int Limit, TimeSpan Window);
