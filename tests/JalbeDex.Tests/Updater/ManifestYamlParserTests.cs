using Updater.Services;
using Xunit;

namespace JalbeDex.Tests.Updater;

public class ManifestYamlParserTests
{
    [Fact]
    public void Blank_lines_are_skipped_values_keep_colons_and_a_line_without_a_colon_throws()
    {
        var parser = new ManifestYamlParser();

        var manifest = parser.Deserialize("a.exe:AA\r\n\r\nb/c.txt: x:y \n");

        Assert.Equal(new Dictionary<string, string> { ["a.exe"] = "AA", ["b/c.txt"] = "x:y" }, manifest);
        Assert.Throws<IndexOutOfRangeException>(() => parser.Deserialize("a.exe:AA\nbroken\n"));
    }
}
