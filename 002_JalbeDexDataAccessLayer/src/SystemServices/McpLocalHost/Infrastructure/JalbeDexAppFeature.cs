namespace JalbeDex.Feature;

/// <summary>
/// Application feature switches.
/// </summary>
public static class JalbeDexAppFeature
{
    /// <summary>
    /// The program runs on its real services (no mocked screener), so the MCP screener tool enables and pushes the
    /// screener market it is asked about.
    /// </summary>
    public static bool MockOff => true;
}
