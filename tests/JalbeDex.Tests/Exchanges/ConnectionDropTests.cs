using Xunit;

namespace JalbeDex.Tests.Exchanges;

/// <summary>Tests that close every subscription of a stand-in market run alone, so they don't cut other tests' streams on the same market.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class ConnectionDropTests
{
    public const string Name = "Stand-in connection drops";
}
