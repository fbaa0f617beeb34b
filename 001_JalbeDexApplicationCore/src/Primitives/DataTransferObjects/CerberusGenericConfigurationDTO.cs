/*
 * Holds option entries read from the JSON key "cerberus_options". There is no default, so an
 * absent key leaves the list null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class CerberusGenericConfigurationDTO
{
    [JsonPropertyName("cerberus_options")]
    public List<OptionDTO> CerberusOptions { get; set; }
}
