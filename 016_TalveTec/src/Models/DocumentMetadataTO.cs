/*
 * Key/value pair of document metadata, mapped to snake_case JSON names for Json.NET.
 */
using Newtonsoft.Json;

namespace TalveTec.Models
{
    public class DocumentMetadataTO
    {
        [JsonProperty("metadata_key")]
        public string MetadataKey { get; set; }
        [JsonProperty("metadata_value")]
        public string MetadataValue { get; set; }

    }
}
