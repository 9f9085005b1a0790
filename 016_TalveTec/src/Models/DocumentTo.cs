/*
 * Describes one signed document as the server lists it: its numeric id, the file name it is saved
 * under, an exception flag with its message, and metadata pairs.
 */
using Newtonsoft.Json;

namespace TalveTec.Models
{
    public class DocumentTo
    {
        [JsonProperty("document_id")]
        public int DocumentId { get; set; }
        [JsonProperty("document_name")]
        public string DocumentName { get; set; }
        [JsonProperty("is_exception")]
        public bool IsException { get; set; }
        [JsonProperty("exception_message")]
        public string ExceptionMessage { get; set; }
        [JsonProperty("metadatas")]
        public DocumentMetadataTO[] Metadatas { get; set; }

    }
}
