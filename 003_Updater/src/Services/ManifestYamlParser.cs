/*
 * Converts between a dictionary of name-to-hash pairs and a text form with one key:value pair per
 * line.
 */
using System.Text;

namespace Updater.Services;

public class ManifestYamlParser
{
    public Dictionary<string, string> Deserialize(string content)
    {
        var lines = content.Split('\n');

        return Deserialize(lines);
    }

    public Dictionary<string, string> Deserialize(string[] hashSums)
    {
        var result = new Dictionary<string, string>();

        foreach (var item in hashSums)
        {
            var line = item.Trim();
            if (string.IsNullOrEmpty(line)) continue;

            // Splitting into at most two parts keeps any later colons inside the value; each
            // non-blank line must contain a colon or parts[1] throws, and a repeated key keeps its
            // last value.
            var parts = line.Split(':', 2);
            var key = parts[0].Trim();
            var value = parts[1].Trim();
            result[key] = value;
        }
        
        return result;
    }
    
    public string Serialize(Dictionary<string, string> hashSums)
    {
        var sb = new StringBuilder();
        foreach (var kvp in hashSums)
        {
            sb.Append(kvp.Key);
            sb.Append(':');
            sb.Append(kvp.Value);
            sb.Append('\n');
        }
        return sb.ToString();
    }
}
