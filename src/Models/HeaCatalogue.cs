/*
 * JSON root of a catalogue, with a meta header and a profiles list; both are created up front, so
 * missing keys leave defaults instead of null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace StructLab.Models
{
    public sealed class HeaCatalogue
    {
        [JsonProperty("meta")]
        public CatalogueMetadata Meta { get; set; }

        [JsonProperty("profiles")]
        public List<HeaProfile> Profiles { get; set; }

        public HeaCatalogue()
        {
            Meta = new CatalogueMetadata();
            Profiles = new List<HeaProfile>();
        }
    }
}
