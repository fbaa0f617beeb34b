using JalbeDex.DataAccessLayer.Services.ServerQueryServices;
using Microsoft.Extensions.Logging;
using Xunit;

namespace JalbeDex.Tests.DataAccessLayer;

public class DomainManagerTests
{
    [Fact]
    public async Task A_second_switch_within_the_cooldown_is_refused()
    {
        var logger = new RecordingLogger<DomainManager>();
        var manager = new DomainManager(logger);

        await manager.SwitchDomain();
        await manager.SwitchDomain();

        // The first switch logs a warning. The second, refused within the cooldown, logs only
        // information. Both name the switch as global.
        Assert.Equal([LogLevel.Warning, LogLevel.Information], logger.Entries.Select(e => e.Level));
        Assert.Contains("global: True", logger.Entries[0].Message);
        Assert.Contains("global: True", logger.Entries[1].Message);
    }
}
