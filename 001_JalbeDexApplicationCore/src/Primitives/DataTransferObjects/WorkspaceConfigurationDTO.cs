/*
 * Holds workspace options; the list stays null when the key is absent.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects
{
    public class WorkspaceConfigurationDTO
    {
        [JsonPropertyName("workspace_options")]
        public List<OptionDTO> WorkspaceOptions { get; set; }
    }
}
